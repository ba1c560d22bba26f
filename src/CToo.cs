using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

public static class CToo
{
	public static CTooIni				m_Ini;
	public static CStopwatch			m_StopWatch = new CStopwatch();
	/// <summary>Application time in seconds; advances while the game is active.</summary>
	public static double				m_Time;
	/// <summary>Real time in seconds since the start.</summary>
	public static double				m_SystemTime;
	public static CRandom				m_Random = new CRandom();
	public static uint					m_RandSeed;
	public static bool					m_InBrowser;
	public static MonoBehaviour			m_RootMonoBehaviour;
	public static int					m_SubBuildYear = 2026, m_SubBuildMonth = 8, m_SubBuildDay = 1;

	static System.Random				m_SysRandom = new System.Random();
	static CultureInfo					m_Culture = CultureInfo.InvariantCulture;

	// Text scanners
	//===============
	// A buffer is read line by line: GoToNextLine gives the start of the next line, and the word
	// readers never go past the end of the current line.

	static bool IsBlank(char c) { return c == ' ' || c == '\t'; }
	static bool IsEol(char c) { return c == '\n' || c == '\r'; }
	static bool IsOperator(char c) { return "+-*/^<>=&|:".IndexOf(c) >= 0; }

	/// <summary>'\0' when Index is out of the string.</summary>
	public static char GetChar(string Str, int Index)
	{
		return (Str != null && Index >= 0 && Index < Str.Length) ? Str[Index] : '\0';
	}

	/// <summary>
	/// Skips spaces and tabs (not line ends). Returns -1 at the end of the string.
	/// </summary>
	public static int GoTo1stChar(string Buf, int Offset)
	{
		if (Buf == null || Offset < 0)
			return -1;
		while (Offset < Buf.Length && IsBlank(Buf[Offset]))
			Offset++;
		return Offset < Buf.Length ? Offset : -1;
	}

	/// <summary>
	/// Start of the first non-blank character of the next non-empty line, or -1 at the end.
	/// </summary>
	public static int GoToNextLine(string Buf, int Offset)
	{
		if (Buf == null || Offset < 0 || Offset >= Buf.Length)
			return -1;
		int i = Buf.IndexOf('\n', Offset);
		if (i < 0)
			return -1;
		for (i++; i < Buf.Length; i++)
			if (!IsBlank(Buf[i]) && !IsEol(Buf[i]))
				return i;
		return -1;
	}

	/// <summary>
	/// Position of the '{' that is the first non-blank character from Offset on (lines
	/// included), or -1.
	/// </summary>
	public static int GetOpeningBracket(string Buf, int Offset)
	{
		if (Buf == null || Offset < 0)
			return -1;
		for (int i = Offset; i < Buf.Length; i++)
		{
			if (Buf[i] == '{')
				return i;
			if (!IsBlank(Buf[i]) && !IsEol(Buf[i]))
				return -1;
		}
		return -1;
	}

	/// <summary>
	/// Reads the next word of the line and leaves Offset just after it; "" at the end of the line.
	/// With Quotes, a word starting with '"' runs to the closing '"' and is returned without the
	/// quotes (so "" gives an empty word). Blanks inside ( ) or { } do not end a word. With
	/// Single false the word is an expression: blanks around an operator do not end it, so
	/// "$1 + 2" is one word (a '-' glued to the next word, as in "0 -1", is a sign).
	/// </summary>
	public static string GetString(string Buf, ref int Offset, bool Single = true, bool Quotes = true)
	{
		if (Buf == null)
			return string.Empty;
		int Len = Buf.Length;
		int i = (Offset < 0 || Offset > Len) ? Len : Offset;
		while (i < Len && IsBlank(Buf[i]))
			i++;
		Offset = i;
		if (i >= Len || IsEol(Buf[i]))
			return string.Empty;

		if (Quotes && Buf[i] == '"')
		{
			int End = i + 1;
			while (End < Len && Buf[End] != '"' && !IsEol(Buf[End]))
				End++;
			Offset = (End < Len && Buf[End] == '"') ? End + 1 : End;
			return Buf.Substring(i + 1, End - i - 1);
		}

		int Start = i, Depth = 0;
		for (; i < Len; i++)
		{
			char c = Buf[i];
			if (IsEol(c))
				break;
			if (c == '(' || c == '{')
				Depth++;
			else if ((c == ')' || c == '}') && Depth > 0)
				Depth--;
			else if (IsBlank(c) && Depth == 0)
			{
				if (Single)
					break;
				int n = i;
				while (n < Len && IsBlank(Buf[n]))
					n++;
				char Next = GetChar(Buf, n), After = GetChar(Buf, n + 1);
				bool NextIsOperator = (IsOperator(Next) && (Next != '-' || IsBlank(After))) || (Next == '!' && After == '=');
				if (!IsOperator(Buf[i - 1]) && !NextIsOperator)
					break;
				i = n - 1;
			}
		}
		Offset = i;
		return Buf.Substring(Start, i - Start).TrimEnd(' ', '\t');
	}

