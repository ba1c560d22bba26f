using System;
using System.Globalization;
using UnityEngine;

public static class CMath
{
	/// <summary>
	/// Reads the invariant format that ToString writes. Falls back to the current culture, the
	/// format of double.ToString() that the interpreter writes back into its formulas.
	/// </summary>
	public static bool ParseDouble(string Str, out double Value)
	{
		Value = 0;
		if (string.IsNullOrEmpty(Str))
			return false;
		return double.TryParse(Str, NumberStyles.Float, CultureInfo.InvariantCulture, out Value)
			|| double.TryParse(Str, NumberStyles.Float, CultureInfo.CurrentCulture, out Value);
	}

	public static bool ParseFloat(string Str, out float Value)
	{
		double d;
		bool Ok = ParseDouble(Str, out d);
		Value = (float)d;
		return Ok;
	}

	public static string ToString(double Value)
	{
		return Value.ToString(CultureInfo.InvariantCulture);
	}

	public static bool IsZero(float Value)
	{
		return Mathf.Abs(Value) < 1e-6f;
	}

	public static int SquaredI(int Value)
	{
		return Value * Value;
	}

	/// <summary>
	/// Remainder with the sign of Div, so -1 modulo 5 is 4.
	/// </summary>
	public static int Modulo(int Value, int Div)
	{
		int r = Value % Div;
		return (r != 0 && (r < 0) != (Div < 0)) ? r + Div : r;
	}

	public static CTooFloat Sqrt(CTooFloat Value)
	{
		if (Value.m_f <= 0)
		{
			CAssert.Check(Value.m_f == 0, "CMath.Sqrt of a negative number");
			return new CTooFloat(0);
		}
		// sqrt(f / 2^32) * 2^32 = sqrt(f) * 2^16
		return new CTooFloat((long)(Math.Sqrt((double)Value.m_f) * 65536.0));
	}
}
