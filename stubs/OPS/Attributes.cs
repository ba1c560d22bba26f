// Stand-in for the obfuscator's (OPS) attributes; they only mark names to keep.
namespace OPS.Obfuscator.Attribute
{
    public class DoNotRenameAttribute : System.Attribute { }
    public class DoNotObfuscateClassAttribute : System.Attribute { }
}