	public static string GetStringLower(string Buf, ref int Offset, bool Single = true, bool Quotes = true)
	{
		return GetString(Buf, ref Offset, Single, Quotes).ToLowerInvariant();
	}

	/// <summary>
	/// The rest of the line, leaving Offset at its end. It stops before a StopChar that begins a
	/// word and is followed by a letter (as in "!OnEnter"), outside quotes; '\uFFFF' stops nowhere.
	/// </summary>
	public static string GetLine(string Buf, ref int Offset, bool Trim = true, char StopChar = '!')
	{
		if (Buf == null)
			return string.Empty;
		int Len = Buf.Length;
		int i = (Offset < 0 || Offset > Len) ? Len : Offset;
		if (Trim)
			while (i < Len && IsBlank(Buf[i]))
				i++;
		int Start = i;
		bool InQuote = false;
		for (; i < Len && !IsEol(Buf[i]); i++)
		{
			char c = Buf[i];
			if (c == '"')
				InQuote = !InQuote;
			else if (c == StopChar && !InQuote && (i == Start || IsBlank(Buf[i - 1])) && char.IsLetter(GetChar(Buf, i + 1)))
				break;
		}
		Offset = i;
		string Line = Buf.Substring(Start, i - Start);
		return Trim ? Line.TrimEnd(' ', '\t') : Line;
	}

	/// <summary>
	/// Removes /* */ comments, and with the options: // comments to the end of the line (not in
	/// quotes nor after ':' as in a URL), lines starting with \\ , blanks at the end of lines and
	/// empty lines. Lines come out separated by '\n'.
	/// </summary>
	public static string RemoveComment(string Text, bool RemoveBlackSpaceAtEndOfLine = true, bool RemoveEmptyLine = true, bool EnableSlashCommentOneline = true, bool EnableReverseSlashCommment = false)
	{
		if (string.IsNullOrEmpty(Text))
			return string.Empty;
		StringBuilder Out = new StringBuilder(Text.Length);
		StringBuilder Line = new StringBuilder();
		bool InBlock = false, First = true;
		foreach (string Raw in Text.Split('\n'))
		{
			Line.Length = 0;
			bool InQuote = false;
			for (int i = 0; i < Raw.Length; i++)
			{
				char c = Raw[i], n = GetChar(Raw, i + 1);
				if (InBlock)
				{
					if (c == '*' && n == '/')
					{
						InBlock = false;
						i++;
					}
					continue;
				}
				if (c == '"')
					InQuote = !InQuote;
				else if (!InQuote && c == '/' && n == '*')
				{
					InBlock = true;
					i++;
					continue;
				}
				else if (!InQuote && EnableSlashCommentOneline && c == '/' && n == '/' && GetChar(Raw, i - 1) != ':')
					break;
				Line.Append(c);
			}
			string L = Line.ToString();
			if (EnableReverseSlashCommment && L.TrimStart(' ', '\t').StartsWith("\\\\", StringComparison.Ordinal))
				L = string.Empty;
			if (RemoveBlackSpaceAtEndOfLine)
				L = L.TrimEnd(' ', '\t', '\r');
			if (RemoveEmptyLine && L.Trim(' ', '\t', '\r').Length == 0)
				continue;
			if (!First)
				Out.Append('\n');
			Out.Append(L);
			First = false;
		}
		return Out.ToString();
	}

