/*
 * Times four ways of finding a string among 80 random 12-character strings, with 100000 lookups
 * each: a linear array scan, a walk along a CChainList, a Dictionary lookup and a binary search
 * over the sorted array. Each run logs its elapsed milliseconds and a hit count, which reaches
 * 100000 when every lookup succeeds.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class CPerfTest
{
	public CPerfTest()
	{
	}

	private static int IndexOf (string Str, char c, int Index = 0)
	{
		for (int Size = Str.Length ; Index < Size ; Index++)
			if (Str [Index] == c)
				return Index;

		return -1;
	}

	private static void Swap (ref int m, ref int n)
	{
		int Save = n;

		n = m;
		m = Save;
	}

	private static bool TryParse (string Str, out uint v)
	{
		v = 0;

		if (Str.Length == 0)
			return false;

		int n = 0;
		do
		{
			// Same as v *= 10;
			v = (v << 3) + (v << 1);
			// Subtracting '0' as uint turns characters below '0' into huge values, so the single i
			// > 9 test rejects both sides. For "42": 0*10+4 = 4, then 4*10+2 = 42. Empty input
			// returns false with v = 0.
			uint i = (uint)Str [n] - '0';
			if (i > 9)
				return false;

			v += i;
		}
		while (++n < Str.Length);

		return true;
	}

	private static bool TryParse (string Str, out int v)
	{
		v = 0;

		if (Str.Length == 0)
			return false;

		int n = 0;
		bool Neg = false;
		if (Str [0] == '-')
		{
			// A lone "-" is rejected; otherwise digits start after the sign and the result is
			// negated at the end.
			if (Str.Length == 1)
				return false;
			n = 1;
			Neg = true;
		}
		do
		{
			// Same as v *= 10;
			v = (v << 3) + (v << 1);
			uint i = (uint)Str [n] - '0';
			if (i > 9)
				return false;

			v += (int)i;
		}
		while (++n < Str.Length);

		if (Neg)
			v = -v;

		return true;
	}

	/// <summary>
	/// Wraps a string as a chain element so that case 1 can walk it through m_Next.
	/// </summary>
	private class CStringChain : CChainElement
	{
		internal string m_String;
		internal CStringChain (string Str)
		{
			m_String = Str;
		}
	}

	public static void Go ()
	{
		Stopwatch sw = new Stopwatch ();

		Dictionary<string, string> Dic = new Dictionary<string, string> (80);

		string[] StringTab = new string[80];
		CChainList l = new CChainList ();

		for (int i = 0 ; i < StringTab.Length ; i++)
		{
			string s = string.Empty;
			for (int j = 0 ; j < 12 ; j++)
				s += (char)('0' + CToo.Random (74));

			StringTab [i] = s;

			// Dictionary.Add throws if two generated strings happen to be equal.
			Dic.Add (s, s);
			l.Add (new CStringChain (s));
		}

		// The ordinal sort matches the string.CompareOrdinal used by the binary search in case 3;
		// any other ordering would make that search miss entries.
		Array.Sort (StringTab, StringComparer.Ordinal);

		for (int n = 0 ; n < 4 ; n++)
		{
			sw.Reset ();
			sw.Start ();

			int Total = 0;

			switch (n)
			{
			case 0:
				{
					for (int i = 0 ; i < 100000 ; i++)
					{
						// i % 80 cycles through every stored string, so each lookup has a match.
						string s = StringTab [i % 80];

						int j;
						for (j = 0 ; j < StringTab.Length ; j++)
							if (StringTab [j] == s)
							{
								Total++;
								break;
							}
					}
				}
				break;

			case 1:
				{
					for (int i = 0 ; i < 100000 ; i++)
					{
						string s = StringTab [i % 80];

						CStringChain e = l.m_First as CStringChain;
						while (e != null)
						{
							if (e.m_String == s)
							{
								Total++;
								break;
							}
							e = e.m_Next as CStringChain;
						}
					}
				}
				break;

			case 2:
				{
					for (int i = 0 ; i < 100000 ; i++)
					{
						string s = StringTab [i % 80];

						string sDummy;
						if (Dic.TryGetValue (s, out sDummy))
							Total++;
						else
							Debug.LogWarningFormat ("Couldn't find '{0}' in Dic\n", sDummy);
					}
				}
				break;

			case 3:
				{
					for (int i = 0 ; i < 100000 ; i++)
					{
						string s = StringTab [i % 80];

						int Lo = 0, Hi = StringTab.Length - 1;
						while (Lo <= Hi)
						{
							int Mid = (Lo + Hi) / 2;
							int cmp = string.CompareOrdinal (s, StringTab [Mid]);
							if (cmp == 0)
							{
								Total++;
								break;
							}
							if (cmp < 0)
								Hi = Mid - 1;
							else
								Lo = Mid + 1;
						}
					}
				}
				break;
			}

			Debug.Log ("Run " + n + ": " + sw.Elapsed.TotalMilliseconds + " ms (Total = " + Total + ")");

			sw.Stop ();
		}
	}
}
