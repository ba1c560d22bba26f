// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIUtility, Event): texts drawn are recorded, not rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
    public enum FocusType { Keyboard = 1, Passive = 2 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    // Fonts are art, not shipped: every font is 16 px.
    public class Font : Object
    {
        public int fontSize { get { return 16; } }
    }

    public class Event
    {
        public static Event current;
        public EventType type;
        public Vector2 mousePosition;
        public KeyCode keyCode;
        public EventModifiers modifiers;
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
        /// <summary>
        /// Always the event's own type in this stub; Unity can give another type to a control that
        /// is not the hot or keyboard control.
        /// </summary>
        public EventType GetTypeForControl(int ControlId) { return type; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { text = string.Empty; }
        public GUIContent(string Text) { text = Text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public string name = string.Empty;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
        public TextAnchor alignment;
        public bool wordWrap;
        public Vector2 contentOffset;
        public Font font;
        public int fontSize;

        public GUIStyle() { }
        public GUIStyle(GUIStyle Other)
        {
            name = Other.name; alignment = Other.alignment; wordWrap = Other.wordWrap; contentOffset = Other.contentOffset;
            font = Other.font; fontSize = Other.fontSize;
            normal = Copy(Other.normal); hover = Copy(Other.hover); onNormal = Copy(Other.onNormal); onHover = Copy(Other.onHover);
            border = Copy(Other.border); padding = Copy(Other.padding); overflow = Copy(Other.overflow);
        }
        static GUIStyleState Copy(GUIStyleState S) { return new GUIStyleState { background = S.background, textColor = S.textColor }; }
        static RectOffset Copy(RectOffset R) { return new RectOffset(R.left, R.right, R.top, R.bottom); }

        public static implicit operator GUIStyle(string Name) { return GUI.skin.GetStyle(Name); }

        // Fixed glyph: 8 px wide a char at size 16, as high as the font size.
        float GlyphH { get { return fontSize > 0 ? fontSize : 16; } }
        float GlyphW { get { return 8f * GlyphH / 16f; } }
        static string[] Lines(GUIContent Content) { return (Content == null || Content.text == null ? string.Empty : Content.text).Split('\n'); }

        public Vector2 CalcSize(GUIContent Content)
        {
            string[] L = Lines(Content);
            int Max = 0;
            foreach (string S in L) Max = Math.Max(Max, S.Length);
            return new Vector2(Max * GlyphW + padding.left + padding.right, L.Length * GlyphH + padding.top + padding.bottom);
        }

        public float CalcHeight(GUIContent Content, float Width)
        {
            int PerLine = Math.Max(1, (int)((Width - padding.left - padding.right) / GlyphW));
            int Count = 0;
            foreach (string S in Lines(Content)) Count += wordWrap ? Math.Max(1, (S.Length + PerLine - 1) / PerLine) : 1;
            return Count * GlyphH + padding.top + padding.bottom;
        }

        public void CalcMinMaxWidth(GUIContent Content, out float MinWidth, out float MaxWidth)
        {
            MaxWidth = CalcSize(Content).x;
            int Word = 0;
            foreach (string S in (Content == null || Content.text == null ? string.Empty : Content.text).Split(' ', '\n')) Word = Math.Max(Word, S.Length);
            MinWidth = wordWrap ? Word * GlyphW + padding.left + padding.right : MaxWidth;
        }
    }

    public sealed class GUISettings
    {
        public Color cursorColor = Color.white;
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle box = Named("box"), button = Named("button"), label = Named("label"), textField = Named("textfield"), textArea = Named("textarea"), toggle = Named("toggle");
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUISettings settings = new GUISettings();
        static GUIStyle Named(string Name) { return new GUIStyle { name = Name }; }

        public GUIStyle GetStyle(string StyleName)
        {
            foreach (GUIStyle S in new[] { box, button, label, textField, textArea, toggle })
                if (string.Equals(S.name, StyleName, StringComparison.OrdinalIgnoreCase)) return S;
            foreach (GUIStyle S in customStyles)
                if (S != null && string.Equals(S.name, StyleName, StringComparison.OrdinalIgnoreCase)) return S;
            Debug.LogWarning("Unable to find style '" + StyleName + "' in skin '" + name + "'");
            return new GUIStyle { name = "error" };
        }
    }

    public class TextEditor
    {
        public int cursorIndex, selectIndex;
        public bool hasSelection { get { return cursorIndex != selectIndex; } }
    }

    public static class GUIUtility
    {
        public static int hotControl, keyboardControl;
        public static string systemCopyBuffer = "";
        internal static int m_NextControlId;
        static readonly Dictionary<(Type, int), object> m_States = new Dictionary<(Type, int), object>();

        /// <summary>
        /// Hint and Focus are ignored: ids count up from 1 each frame, so they depend only on call
        /// order. Unity takes the hint into account when it hands out ids.
        /// </summary>
        public static int GetControlID(int Hint, FocusType Focus) { return ++m_NextControlId; }

        public static object GetStateObject(Type T, int ControlId)
        {
            object O;
            if (!m_States.TryGetValue((T, ControlId), out O) || O.GetType() != T) m_States[(T, ControlId)] = O = Activator.CreateInstance(T);
            return O;
        }

        public static void ScaleAroundPivot(Vector2 Scale, Vector2 Pivot) { AroundPivot(Quaternion.identity, new Vector3(Scale.x, Scale.y, 1f), Pivot); }
        public static void RotateAroundPivot(float Angle, Vector2 Pivot) { AroundPivot(Quaternion.Euler(0f, 0f, Angle), Vector3.one, Pivot); }

        static void AroundPivot(Quaternion Rotation, Vector3 Scale, Vector2 Pivot)
        {
            Vector3 P = new Vector3(Pivot.x + GUI.m_Offset.x, Pivot.y + GUI.m_Offset.y, 0f);
            GUI.matrix = Matrix4x4.TRS(P, Rotation, Scale) * Matrix4x4.TRS(-P, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public static class GUI
    {
        public struct DrawnText { public Rect Rect; public string Text; }
        public static List<DrawnText> DrawnTexts = new List<DrawnText>();
        public struct DrawnImage { public Rect Rect; public string Texture; public Color Color; }
        /// <summary>Every texture drawn this frame (GUI.DrawTexture, Graphics.DrawTexture) with its colour, on screen.</summary>
        public static List<DrawnImage> DrawnImages = new List<DrawnImage>();

        static GUISkin m_Skin;
        public static GUISkin skin { get { return m_Skin ?? (m_Skin = new GUISkin()); } set { m_Skin = value; } }
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static string tooltip = string.Empty;

        // Offset of the current group / scroll view; the stack holds the outer ones.
        internal static Vector2 m_Offset;
        static readonly Stack<Vector2> m_Groups = new Stack<Vector2>();
        static string m_NextName, m_FocusedName = string.Empty;

        /// <summary>Host: starts a GUI frame (clears the record, a Repaint event at Input's mouse).</summary>
        public static void BeginFrame()
        {
            DrawnTexts.Clear();
            DrawnImages.Clear();
            m_Groups.Clear();
            m_Offset = Vector2.zero;
            GUIUtility.m_NextControlId = 0;
            EventModifiers M = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) M |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) M |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) M |= EventModifiers.Alt;
            // Each frame has only this Repaint event; Unity also calls OnGUI with Layout and with
            // mouse and keyboard events.
            Event.current = new Event { type = EventType.Repaint, modifiers = M, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
        }

        /// <summary>Screen rectangle of a GUI rectangle, through the groups and GUI.matrix.</summary>
        static Rect ToScreen(Rect R)
        {
            Vector3 A = matrix.MultiplyPoint3x4(new Vector3(R.xMin + m_Offset.x, R.yMin + m_Offset.y, 0f));
            Vector3 B = matrix.MultiplyPoint3x4(new Vector3(R.xMax + m_Offset.x, R.yMax + m_Offset.y, 0f));
            return new Rect(Mathf.Min(A.x, B.x), Mathf.Min(A.y, B.y), Mathf.Abs(B.x - A.x), Mathf.Abs(B.y - A.y));
        }

        static void Record(Rect R, string Text)
        {
            if (!string.IsNullOrEmpty(Text)) DrawnTexts.Add(new DrawnText { Rect = ToScreen(R), Text = Text });
        }

        internal static void RecordImage(Rect R, Texture Image, Color C)
        {
            DrawnImages.Add(new DrawnImage { Rect = ToScreen(R), Texture = Image != null ? Image.name : string.Empty, Color = C });
        }

        static bool Clicked(Rect R)
        {
            Vector3 M = Input.mousePosition;
            return Input.GetMouseButtonDown(0) && ToScreen(R).Contains(new Vector2(M.x, Screen.height - M.y));
        }

        static string Edit(Rect R, string Text, int MaxLength, bool MultiLine)
        {
            string Name = m_NextName;
            m_NextName = null;
            Text = Text ?? string.Empty;
            if (Name != null && Name == m_FocusedName && Input.GetMouseButtonDown(0) && !Clicked(R)) m_FocusedName = string.Empty;
            else if (Name != null && Name == m_FocusedName && Event.current.type == EventType.Repaint)
            {
                foreach (char C in Input.inputString)
                {
                    if (C == '\b') { if (Text.Length > 0) Text = Text.Substring(0, Text.Length - 1); }
                    else if ((C == '\n' || C == '\r') ? MultiLine : !char.IsControl(C)) Text += C == '\r' ? '\n' : C;
                }
                if (MaxLength > 0 && Text.Length > MaxLength) Text = Text.Substring(0, MaxLength);
            }
            else if (Clicked(R)) m_FocusedName = Name ?? string.Empty;
            Record(R, Text);
            return Text;
        }

        public static void Label(Rect Position, string Text, GUIStyle Style = null) { Record(Position, Text); }
        public static void Box(Rect Position, string Text, GUIStyle Style = null) { Record(Position, Text); }
        public static string TextField(Rect Position, string Text) { return Edit(Position, Text, 0, false); }
        public static string TextField(Rect Position, string Text, int MaxLength) { return Edit(Position, Text, MaxLength, false); }
        public static string TextField(Rect Position, string Text, GUIStyle Style) { return Edit(Position, Text, 0, false); }
        public static string TextArea(Rect Position, string Text, GUIStyle Style) { return Edit(Position, Text, 0, true); }

        public static int SelectionGrid(Rect Position, int Selected, string[] Texts, int XCount, GUIStyle Style)
        {
            int Rows = (Texts.Length + XCount - 1) / Math.Max(1, XCount);
            float W = Position.width / XCount, H = Rows > 0 ? Position.height / Rows : 0f;
            for (int i = 0; i < Texts.Length; i++)
            {
                Rect Cell = new Rect(Position.x + i % XCount * W, Position.y + i / XCount * H, W, H);
                Record(Cell, Texts[i]);
                if (Clicked(Cell)) Selected = i;
            }
            return Selected;
        }

        public static void DrawTexture(Rect Position, Texture Image) { RecordImage(Position, Image, color); }
        /// <summary>
        /// Mode and AlphaBlend are ignored: the whole Position is recorded, where Unity's
        /// ScaleToFit or ScaleAndCrop can draw a smaller or cropped area.
        /// </summary>
        public static void DrawTexture(Rect Position, Texture Image, ScaleMode Mode, bool AlphaBlend = true) { RecordImage(Position, Image, color); }
        public static void DrawTextureWithTexCoords(Rect Position, Texture Image, Rect TexCoords) { RecordImage(Position, Image, color); }

        public static void BeginGroup(Rect Position)
        {
            m_Groups.Push(m_Offset);
            m_Offset = new Vector2(m_Offset.x + Position.x, m_Offset.y + Position.y);
        }
        public static void EndGroup() { if (m_Groups.Count > 0) m_Offset = m_Groups.Pop(); }

        public static Vector2 BeginScrollView(Rect Position, Vector2 ScrollPosition, Rect ViewRect)
        {
            m_Groups.Push(m_Offset);
            m_Offset = new Vector2(m_Offset.x + Position.x - ScrollPosition.x - ViewRect.x, m_Offset.y + Position.y - ScrollPosition.y - ViewRect.y);
            // The position comes back unchanged in this stub, with no clipping and no scrollbars;
            // Unity returns the position the user moved it to with the scrollbars or the wheel.
            return ScrollPosition;
        }
        public static void EndScrollView() { EndGroup(); }

        public static void SetNextControlName(string Name) { m_NextName = Name; }
        public static void FocusControl(string Name) { m_FocusedName = Name ?? string.Empty; }
        public static string GetNameOfFocusedControl() { return m_FocusedName; }
    }
}
