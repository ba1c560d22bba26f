/*
 * Evaluates expressions written as text, either straight to a double (Eval) or into a tree of
 * CTreeLeaf objects (EvalTree) that can be read again later. The expressions use arithmetic,
 * comparison, logical and ':' joining operators, parentheses, and a few named functions in tree
 * mode. Both paths go through RecursEval, which first replaces each parenthesised group with its
 * result and then splits the remaining text on m_Operator one precedence level at a time. EvalSub
 * folds the parts to a number, while EvalTreeSub and CreateLeaf build nodes from them. All parsing
 * state lives in static fields that each entry point sets and nested calls read. Tree leaves also
 * read the static dictionary and config when they are evaluated, so these must be set before names
 * can resolve.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CInterpreter
{
    /// <summary>
    /// Operators in order of how loosely they bind. The evaluators split on index 0 first and go
    /// one index deeper per level, so earlier entries group larger pieces: "a+b*c" splits on '+'
    /// before '*', giving a+(b*c), and "a&amp;&amp;b||c" splits on "&amp;&amp;" first, giving
    /// a&amp;&amp;(b||c). Each index must match its EOperator value. Each two-character operator
    /// sits before any one-character operator made of its first character, so "&gt;=" is split off
    /// before "&gt;" can cut it.
    /// </summary>
    private static string[] m_Operator = new[] { ":", "&&", "||", "^^", "!=", "==", ">=", "<=", ">", "<", "+", "-", "*", "/", "^" };
    /// <summary>
    /// Names the slots of m_Operator; the evaluators cast the level index OpNum to this enum to
    /// pick the operation.
    /// </summary>
    private enum EOperator
    {
        e_Concatenate = 0,
        e_LogicalAnd,
        e_LogicalOr,
        e_LogicalXor,
        e_NotEqual,
        e_Equal,
        e_BiggerOrEqual,
        e_SmallerOrEqual,
        e_Bigger,
        e_Smaller,
        e_Plus,
        e_Minus,
        e_Multiply,
        e_Divide,
        e_Power,
    };

    /// <summary>
    /// Passed to CMenuSys.GetText by CTreeLeafLocalizedText on every read, so its value at
    /// evaluation time, not at build time, picks the text.
    /// </summary>
    public static int m_AlternateText = 0; // Used once for each text

    /// <summary>
    /// Read by ParseValue, by CreateLeaf when it decides whether a bare name is a variable, and by
    /// every CTreeLeafVar at evaluation. When null, ParseValue treats any operand as a literal
    /// number.
    /// </summary>
    public static Dictionary<string, double> m_Variables; // Used at runtime to not create a new dictionary at *eahc* frame
    /// <summary>
    /// Source for '{...}' references: GetDouble in the direct evaluator, GetNames when building a
    /// tree. Each entry point replaces a null argument with CToo.m_Ini.
    /// </summary>
    public static CTooIni m_Ini;

    /// <summary>
    /// Stores the dictionary in the shared static, where it stays for later evaluations and tree
    /// reads too; the other overload then sets m_Ini again with the same fallback.
    /// </summary>
    public static double Eval(string Str, Dictionary<string, double> Var, CTooIni Ini = null)
    {
        m_Variables = Var;
        m_Ini = Ini ?? CToo.m_Ini;
        return Eval(Str, Ini);
    }

    /// <summary>
    /// A plain number or a static menu variable is returned at once without parsing. Anything else
    /// goes through RecursEval, whose outermost EvalSub call leaves the final result in
    /// m_EvalValue: "2*(3+4)" becomes "2*7" and then 14. Empty text gives 0; the text must not be
    /// null.
    /// </summary>
    public static double Eval(string Str, CTooIni Ini = null)
    {
        if (Str.Length == 0) return 0;
        m_Ini = Ini ?? CToo.m_Ini;

        double Value;
        if (CMath.ParseDouble(Str, out Value))
        {
            m_EvalValue = Value;
        }
        else
        {
            var Variable = CMenu.GetVariableStatic(Str, false);
            if (Variable != null)
            {
                m_EvalValue = Variable.Value;
            }
            else
            {
                // Kept for the warnings logged while parsing.
                m_FullString = Str;
                RecursEval(Str);
            }
        }
        return m_EvalValue;
    }

    #region NormalEval

    /// <summary>
    /// Replaces each top-level parenthesised group with its result before the operator split. In
    /// direct mode the result is the number as text; in tree mode it is a "{{N" reference to the
    /// N-th (1-based) entry of m_ArrayLeaf. The method returns the same kind of token for its whole
    /// input, which is how nested calls splice their results into the caller's text: "3-(1-5)"
    /// becomes "3--4". Text starting with '@' is left whole, so tree mode keeps it as literal text.
    /// </summary>
    private static string RecursEval(string Str)
    {
        int i = Str.IndexOf('(');
        if (i >= 0 && Str[0] != '@')
        {
            int counter = 0;
            var str = new StringBuilder();
            while (true)
            {
                // Copies the text between the previous group and this '(', which includes any
                // function name; that name is cut back off once the group closes.
                if (i - counter > 0) str.Append(Str.Substring(counter, i - counter));
                counter = i + 1;
                int j = i + 1; // because ++ might not occur, so store that in a first place to remember the start of parenthesis
                // Depth of inner parentheses inside the current group; a ')' at depth 0 closes it.
                int NbParenthesis = 0;
                do
                {
                    char c = Str[counter++];
                    if (c == '(')
                    {
                        ++NbParenthesis;
                    }
                    else if (c == ')')
                    {
                        if (NbParenthesis > 0)
                        {
                            --NbParenthesis;
                        }
                        else // i is from 1st opened Parenthesis, counter is from last closed Parenthesis
                        {
                            String FunctionName = "";
                            {
                                int FunctionNameIndex;
                                // The function name is the text between the last operator before
                                // the '(' and the '(' itself, as located by CToo.LastIndexOfAny;
                                // Mathf.Max keeps the start at 0 or more.
                                int Start = Mathf.Max(0, CToo.LastIndexOfAny(Str, m_Operator, j - 1, out FunctionNameIndex));
                                var Length = j - 1 - (Start + FunctionNameIndex);
                                FunctionName = Str.Substring(Start + FunctionNameIndex, Length).Trim();
                                // The name was already copied into str with the text before the
                                // group, so its untrimmed length is removed again.
                                str.Length -= Length;
                            }
                            // Text strictly between the '(' and its matching ')'.
                            string FunctionParam = Str.Substring(j, counter - 1 - j);
                            if (FunctionName.Length > 0)
                            {
                                if (m_EvalTree)
                                {
                                    // Parameters are split on the commas outside any inner
                                    // parenthesis, so a nested call keeps its own arguments.
                                    var Param = new List<string>();
                                    // The loop runs one step past the end and treats that step as
                                    // a comma, so the last parameter is added too: "a,max(b,c)"
                                    // gives "a" and "max(b,c)".
                                    for (int k = 0, Depth = 0, From = 0; k <= FunctionParam.Length; ++k)
                                    {
                                        char Pc = k < FunctionParam.Length ? FunctionParam[k] : ',';
                                        if (Pc == '(') ++Depth;
                                        else if (Pc == ')') --Depth;
                                        else if (Pc == ',' && Depth == 0) { Param.Add(FunctionParam.Substring(From, k - From)); From = k + 1; }
                                    }
                                    CTreeFunction Function = null;
                                    // Names are matched case-insensitively; each function class
                                    // fixes its parameter count in its own constructor.
                                    switch (FunctionName.ToLowerInvariant())
                                    {
                                        case "min": Function = new CTreeNodeMin(); break;
                                        case "max": Function = new CTreeNodeMax(); break;
                                        case "lerp": Function = new CTreeNodeLerp(); break;
                                        case "clamp": Function = new CTreeNodeClamp(); break;
                                        case "floor": Function = new CTreeNodeFloor(); break;
                                        case "ceil": Function = new CTreeNodeCeil(); break;
                                        case "ifelse": Function = new CTreeNodeIfElse(); break;
                                    }
                                    if (Function != null)
                                    {
                                        // After this warning, extra parameters are ignored and any
                                        // parameter not given becomes a zero constant.
                                        if (Param.Count != Function.m_Leaf.Length) Debug.LogWarningFormat("Not correct number of params for Function '{0}' (Got {1} ; Needed = {2})", FunctionName, Param.Count, Function.m_Leaf.Length);
                                        for (int ParamIndex = 0; ParamIndex < Function.m_Leaf.Length; ++ParamIndex)
                                        {
                                            if (ParamIndex < Param.Count)
                                            {
                                                // In tree mode RecursEval appends the parameter's
                                                // leaf to m_ArrayLeaf, so the last entry is the one
                                                // just built.
                                                RecursEval(Param[ParamIndex]);
                                                Function.m_Leaf[ParamIndex] = m_ArrayLeaf[m_ArrayLeaf.Count - 1];
                                            }
                                            else
                                            {
                                                Function.m_Leaf[ParamIndex] = new CTreeLeafNum();
                                            }
                                        }
                                        m_ArrayLeaf.Add(Function);
                                        // Stands in for the call in the rewritten text; the number
                                        // is the 1-based position just filled, which
                                        // CreateLeaf(string) resolves.
                                        str.Append("{{" + m_ArrayLeaf.Count);
                                    }
                                    else
                                    {
                                        Debug.LogWarningFormat("Unknown Function name '{0}' (from '{1}')", FunctionName, m_FullString);
                                        // A '0' takes the place of a call that can't be built, so
                                        // the rest of the expression still parses.
                                        str.Append('0');
                                    }
                                }
                                else
                                {
                                    Debug.LogWarningFormat("Functions aren't supported in this script (Name '{0}', from '{1}')", FunctionName, m_FullString);
                                    str.Append('0');
                                }
                            } // else is a parenthesis between operators
                            else
                            {
                                // A nameless group is an ordinary sub-expression, and its result
                                // token replaces it in place.
                                str.Append(RecursEval(FunctionParam));
                            }
                            break;
                        }
                    }
                    // The end was reached without a matching ')', so whatever follows the '(' is
                    // evaluated as if the group closed at the end of the text.
                    if (counter >= Str.Length)
                    {
                        if (counter - 1 - j > 0) str.Append(RecursEval(Str.Substring(j, counter - 1 - j)));
                        break;
                    }
                }
                while (true);
                // Looks for the next top-level group after the one just handled; when none is
                // left, the tail is copied and the rewritten text replaces Str.
                i = Str.IndexOf('(', counter);
                if (i < 0)
                {
                    if (Str.Length - counter > 0) str.Append(Str.Substring(counter, Str.Length - counter));
                    break;
                }
            }
            Str = str.ToString();
        }

        // In tree mode the leaf for the whole rewritten text is appended and a reference to it
        // returned; callers read it from the end of m_ArrayLeaf.
        if (m_EvalTree)
        {
            m_ArrayLeaf.Add(EvalTreeSub(Str));
            return "{{" + m_ArrayLeaf.Count;
        }

        // Also leaves the value in m_EvalValue for Eval. Nested calls overwrite it first, and the
        // outermost call writes the final one.
        m_EvalValue = EvalSub(Str);
        return m_EvalValue.ToString();
    }

    /// <summary>
    /// One-slot array reused for every String.Split call so that no separator array is allocated
    /// per split. It is rewritten just before each use, so a recursive call in between does no
    /// harm.
    /// </summary>
    private static readonly string[] m_SplitSeparator = new string[1];
    private static double m_EvalValue;
    private static string m_FullString;
    /// <summary>
    /// True only while EvalTree runs; it switches RecursEval from computing values to building
    /// leaves.
    /// </summary>
    private static bool m_EvalTree;

    /// <summary>
    /// Evaluates text with no parentheses left. It splits on m_Operator[OpNum], evaluates each part
    /// at the next level and folds the results; at the last level ('^') each part is an operand.
    /// Operands are tried in order as a static menu variable, "Rd" (a new random number), a '{'
    /// reference read from m_Ini, then ParseValue. An empty part counts as 0, so "-3" is 0-3.
    /// </summary>
    private static double EvalSub(string Str, int OpNum = 0)
    {
        bool UltimateOp = OpNum == m_Operator.Length - 1;
        // The test uses only the operator's first character; when that character is present but
        // the full operator isn't, Split returns the text as a single part.
        if (!UltimateOp && Str.IndexOf(m_Operator[OpNum][0]) < 0) return EvalSub(Str, OpNum + 1); // no Operator found, go one level deeper (avoid useless Split and Loop)

        m_SplitSeparator[0] = m_Operator[OpNum];
        var Part = Str.Split(m_SplitSeparator, StringSplitOptions.None);
        double Value1 = 0.0;
        // Parts are folded from right to left: Value1 holds the right-hand result and Value2 the
        // part to its left. So "2^3^2" gives 2^9=512 ('-' and '/' regroup to give the left-to-right result).
        for (int j = Part.Length - 1; j >= 0; --j)
        {
            double Value2;
            // A '-' directly after another operator is a sign, not a subtraction. For "2*-3" the
            // parts are "2*" and "3"; "2*" ends with "*", so the parts are merged back to "2*-3"
            // and handed to the deeper levels. An empty part between two '-' ("3--3", left by a
            // negative group) makes the second one the sign of the part after it.
            if (OpNum == (int)EOperator.e_Minus && j > 0)
            {
                var Ope = Part[j - 1].Trim();
                for (int i = OpNum + 1; i < m_Operator.Length; ++i)
                {
                    // The empty-part test does not depend on i, so it is met on the first pass of
                    // the loop.
                    if (CToo.EndsWith(Ope, m_Operator[i]) || (Ope.Length == 0 && j > 1))
                    {
                        --j;
                        // The merged part keeps its '-' and is evaluated at the higher levels,
                        // where a leading '-' reaches ParseValue as part of a literal.
                        Part[j] = Part[j] + '-' + Part[j + 1];
                        break;
                    }
                }
            }
            var part = Part[j].Trim();
            if (part.Length == 0)
            {
                Value2 = 0;
            }
            else
            {
                if (!UltimateOp)
                    Value2 = EvalSub(part, OpNum + 1);
                else
                {
                    var Variable = CMenu.GetVariableStatic(part, false);
                    if (Variable != null)
                    {
                        Value2 = Variable.Value;
                    }
                    else if (part == "Rd")
                    {
                        // Drawn again on every evaluation; "Rd" is matched case-sensitively here.
                        Value2 = UnityEngine.Random.value;
                    }
                    else if (part[0] == '{' && m_Ini != null)
                    {
                        Value2 = m_Ini.GetDouble(part);
                    }
                    else
                    {
                        Value2 = ParseValue(part);
                    }
                }
            }
            // The rightmost part seeds Value1. If that part was merged with a sign, j no longer
            // equals the last index and the switch runs with Value1 still 0. For "3--3" the merged
            // "-3" gives 0+(-3), and then 3-(-3)=6.
            if (j == Part.Length - 1)
            {
                Value1 = Value2;
            }
            else switch ((EOperator)OpNum)
                {
                    case EOperator.e_Bigger:
                        Value1 = Value2 > Value1 ? 1 : 0;
                        break;
                    case EOperator.e_BiggerOrEqual:
                        Value1 = Value2 >= Value1 ? 1 : 0;
                        break;
                    case EOperator.e_Smaller:
                        Value1 = Value2 < Value1 ? 1 : 0;
                        break;
                    case EOperator.e_SmallerOrEqual:
                        Value1 = Value2 <= Value1 ? 1 : 0;
                        break;
                    case EOperator.e_Plus:
                        Value1 += Value2;
                        break;
                    case EOperator.e_Minus:
                        // Every part to the right of the first is summed, and the sum is taken
                        // from the first part: "10-3-2" gives 2, then 5, then 10-5=5.
                        if (j > 0) Value1 += Value2; else Value1 = Value2 - Value1;
                        break;
                    case EOperator.e_Multiply:
                        Value1 *= Value2;
                        break;
                    case EOperator.e_Divide:
                        // As for '-': the rightmost divisors are multiplied, then the first part is divided by them.
                        if (j > 0) Value1 *= Value2; else Value1 = Value2 / Value1;
                        break;
                    case EOperator.e_Power:
                        Value1 = Math.Pow(Value2, Value1);
                        break;
                    case EOperator.e_Concatenate:
                        Value1 += Value2; // This one is more a special value than an operator in itself
                        break;
                    case EOperator.e_LogicalAnd:
                        // Logical results are 1 or 0, and any non-zero operand counts as true.
                        // Both sides are already computed by the time they are combined.
                        Value1 = Value2 != 0.0 && Value1 != 0.0 ? 1 : 0;
                        break;
                    case EOperator.e_LogicalOr:
                        Value1 = Value2 != 0.0 || Value1 != 0.0 ? 1 : 0;
                        break;
                    case EOperator.e_LogicalXor:
                        Value1 = (((Value2 == 0.0) ^ (Value1 == 0.0)) ? 1 : 0);
                        break;
                    case EOperator.e_Equal:
                        Value1 = Value2 == Value1 ? 1 : 0;
                        break;
                    case EOperator.e_NotEqual:
                        Value1 = Value2 != Value1 ? 1 : 0;
                        break;
                    default:
                        break;
                }
        }
        return Value1;
    }

    /// <summary>
    /// Turns one operand into a number. A literal starting with "0x" goes to CToo.TryParseHex and
    /// other literals to CMath.ParseDouble; other text is looked up by name in m_Variables. Each
    /// failure returns 0 after a warning, except that names starting with "TV_" fail without one.
    /// The text must be non-empty, since its first character is read at once.
    /// </summary>
    public static double ParseValue(string Part)
    {
        char First = Part[0];
        // Text that starts with a digit or a sign, or any text when no variable dictionary is set,
        // is parsed as a literal.
        if ((First >= '0' && First <= '9') || First == '-' || m_Variables == null)
        {
            if (Part.Length > 1 && Part[0] == '0' && Part[1] == 'x')
            {
                uint result;
                if (!CToo.TryParseHex(Part, out result, true))
                {
                    Debug.LogWarning("Eval: '" + Part + "' can't be parsed as Int (from '" + m_FullString + "')");
                    return 0;
                }
                return result;
            }
            else
            {
                double result;
                if (!CMath.ParseDouble(Part, out result))
                {
                    // When a menu is active, a failed literal is reported as a variable missing
                    // from that menu, since a name with no dictionary set also ends up in this
                    // branch.
                    if (CMenuManagerSys.m_pCurrentMenu != null)
                        UnityEngine.Debug.LogWarningFormat("Warning: Variable '{0}' is not defined in Menu '{1}'\n", Part, CMenuManagerSys.m_pCurrentMenu.m_Name);
                    else
                        Debug.LogWarning("Eval: '" + Part + "' can't be parsed as Double (from '" + m_FullString + "')");
                    return 0;
                }
                return result;
            }
        }
        else // if Part is alphanumeric, it must be a variable
        {
            double Value;
            if (!m_Variables.TryGetValue(Part, out Value))
            {
                if (!CToo.StartsWith(Part, "TV_"))
                    Debug.LogWarning("Eval: Couldn't find '" + Part + "' in dictionary (from '" + m_FullString + "')");
                return 0;
            }
            return Value;
        }
    }
    #endregion

    /// <summary>
    /// Builds a reusable tree instead of a value. A runtime menu variable (looked up in lower case)
    /// becomes a live CTreeLeafIni, a static one becomes a constant, and text that parses as a
    /// number becomes a constant. Otherwise RecursEval runs in tree mode, and the last leaf it
    /// appended is the root. Names become CTreeLeafVar only if they are keys of m_Variables at
    /// build time, so that dictionary must already be set.
    /// </summary>
    public static CTreeLeaf EvalTree(string Str, CTooIni Ini = null)
    {
        if (Str == null) return null;
        if (Str.Length == 0) return new CTreeLeafText("");
        var Lower = Str.ToLowerInvariant();
        var Variable = CMenu.GetVariableRT(Lower, true);
        if (Variable != null) // NEVER send '!' in CMenu.GetVariable !!!!
        {
            return new CTreeLeafIni(Variable.Entry);
        }

        var VarStatic = CMenu.GetVariableStatic(Lower, true);
        if (VarStatic != null)
        {
            return new CTreeLeafNum(VarStatic.Value);
        }

        double Value;
        // A '$' prefix skips the numeric shortcut, so such text always goes through the parser.
        if (Str[0] != '$' && CMath.ParseDouble(Str, out Value))
        {
            return new CTreeLeafNum(Value);
        }

        m_Ini = Ini ?? CToo.m_Ini;
        m_EvalTree = true;
        m_FullString = Str;
        RecursEval(Str);
        m_EvalTree = false;
        if (m_ArrayLeaf.Count == 0)
        {
            Debug.LogWarningFormat("EvalTree of '{0}' didn't work ?!", Str);
            return new CTreeLeafNum();
        }
        // The root is the last leaf added. Clearing the list only drops the list's references,
        // because the tree holds its own links to its leaves.
        var o = m_ArrayLeaf[m_ArrayLeaf.Count - 1];
        m_ArrayLeaf.Clear();
        return o;
    }

    /// <summary>
    /// Leaves built for groups and function calls while one tree is parsed, addressed by the "{{N"
    /// tokens (N = position + 1); emptied at the end of EvalTree.
    /// </summary>
    private static List<CTreeLeaf> m_ArrayLeaf = new List<CTreeLeaf>();

    /// <summary>
    /// Tree counterpart of EvalSub for one operator level: it splits on m_Operator[OpNum] and lets
    /// CreateLeaf build the nodes. Text starting with '@' (the '@' dropped) or with "http" is
    /// returned whole as literal text, so the ':' and '/' of a link starting the text are not read
    /// as operators. There is no shortcut when the operator is absent, and the split then yields
    /// one token. Str must not be empty.
    /// </summary>
    private static CTreeLeaf EvalTreeSub(string Str, int OpNum = 0)
    {
        if (Str[0] == '@')
            return new CTreeLeafText(Str.Substring(1));
        if (CToo.StartsWith(Str, "http"))
			return new CTreeLeafText(Str);

        m_SplitSeparator[0] = m_Operator[OpNum];
        return CreateLeaf(OpNum, Str.Split(m_SplitSeparator, StringSplitOptions.None));
    }

    /// <summary>
    /// Builds the node for tokens 0..TokenIndex of one split level, working from the right. The
    /// token at TokenIndex becomes the right child, parsed at the next level, and the tokens before
    /// it become the left child, so every level groups to the left: "a-b-c" becomes (a-b)-c. A
    /// TokenIndex of -1 stands for the last token. A lone token is passed down a level, or to
    /// CreateLeaf(string) at the last level.
    /// </summary>
    private static CTreeLeaf CreateLeaf(int OpNum, string[] Token, int TokenIndex = -1)
    {
        if (TokenIndex == -1) TokenIndex = Token.Length - 1;

        // Same sign merge as in EvalSub: for "2*-3" the token "2*" ends with '*', so "2*" and "3"
        // are joined back into "2*-3" and passed down whole.
        if (OpNum == (int)EOperator.e_Minus && TokenIndex > 0)
        {
            var Ope = Token[TokenIndex - 1].Trim();
            for (int i = OpNum + 1; i < m_Operator.Length; ++i)
            {
                if (CToo.EndsWith(Ope, m_Operator[i]))
                {
                    --TokenIndex;
                    Token[TokenIndex] = Token[TokenIndex] + '-' + Token[TokenIndex + 1];
                    break;
                }
            }
        }

        var Part = Token[TokenIndex].Trim();
        // An empty token, such as the one before a leading '-', becomes a base CTreeLeaf, whose
        // text is empty.
        if (Part.Length == 0) return new CTreeLeaf();
        if (TokenIndex == 0)
        {
            if (OpNum == m_Operator.Length - 1)
            {
                return CreateLeaf(Part);
            }
            return EvalTreeSub(Part, OpNum + 1);
        }

        CTreeNode Node;
        switch ((EOperator)OpNum)
        {
            case EOperator.e_Bigger:
                Node = new CTreeNodeBigger(); break;
            case EOperator.e_BiggerOrEqual:
                Node = new CTreeNodeBiggerOrEqual(); break;
            case EOperator.e_Smaller:
                Node = new CTreeNodeSmaller(); break;
            case EOperator.e_SmallerOrEqual:
                Node = new CTreeNodeSmallerOrEqual(); break;
            case EOperator.e_Plus:
                Node = new CTreeNodePlus(); break;
            case EOperator.e_Minus:
                Node = new CTreeNodeMinus(); break;
            case EOperator.e_Multiply:
                Node = new CTreeNodeMultiply(); break;
            case EOperator.e_Divide:
                Node = new CTreeNodeDivide(); break;
            case EOperator.e_Power:
                Node = new CTreeNodePower(); break;
            case EOperator.e_Concatenate:
                Node = new CTreeNodeConcatenate(); break;
            case EOperator.e_LogicalAnd:
                Node = new CTreeNodeLogicalAnd(); break;
            case EOperator.e_LogicalOr:
                Node = new CTreeNodeLogicalOr(); break;
            case EOperator.e_LogicalXor:
                Node = new CTreeNodeLogicalXor(); break;
            case EOperator.e_Equal:
                Node = new CTreeNodeEqual(); break;
            case EOperator.e_NotEqual:
                Node = new CTreeNodeNotEqual(); break;
            default: Node = new CTreeNodePlus(); break;
        }

        // Below the last level the right token may still hold operators that bind tighter, so it
        // is parsed one level down.
        if (OpNum < m_Operator.Length - 1)
        {
            Node.m_RightLeaf = EvalTreeSub(Part, OpNum + 1);
        }
        else
        {
            Node.m_RightLeaf = CreateLeaf(Part);
        }
        // Recursion on the remaining tokens builds the left subtree, ending at token 0.
        Node.m_LeftLeaf = CreateLeaf(OpNum, Token, TokenIndex - 1);
        // Two constant operands are folded into one number when the tree is built. A ':' node
        // stays, so its joined text is kept.
        if (!Node.IsString() && Node.m_LeftLeaf.GetType() == ELeaf.e_Constant && Node.m_RightLeaf.GetType() == ELeaf.e_Constant)
        {
            // Folding works bottom-up, so "1+2+3" first folds its left side to 3 and then gives a
            // single 6. Text leaves also count as constant and read as 0 here.
            return new CTreeLeafNum(Node.GetValue());
        }
        return Node;
    }

    /// <summary>
    /// Turns one operand into a leaf, trying in this order: runtime menu variable (live
    /// CTreeLeafIni), static menu variable (constant), "Rd" (random, read anew each time), "{{N"
    /// back-reference, "{...}" config reference, number, dictionary variable, quoted text, and
    /// finally bare text.
    /// </summary>
    private static CTreeLeaf CreateLeaf(string Part)
    {
        var Lower = Part.ToLowerInvariant();
        var Variable = CMenu.GetVariableRT(Lower, true);
        if (Variable != null) // NEVER send '!' in CMenu.GetVariable !!!!
        {
            return new CTreeLeafIni(Variable.Entry);
        }

        var VarStatic = CMenu.GetVariableStatic(Lower, true);
        if (VarStatic != null)
        {
            return new CTreeLeafNum(VarStatic.Value);
        }

        if (Part == "Rd")
        {
            return new CTreeLeafRandom();
        }

        char First = Part[0];
        if (First == '{')
        {
            if (Part.Length > 1 && Part[1] == '{')
            {
                // A "{{N" token from RecursEval, where N is 1-based, so "{{1" is the first leaf
                // built.
                return m_ArrayLeaf[int.Parse(Part.Substring(2)) - 1];
            }
            string Localize;
            // Two or more names, or one name starting with '$', give a live config leaf; one plain
            // name is read as a localised text code.
            var Names = m_Ini.GetNames(Part, out Localize);
            if (Names.Length >= 2 || (Names.Length == 1 && Names[0][0] == '$'))
            {
                return new CTreeLeafIni(Names, Localize);
            }
            else if (Names.Length >= 1)
            {
                return new CTreeLeafLocalizedText(Names[0]);
            }
            else
            {
                Debug.LogWarning("No text within {} (from '" + m_FullString + "')");
                return new CTreeLeafText("");
            }
        }
        else if ((First >= '0' && First <= '9') || First == '-')
        {
            if (Part.Length > 1 && Part[0] == '0' && Part[1] == 'x')
            {
                uint result;
                if (!CToo.TryParseHex(Part, out result, true))
                {
                    Debug.LogWarning("Eval: '" + Part + "' can't be parsed as Int (from '" + m_FullString + "')");
                    return new CTreeLeafNum(0);
                }
				return new CTreeLeafNum(result);
            }
            else
            {
                double result;
                if (!CMath.ParseDouble(Part, out result))
                {
                    Debug.LogWarning("Eval: '" + Part + "' can't be parsed as Double (from '" + m_FullString + "')");
                    return new CTreeLeafNum(0);
                }
				return new CTreeLeafNum(result);
            }
        }
        else // if Part is alphanumeric, it must be a variable
        {
            // Only names already in m_Variables when the tree is built become variables; their
            // value is then read on each evaluation.
            if (m_Variables != null && m_Variables.ContainsKey(Part))
            {
                return new CTreeLeafVar(Part);
            }
            // Quotes are stripped only when both ends carry one and the text is longer than one
            // character.
            if (Part.Length > 1 && Part[0] == '"' && Part[Part.Length - 1] == '"')
            {
                return new CTreeLeafText(Part.Substring(1, Part.Length - 2));
            }
            // Any other bare word is kept as text, which reads as 0 as a number.
            return new CTreeLeafText(Part);
        }
    }

    #region TreeStructure
    /// <summary>
    /// Kind of leaf. Folding in CreateLeaf only merges pairs that both report e_Constant, so a leaf
    /// whose value can change must override GetType.
    /// </summary>
    public enum ELeaf
    {
        e_Constant,
        e_Ini,
        e_Dynamic,
        e_Node,
        e_Function,
    };

    /// <summary>
    /// Base of every tree element. By default it is a constant whose number comes from parsing its
    /// own text, or 0 when that fails; subclasses override GetValue, GetString or both.
    /// </summary>
    public class CTreeLeaf
    {
        public virtual double GetValue()
        {
            double d;
            if (CMath.ParseDouble(GetString(), out d))
                return d;
            else return 0d;
        }
        public float GetFloat() { return (float)GetValue(); }

        public virtual string GetString()
        {
            return String.Empty;
        }
        public virtual bool IsString()
        {
            return false;
        }
        public virtual void UpdateIni()
        {
        }

        /// <summary>
        /// Sets the shared dictionary and config before evaluating. The whole tree sees them, and
        /// so does any later read that does not pass its own.
        /// </summary>
        public double GetValue(Dictionary<string, double> Var, CTooIni Ini = null)
        {
            m_Variables = Var;
            m_Ini = Ini ?? CToo.m_Ini;
            return GetValue();
        }
        /// <summary>
        /// A float holds integers exactly only up to 2^24 (16777216), so larger magnitudes are
        /// rounded in double instead. Above 2^24 the value goes through UInt32, so a colour word
        /// such as 0xFF000000 (4278190080) comes back as the Int32 with the same bits, -16777216.
        /// </summary>
        public Int32 GetBigInt()
        {
            double d = GetValue();
            if (d > (1 << 24))
            {
                UInt32 u = (UInt32)Math.Round(d);
                return (Int32)u;
            }
            else if (d < -(1 << 24))
            {
                return (Int32)Math.Round(d);
            }
            return Mathf.RoundToInt((float)d);
        }
        /// <summary>
        /// Rounds through float, so values beyond 2^24 lose precision, which GetBigInt avoids.
        /// </summary>
        public Int32 GetValueInt() { return Mathf.RoundToInt((float)GetValue()); }
        public Int32 GetValueInt(Dictionary<string, double> Var, CTooIni Ini = null) { return Mathf.RoundToInt((float)GetValue(Var, Ini)); }
        /// <summary>
        /// A colour leaf returns its own colour; any other leaf's integer is taken as an unsigned
        /// colour code for CMenu.GetColorFromHex.
        /// </summary>
        public Color GetColor()
        {
            var LeafColor = this as CTreeLeafColor;
            return LeafColor != null ? LeafColor.m_Value : CMenu.GetColorFromHex(unchecked((uint)GetBigInt()));
        }

        /// <summary>
        /// This hides object.GetType for any expression typed as a tree leaf; the folding check in
        /// CreateLeaf calls this one.
        /// </summary>
        public virtual ELeaf GetType()
        {
            return ELeaf.e_Constant;
        }

        /// <summary>
        /// Overridden by variable leaves and by the container types, which search their children
        /// for the name.
        /// </summary>
        public virtual bool ContainVariable(string Var)
        {
            return false;
        }

        /// <summary>
        /// Does nothing in the base; numbers negate themselves and text-like leaves log an error.
        /// </summary>
        public virtual void Invert()
        {
        }
    }

    /// <summary>
    /// Fixed number, also used as the result of folding and as the default for function parameters
    /// not given.
    /// </summary>
    public class CTreeLeafNum : CTreeLeaf
    {
        public double m_Value;

        public CTreeLeafNum(double Value = 0)
        {
            m_Value = Value;
        }

        public override string GetString()
        {
            return m_Value.ToString();
        }

        public override double GetValue()
        {
            return m_Value;
        }

        public override void Invert()
        {
            m_Value = -m_Value;
        }
    }

    /// <summary>
    /// Holds a colour that GetColor returns directly; GetType stays e_Constant.
    /// </summary>
    public class CTreeLeafColor : CTreeLeaf
    {
        public Color m_Value;

        public CTreeLeafColor(Color Value)
        {
            m_Value = Value;
        }
        public override string GetString()
        {
            return m_Value.ToString();
        }
    }

    /// <summary>
    /// Wraps any object; its text is the object's ToString, and its number is whatever
    /// CMath.ParseDouble makes of that text.
    /// </summary>
    public class CTreeLeafObj : CTreeLeaf
    {
        public System.Object m_Object;

        public CTreeLeafObj(System.Object Obj)
        {
            m_Object = Obj;
        }

        public override string GetString()
        {
            return m_Object.ToString();
        }
    }

    /// <summary>
    /// Literal text. GetValue is always 0, even when the text reads as a number.
    /// </summary>
    public class CTreeLeafText : CTreeLeaf
    {
        public string m_Value;

        public CTreeLeafText(string Value)
        {
            m_Value = Value;
        }

        public override string GetString()
        {
            return m_Value;
        }

        public override double GetValue()
        {
            return 0;
        }

        public override void Invert()
        {
            Debug.LogError("Can't Invert this value");
        }
        public override bool IsString()
        {
            return true;
        }
    }

    /// <summary>
    /// Marks leaves whose value can change between reads, which keeps CreateLeaf from folding them
    /// into constants.
    /// </summary>
    public class CTreeLeafDynamic : CTreeLeaf
    {
        public override ELeaf GetType()
        {
            return ELeaf.e_Dynamic;
        }
    }

    /// <summary>
    /// Name looked up in the shared m_Variables on every read, so one tree can be evaluated against
    /// different dictionaries through GetValue(Var, Ini).
    /// </summary>
    public class CTreeLeafVar : CTreeLeafDynamic
    {
        public string m_Variable;

        public CTreeLeafVar(string Variable)
        {
            m_Variable = Variable;
        }
        public override double GetValue()
        {
            double Value;
            if (m_Variables == null || !m_Variables.TryGetValue(m_Variable, out Value))
            {
                if (!CToo.StartsWith(m_Variable, "TV_"))
                    Debug.LogWarning("Eval: Couldn't find '" + m_Variable + "' in dictionary");
                return 0;
            }
            return Value;
        }

        /// <summary>
        /// When the name can't be resolved, the name itself is the text.
        /// </summary>
        public override string GetString()
        {
            double Value;
            if (m_Variables == null || !m_Variables.TryGetValue(m_Variable, out Value))
            {
                return m_Variable;
            }
            return Value.ToString();
        }

        public override bool ContainVariable(string Var)
        {
            // Exact, case-sensitive match.
            return Var == m_Variable;
        }
    }

    /// <summary>
    /// Gives a new Random.value, between 0 and 1, on every read.
    /// </summary>
    public class CTreeLeafRandom : CTreeLeafDynamic
    {
        public override double GetValue()
        {
            return UnityEngine.Random.value;
        }
    }

    /// <summary>
    /// Live value from a CCfg, built either from the names of a '{...}' reference or from a runtime
    /// menu variable's entry.
    /// </summary>
    public class CTreeLeafIni : CTreeLeafDynamic
    {
        public CCfg m_Cfg;

        public CTreeLeafIni(string[] Token, string Localize = null)
        {
            m_Cfg = new CCfg(Token, Localize, false);
        }
        public CTreeLeafIni(CTooIni.CEntry Entry)
        {
            m_Cfg = new CCfg(Entry);
        }

        public override ELeaf GetType()
        {
            return ELeaf.e_Ini;
        }

        public override double GetValue()
        {
            return m_Cfg.GetValue();
        }

        public override string GetString()
        {
            return m_Cfg.GetString();
        }

        public override void Invert()
        {
            Debug.LogError("Can't Invert this value");
        }

        /// <summary>
        /// UpdateEntry runs first, so the number check sees the entry currently bound to the CCfg.
        /// </summary>
        public override bool IsString()
        {
            m_Cfg.UpdateEntry();
            return !m_Cfg.m_pEntry.IsNumber();
        }

        /// <summary>
        /// Rebinds to the entry that CGameSys.GetEntry returns for the same section and name,
        /// passing the current value; entries without a section are left as they are.
        /// </summary>
        public override void UpdateIni()
        {
            if (m_Cfg.m_pEntry.m_Section != null)
                m_Cfg.m_pEntry = CGameSys.GetEntry(m_Cfg.m_pEntry.m_Section.m_Name, m_Cfg.m_pEntry.m_Name, m_Cfg.GetValue(), true);
        }
    }

    /// <summary>
    /// Text code looked up through CMenuSys.GetText on every read, using the value of
    /// m_AlternateText at that moment.
    /// </summary>
    public class CTreeLeafLocalizedText : CTreeLeafDynamic
    {
        public string m_TextCode;
        public CTreeLeafLocalizedText(string TextCode)
        {
            m_TextCode = TextCode;
        }

        public override double GetValue()
        {
            // The text goes through ParseValue, so text starting with a digit or '-' becomes that
            // number, and other text is looked up in m_Variables when one is set.
            return CInterpreter.ParseValue(CMenuSys.GetText(m_TextCode, true, m_AlternateText));
        }
        public override string GetString()
        {
            return CMenuSys.GetText(m_TextCode, true, m_AlternateText);
        }

        public override void Invert()
        {
            Debug.LogError("Can't Invert this value");
        }
        public override bool IsString()
        {
            return true;
        }
    }

    /// <summary>
    /// Binary operator node. CreateLeaf always sets both children, and each subclass computes its
    /// value from the left and right child in that order.
    /// </summary>
    public class CTreeNode : CTreeLeaf
    {
        public CTreeLeaf m_LeftLeaf;
        public CTreeLeaf m_RightLeaf;

        public override ELeaf GetType()
        {
            return ELeaf.e_Node;
        }

        public override bool ContainVariable(string Var)
        {
            return m_LeftLeaf.ContainVariable(Var) || m_RightLeaf.ContainVariable(Var);
        }

        /// <summary>
        /// Passes the refresh down to both children.
        /// </summary>
        public override void UpdateIni()
        {
            m_LeftLeaf.UpdateIni();
            m_RightLeaf.UpdateIni();
        }

        public override string GetString()
        {
            return GetValue().ToString();
        }
    };

    public class CTreeNodePlus : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() + m_RightLeaf.GetValue();
        }
    };

    public class CTreeNodeBigger : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() > m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    public class CTreeNodeBiggerOrEqual : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() >= m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    public class CTreeNodeSmaller : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() < m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    public class CTreeNodeSmallerOrEqual : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() <= m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    public class CTreeNodeMinus : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() - m_RightLeaf.GetValue();
        }
    };

    public class CTreeNodeMultiply : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() * m_RightLeaf.GetValue();
        }
    };

    public class CTreeNodeDivide : CTreeNode
    {
        public override double GetValue()
        {
            // Plain double division, so a zero divisor gives infinity or NaN rather than an
            // exception.
            return m_LeftLeaf.GetValue() / m_RightLeaf.GetValue();
        }
    };

    public class CTreeNodePower : CTreeNode
    {
        public override double GetValue()
        {
            return Math.Pow(m_LeftLeaf.GetValue(), m_RightLeaf.GetValue());
        }
    };

    /// <summary>
    /// Joins the children's texts. GetValue is not overridden, so the number is the parse of the
    /// joined text: "1:2" gives "12" and 12. IsString keeps the node from being folded.
    /// </summary>
    public class CTreeNodeConcatenate : CTreeNode
    {
        public override bool IsString()
        {
            return true;
        }

        public override string GetString()
        {
            return m_LeftLeaf.GetString() + m_RightLeaf.GetString();
        }
    };

    public class CTreeNodeLogicalAnd : CTreeNode
    {
        public override double GetValue()
        {
            // C# short-circuits here: when the left child is 0, the right child is not read.
            return (m_LeftLeaf.GetValue() != 0.0 && m_RightLeaf.GetValue() != 0.0) ? 1 : 0;
        }
    };

    public class CTreeNodeLogicalOr : CTreeNode
    {
        public override double GetValue()
        {
            return (m_LeftLeaf.GetValue() != 0.0 || m_RightLeaf.GetValue() != 0.0) ? 1 : 0;
        }
    };

    public class CTreeNodeLogicalXor : CTreeNode
    {
        public override double GetValue()
        {
            return ((m_LeftLeaf.GetValue() == 0.0) ^ (m_RightLeaf.GetValue() == 0.0)) ? 1 : 0;
        }
    };

    public class CTreeNodeEqual : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() == m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    public class CTreeNodeNotEqual : CTreeNode
    {
        public override double GetValue()
        {
            return m_LeftLeaf.GetValue() != m_RightLeaf.GetValue() ? 1 : 0;
        }
    };

    /// <summary>
    /// Base for functions with a fixed number of parameter leaves. Each subclass constructor sizes
    /// m_Leaf through Init, and RecursEval fills every slot, using a zero constant for any
    /// parameter not given.
    /// </summary>
    public class CTreeFunction : CTreeLeaf
    {
        public CTreeLeaf[] m_Leaf;

        public void Init(int NbParam)
        {
            m_Leaf = new CTreeLeaf[NbParam];
        }

        public override ELeaf GetType()
        {
            return ELeaf.e_Function;
        }

        public override bool ContainVariable(string Var)
        {
            for (int i = 0; i < m_Leaf.Length; ++i)
            {
                if (m_Leaf[i].ContainVariable(Var))
                    return true;
            }
            return false;
        }

        public override string GetString()
        {
            return GetValue().ToString();
        }
    }

    public class CTreeNodeMin : CTreeFunction
    {
        public CTreeNodeMin() { Init(2); }
        public override double GetValue()
        {
            var A = m_Leaf[0].GetValue();
            var B = m_Leaf[1].GetValue();
            return A < B ? A : B;
        }
    };

    /// <summary>
    /// Derives from CTreeNodeMin, whose constructor gives it two parameter slots.
    /// </summary>
    public class CTreeNodeMax : CTreeNodeMin
    {
        public override double GetValue()
        {
            var A = m_Leaf[0].GetValue();
            var B = m_Leaf[1].GetValue();
            return A > B ? A : B;
        }
    };

    public class CTreeNodeLerp : CTreeFunction
    {
        public CTreeNodeLerp() { Init(3); }
        public override double GetValue()
        {
            var A = m_Leaf[0].GetValue();
            var B = m_Leaf[1].GetValue();
            var Value = m_Leaf[2].GetValue();
            // Not clamped: A=0, B=10 and Value=2 give 20.
            return A * (1 - Value) + B * Value;
        }
    };

    public class CTreeNodeClamp : CTreeFunction
    {
        public CTreeNodeClamp() { Init(3); }
        public override double GetValue()
        {
            var a = m_Leaf[0].GetValue();
            var b = m_Leaf[1].GetValue();
            var c = m_Leaf[2].GetValue();
            // Parameters are (value, min, max), with the min test first: clamp(5,0,3) gives 3 and
            // clamp(-1,0,3) gives 0.
            return (a < b) ? b : (a > c) ? c : a;
        }
    };

    public class CTreeNodeFloor : CTreeFunction
    {
        public CTreeNodeFloor() { Init(1); }
        public override double GetValue()
        {
            // Goes through float, so large values lose precision before being rounded down.
            return Mathf.Floor(m_Leaf[0].GetFloat());
        }
    };

    public class CTreeNodeCeil : CTreeFunction
    {
        public CTreeNodeCeil() { Init(1); }
        public override double GetValue()
        {
            return Mathf.Ceil(m_Leaf[0].GetFloat());
        }
    };

    public class CTreeNodeIfElse : CTreeFunction
    {
        public CTreeNodeIfElse() { Init(3); }

        /// <summary>
        /// Reports text when either branch is text, whichever one the condition picks.
        /// </summary>
        public override bool IsString()
        {
            return m_Leaf[1].IsString() || m_Leaf[2].IsString();
        }

        public override double GetValue()
        {
            // Only the chosen branch is evaluated.
            return (m_Leaf[0].GetValue() != 0.0) ? m_Leaf[1].GetValue() : m_Leaf[2].GetValue();
        }

        public override string GetString()
        {
            return (m_Leaf[0].GetValue() != 0.0) ? m_Leaf[1].GetString() : m_Leaf[2].GetString();
        }
    };
    #endregion
}