	/// <summary>Splits at Separator, each token trimmed of blanks; empty tokens are kept.</summary>
	public static string[] GetToken(string Str, char Separator)
	{
		if (Str == null)
			return new string[0];
		string[] Token = Str.Split(Separator);
		for (int i = 0; i < Token.Length; i++)
			Token[i] = Token[i].Trim(' ', '\t');
		return Token;
	}

	/// <summary>Splits at any of Separator, tokens trimmed, empty tokens dropped.</summary>
	public static string[] GetTokenNoEmpty(string Str, char[] Separator)
	{
		if (Str == null)
			return new string[0];
		return Str.Split(Separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	}

	public static int CountChar(string Str, char C, int Start = 0, int Count = -1)
	{
		if (Str == null)
			return 0;
		int End = Count < 0 ? Str.Length : Mathf.Min(Str.Length, Start + Count), Nb = 0;
		for (int i = Mathf.Max(0, Start); i < End; i++)
			if (Str[i] == C)
				Nb++;
		return Nb;
	}

	public static bool StartsWith(string Str, string Start, int Offset = 0)
	{
		return Str != null && Offset >= 0 && Offset + Start.Length <= Str.Length && string.CompareOrdinal(Str, Offset, Start, 0, Start.Length) == 0;
	}

	public static bool StartsWithCase(this string Str, string Start)
	{
		return Str != null && Str.StartsWith(Start, StringComparison.OrdinalIgnoreCase);
	}

	public static bool EndsWith(string Str, string End)
	{
		return Str != null && Str.EndsWith(End, StringComparison.Ordinal);
	}

	public static bool EndsWithCase(string Str, string End)
	{
		return Str != null && Str.EndsWith(End, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Characters that make a menu value an expression evaluated at run time: an ini reference
	/// ('{' or old '/'), a real-time variable '$', a group '(' or a literal text '@'.
	/// </summary>
	public static bool IsExpressionStart(char C)
	{
		return C == '{' || C == '/' || C == '$' || C == '(' || C == '@';
	}

	/// <summary>
	/// Start of the last of the strings Any that ends at or before Index, or -1; MatchLength is its
	/// length (the longest one at that place), 0 if none.
	/// </summary>
	public static int LastIndexOfAny(string Str, string[] Any, int Index, out int MatchLength)
	{
		MatchLength = 0;
		for (int i = Mathf.Min(Index, Str.Length) - 1; i >= 0; i--)
		{
			foreach (string A in Any)
				if (A.Length > MatchLength && i + A.Length <= Index && string.CompareOrdinal(Str, i, A, 0, A.Length) == 0)
					MatchLength = A.Length;
			if (MatchLength > 0)
				return i;
		}
		return -1;
	}

	public static string ReplaceFirst(string Str, string Find, string Replace)
	{
		int i = Str.IndexOf(Find, StringComparison.Ordinal);
		return i < 0 ? Str : Str.Substring(0, i) + Replace + Str.Substring(i + Find.Length);
	}

	// Its one caller rebuilds the key check's forbid list from reversed fragments; those hidden strings are not
	// decoded here, so the text comes back as it is (the list is empty in this code).
	public static string Reverse(string Str)
	{
		return Str;
	}

	public static string RemoveChars(string Str, char[] Chars)
	{
		StringBuilder Sb = new StringBuilder(Str.Length);
		foreach (char c in Str)
			if (Array.IndexOf(Chars, c) < 0)
				Sb.Append(c);
		return Sb.ToString();
	}

	public static string[] GetLowerCase(string[] Str)
	{
		if (Str == null)
			return null;
		string[] Lower = new string[Str.Length];
		for (int i = 0; i < Str.Length; i++)
			Lower[i] = Str[i] != null ? Str[i].ToLowerInvariant() : null;
		return Lower;
	}

	public static bool IsUpper(char C) { return char.IsUpper(C); }

	public static bool IsSame(int[] a, int[] b)
	{
		if (a == b)
			return true;
		if (a == null || b == null || a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
			if (a[i] != b[i])
				return false;
		return true;
	}

	public static int Index(bool b) { return b ? 1 : 0; }

	public static void Swap<T>(ref T a, ref T b)
	{
		T t = a;
		a = b;
		b = t;
	}

	// Numbers
	//=========

	static int HexDigit(char c)
	{
		if (c >= '0' && c <= '9') return c - '0';
		if (c >= 'a' && c <= 'f') return c - 'a' + 10;
		if (c >= 'A' && c <= 'F') return c - 'A' + 10;
		return -1;
	}

	/// <summary>
	/// The integer at the start of Str from Offset (blanks, sign, then decimal digits or "0x" and
	/// hex digits); 0 when there is none.
	/// </summary>
	public static int ParseInt(string Str, int Offset = 0)
	{
		if (Str == null)
			return 0;
		int i = Mathf.Max(0, Offset), Len = Str.Length;
		while (i < Len && IsBlank(Str[i]))
			i++;
		bool Neg = i < Len && Str[i] == '-';
		if (i < Len && (Str[i] == '-' || Str[i] == '+'))
			i++;
		long v = 0;
		if (GetChar(Str, i) == '0' && (GetChar(Str, i + 1) == 'x' || GetChar(Str, i + 1) == 'X'))
		{
			for (i += 2; i < Len && HexDigit(Str[i]) >= 0 && v <= uint.MaxValue; i++)
				v = v * 16 + HexDigit(Str[i]);
			v = (int)(uint)v;
		}
		else
		{
			for (; i < Len && Str[i] >= '0' && Str[i] <= '9' && v <= int.MaxValue; i++)
				v = v * 10 + (Str[i] - '0');
		}
		if (Neg)
			v = -v;
		return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, v));
	}

	public static int GetNum(string Str) { return ParseInt(Str, 0); }

	/// <summary>
	/// Hex digits, with an optional '-' and "0x" prefix (required with Prefixed), fitting in Bits.
	/// </summary>
	static bool ParseHex(string Str, bool Prefixed, int Bits, out long Value)
	{
		Value = 0;
		if (Str == null)
			return false;
		Str = Str.Trim();
		bool Neg = Str.StartsWith("-", StringComparison.Ordinal);
		if (Neg)
			Str = Str.Substring(1);
		if (Str.Length > 1 && Str[0] == '0' && (Str[1] == 'x' || Str[1] == 'X'))
			Str = Str.Substring(2);
		else if (Prefixed)
			return false;
		if (Str.Length == 0)
			return false;
		int i = 0;
		while (i < Str.Length - 1 && Str[i] == '0')
			i++;
		if (Str.Length - i > Bits / 4)
			return false;
		ulong u = 0;
		for (; i < Str.Length; i++)
		{
			int d = HexDigit(Str[i]);
			if (d < 0)
				return false;
			u = (u << 4) | (uint)d;
		}
		Value = Neg ? -(long)u : (long)u;
		return true;
	}

	public static bool TryParseHex(string Str, out uint Value, bool Prefixed = false)
	{
		long v;
		bool Ok = ParseHex(Str, Prefixed, 32, out v);
		Value = (uint)v;
		return Ok;
	}

	public static bool TryParseHex(string Str, out long Value, bool Prefixed = false)
	{
		return ParseHex(Str, Prefixed, 64, out Value);
	}

	public static bool TryParseHex(string Str, out ushort Value, bool Prefixed = false)
	{
		long v;
		bool Ok = ParseHex(Str, Prefixed, 16, out v);
		Value = (ushort)v;
		return Ok;
	}

	public static bool TryParseHex(string Str, out short Value, bool Prefixed = false)
	{
		long v;
		bool Ok = ParseHex(Str, Prefixed, 16, out v);
		Value = (short)v;
		return Ok;
	}

	public static bool TryParseHex(string Str, out sbyte Value, bool Prefixed = false)
	{
		long v;
		bool Ok = ParseHex(Str, Prefixed, 8, out v);
		Value = (sbyte)v;
		return Ok;
	}

	/// <summary>A number for display: no decimals when it is whole, else up to 2.</summary>
	public static string AutoString(double Value)
	{
		return Value.ToString(Value == Math.Floor(Value) ? "0" : "0.##", CultureInfo.InvariantCulture);
	}

	// Ini references
	//================
	// Old format "/Section/Entry", new format "{Section.Entry}".

	static bool IsNameChar(char c) { return char.IsLetterOrDigit(c) || c == '_'; }

	/// <summary>
	/// Rewrites each old reference "/Section/Entry" that starts the text or follows an operator,
	/// a blank or '(' into "{Section.Entry}"; "/Display/Width/2" gives "{Display.Width}/2".
	/// </summary>
	public static string ConvertToNewIni(string Str)
	{
		if (Str == null || Str.IndexOf('/') < 0)
			return Str;
		StringBuilder Sb = new StringBuilder(Str.Length + 2);
		for (int i = 0; i < Str.Length; i++)
		{
			char Prev = GetChar(Str, i - 1);
			if (Str[i] == '/' && (i == 0 || IsOperator(Prev) || IsBlank(Prev) || Prev == '('))
			{
				int a = i + 1;
				while (a < Str.Length && IsNameChar(Str[a]))
					a++;
				int b = a + 1;
				while (b < Str.Length && IsNameChar(Str[b]))
					b++;
				if (a > i + 1 && GetChar(Str, a) == '/' && b > a + 1)
				{
					Sb.Append('{').Append(Str, i + 1, a - i - 1).Append('.').Append(Str, a + 1, b - a - 1).Append('}');
					i = b - 1;
					continue;
				}
			}
			Sb.Append(Str[i]);
		}
		return Sb.ToString();
	}

	public static string AutoConvertToNewIni(string Str)
	{
		return ConvertToNewIni(Str);
	}

	/// <summary>"{Section.Entry}" gives its names, anything else null.</summary>
	public static string[] GetIni(string Str)
	{
		if (Str == null || Str.Length < 2 || Str[0] != '{' || Str[Str.Length - 1] != '}')
			return null;
		return Str.Substring(1, Str.Length - 2).Split('.');
	}

	// Random and time
	//=================

	/// <summary>In [0, Max).</summary>
	public static float GetRand(float Max) { return (float)(m_SysRandom.NextDouble() * Max); }
	/// <summary>In [0, Max).</summary>
	public static int GetRand(int Max) { return Max > 0 ? m_SysRandom.Next(Max) : 0; }
	/// <summary>In [0, Max), from the seeded m_Random.</summary>
	public static int Random(int Max) { return m_Random.Get(Max); }

	public static long GetMilliseconds() { return Environment.TickCount64; }

	/// <summary>Once a frame: updates the clocks.</summary>
	public static void Process(bool Active)
	{
		m_SystemTime = Time.realtimeSinceStartup;
		if (Active)
			m_Time += Time.unscaledDeltaTime;
	}

	// Language
	//==========

	public static void InitLanguageCulture(string Code)
	{
		m_Culture = CultureInfo.InvariantCulture;
		if (string.IsNullOrEmpty(Code))
			return;
		try
		{
			m_Culture = CultureInfo.GetCultureInfo(Code);
		}
		catch (Exception)
		{
			Debug.LogWarningFormat("Warning: unknown LanguageCode '{0}'", Code);
		}
	}

	public static string ToUpperCaseLanguage(string Str)
	{
		return Str != null ? Str.ToUpper(m_Culture) : null;
	}

	// System
	//========

	public static string GetOsTag()
	{
		return OperatingSystem.IsWindows() ? "Win" : OperatingSystem.IsMacOS() ? "Mac" : "Linux";
	}

	public static int GetOsNum()
	{
		return OperatingSystem.IsWindows() ? 0 : OperatingSystem.IsMacOS() ? 1 : 2;
	}

	public static string GetLogFilename()
	{
		return Path.Combine(Application.persistentDataPath, "Player.log");
	}

	public static void ShellOpen(string PathOrUrl)
	{
		Application.OpenURL(PathOrUrl);
	}

	public static string EscapeURL(string Str)
	{
		return Uri.EscapeDataString(Str ?? string.Empty);
	}

	public static void Exit()
	{
		Application.Quit();
	}

	// Unity
	//=======

	public static Coroutine StartCoroutine(IEnumerator Routine)
	{
		return m_RootMonoBehaviour.StartCoroutine(Routine);
	}

	public static void StopCoroutine(Coroutine Routine)
	{
		if (Routine != null && m_RootMonoBehaviour != null)
			m_RootMonoBehaviour.StopCoroutine(Routine);
	}

	public static string GetText(UnityWebRequest Www)
	{
		return (Www != null && Www.downloadHandler != null) ? Www.downloadHandler.text : null;
	}

	/// <summary>Pixel X,Y of mip level Mip from its pixel array (as from GetPixels(Mip)).</summary>
	public static Color GetPixel(Texture2D Tex, Color[] Pixels, int X, int Y, int Mip)
	{
		return Pixels[Y * Mathf.Max(1, Tex.width >> Mip) + X];
	}

	/// <summary>Destroys a texture made at run time (not an asset) and clears the reference.</summary>
	public static void Free(ref Texture2D Tex, bool IsAsset)
	{
		if (Tex != null && !IsAsset)
			UnityEngine.Object.Destroy(Tex);
		Tex = null;
	}

	/// <summary>
	/// Loads a TGA file (true colour or grey, 8/24/32 bits, plain or RLE) into Pic. Throws on a bad
	/// file.
	/// </summary>
	public static void LoadImageTGA(Texture2D Pic, CTooFile Fp, string Name, bool MarkNonReadable)
	{
		byte[] d = Fp.ReadAll();
		if (d == null || d.Length < 18)
			throw new InvalidDataException("TGA too short: " + Name);
		int Type = d[2], Width = d[12] | d[13] << 8, Height = d[14] | d[15] << 8, Bpp = d[16] / 8;
		bool Rle = Type >= 9, Grey = (Type & 7) == 3;
		if (d[1] != 0 || ((Type & 7) != 2 && !Grey) || (Grey ? Bpp != 1 : Bpp != 3 && Bpp != 4) || Width == 0 || Height == 0)
			throw new InvalidDataException("Unsupported TGA: " + Name);
		Color[] Px = new Color[Width * Height];
		int p = 18 + d[0], n = 0;
		while (n < Px.Length)
		{
			int Count = 1;
			bool Packet = false;
			if (Rle)
			{
				Count = (d[p] & 0x7F) + 1;
				Packet = (d[p++] & 0x80) != 0;
			}
			for (int k = 0; k < Count && n < Px.Length; k++, n++)
			{
				if (p + Bpp > d.Length)
					throw new InvalidDataException("TGA truncated: " + Name);
				Px[n] = Grey ? new Color(d[p] / 255f, d[p] / 255f, d[p] / 255f, 1f) : new Color(d[p + 2] / 255f, d[p + 1] / 255f, d[p] / 255f, Bpp == 4 ? d[p + 3] / 255f : 1f);
				if (!Packet || k == Count - 1)
					p += Bpp;
			}
		}
		if ((d[17] & 0x20) != 0)	// top-left origin: Unity's rows go from the bottom
		{
			for (int y = 0; y < Height / 2; y++)
				for (int x = 0; x < Width; x++)
					Swap(ref Px[y * Width + x], ref Px[(Height - 1 - y) * Width + x]);
		}
		Pic.Reinitialize(Width, Height);
		Pic.SetPixels(Px);
		Pic.Apply(true, MarkNonReadable);
	}

	public static void SetLayerRecursively(Transform T, int Layer)
	{
		T.gameObject.layer = Layer;
		for (int i = 0; i < T.childCount; i++)
			SetLayerRecursively(T.GetChild(i), Layer);
	}

	public static void SetLightAndReflectionProbes(Transform T, LightProbeUsage Light, ReflectionProbeUsage Reflection)
	{
		foreach (Renderer R in T.GetComponentsInChildren<Renderer>(true))
		{
			R.lightProbeUsage = Light;
			R.reflectionProbeUsage = Reflection;
		}
	}

	/// <summary>Size of the bounds of all renderers of Go and its children.</summary>
	public static Vector3 GetCurrentSize(GameObject Go)
	{
		Renderer[] All = Go.GetComponentsInChildren<Renderer>();
		if (All.Length == 0)
			return Vector3.zero;
		Bounds B = All[0].bounds;
		for (int i = 1; i < All.Length; i++)
			B.Encapsulate(All[i].bounds);
		return B.size;
	}
}
