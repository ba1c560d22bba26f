using System;
using System.Globalization;

/// <summary>
/// Signed 64-bit fixed point number with 32 fractional bits: the value is m_f / 2^32.
/// </summary>
public struct CTooFloat
{
	const double es_One = 4294967296.0;

	public long m_f;

	/// <summary>The integer value I.</summary>
	public CTooFloat(int I) { m_f = (long)I << 32; }
	/// <summary>Raw bits.</summary>
	public CTooFloat(long Raw) { m_f = Raw; }

	static long DivRound(long a, long b)
	{
		return (a >= 0 ? a + b / 2 : a - b / 2) / b;
	}

	public static CTooFloat Percent(int p) { return new CTooFloat(DivRound((long)p << 32, 100)); }
	public static CTooFloat Permil(int m) { return new CTooFloat(DivRound((long)m << 32, 1000)); }
	public static CTooFloat PerMillion(int m) { return new CTooFloat(DivRound((long)m << 32, 1000000)); }

	public static CTooFloat NewChecked(float F)
	{
		CAssert.Check(F > -2147483648f && F < 2147483648f, "CTooFloat out of range: " + F);
		return new CTooFloat((long)(F * es_One));
	}

	public float GetFloatChecked()
	{
		return (float)(m_f / es_One);
	}

	public static int GetSize() { return sizeof(long); }

	public override string ToString()
	{
		return (m_f / es_One).ToString(CultureInfo.InvariantCulture);
	}

	public override bool Equals(object o) { return o is CTooFloat && ((CTooFloat)o).m_f == m_f; }
	public override int GetHashCode() { return m_f.GetHashCode(); }

	public static implicit operator CTooFloat(int I) { return new CTooFloat(I); }

	public static CTooFloat operator +(CTooFloat a, CTooFloat b) { return new CTooFloat(a.m_f + b.m_f); }
	public static CTooFloat operator -(CTooFloat a, CTooFloat b) { return new CTooFloat(a.m_f - b.m_f); }
	public static CTooFloat operator -(CTooFloat a) { return new CTooFloat(-a.m_f); }
	public static CTooFloat operator *(CTooFloat a, CTooFloat b) { return new CTooFloat((long)(((Int128)a.m_f * b.m_f) >> 32)); }
	public static CTooFloat operator /(CTooFloat a, CTooFloat b) { return new CTooFloat((long)(((Int128)a.m_f << 32) / b.m_f)); }

	public static bool operator ==(CTooFloat a, CTooFloat b) { return a.m_f == b.m_f; }
	public static bool operator !=(CTooFloat a, CTooFloat b) { return a.m_f != b.m_f; }
	public static bool operator <(CTooFloat a, CTooFloat b) { return a.m_f < b.m_f; }
	public static bool operator >(CTooFloat a, CTooFloat b) { return a.m_f > b.m_f; }
	public static bool operator <=(CTooFloat a, CTooFloat b) { return a.m_f <= b.m_f; }
	public static bool operator >=(CTooFloat a, CTooFloat b) { return a.m_f >= b.m_f; }
}
