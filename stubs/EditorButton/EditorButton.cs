// Stand-in for the EditorButton editor extension's attribute (an inspector button for a method; no effect outside the editor).
[System.AttributeUsage(System.AttributeTargets.Method)]
public class EditorButtonAttribute : System.Attribute { }
