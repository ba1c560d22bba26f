/*
 * Wraps a StringBuilder so text can be built with + and * operators. Each operator appends to the
 * left operand's buffer and returns that same object, so a chained sum mutates the first builder
 * rather than making new ones.
 */
using System.Text;

using UnityEngine;

// ############################################################ CStringBuilder
public class CStringBuilder
{
    public System.Text.StringBuilder m_Sb = null;

    // #################################################### Public Constructor(s)
    public CStringBuilder() { m_Sb = new System.Text.StringBuilder(); }
    public CStringBuilder(int Capacity) { m_Sb = new System.Text.StringBuilder(Capacity); }

    // ########################################################## Public Methods
    public int Length { get { return m_Sb.Length; } set { m_Sb.Length = value; } }

    // ######################################################## Public Operators
    public static CStringBuilder operator +(CStringBuilder SbA, CStringBuilder SbB) { SbA.m_Sb.Append(SbB); return SbA; }
    public static CStringBuilder operator +(CStringBuilder Sb, string Str) { Sb.m_Sb.Append(Str); return Sb; }
    public static CStringBuilder operator +(CStringBuilder Sb, int i) { Sb.m_Sb.Append(i); return Sb; }
    public static CStringBuilder operator +(CStringBuilder Sb, char c) { Sb.m_Sb.Append(c); return Sb; }

    // duplicate string x time and append them to current Sb, example : '('*8
    public static CStringBuilder operator *(CStringBuilder Sb, int NbDuplicate)
    {
        // Example: "ab" * 3 becomes "ababab". Capacity is grown to the final length, then the
        // current text is copied once and appended NbDuplicate - 1 times. A count of 0 or 1 leaves
        // the text unchanged.
        if (Sb.m_Sb.Capacity < Sb.Length * NbDuplicate)
            Sb.m_Sb.Capacity = Sb.Length * NbDuplicate;
        var StbTmp = Sb.ToString();
        for (var i = 0; i < NbDuplicate - 1; i++)
            Sb.m_Sb.Append(StbTmp);
        return Sb;
    }

    public override string ToString() { return m_Sb.ToString(); }
}
