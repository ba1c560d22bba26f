/*
 * Loads localized text from "lang_<Name>.Txt" files into a static array of CCodeText entries and
 * answers lookups by code through a dictionary. A load parses English first as the default pass,
 * which fixes each entry's code and English strings by line position. It then parses the chosen
 * language into the translated strings by code, applies any "_Mod" files found under mod paths,
 * and finally lets every entry resolve its references. Entry 0 is a placeholder that is returned
 * for unknown codes. Lookups need a completed load, because the dictionary is built during the
 * English pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class CMenuSys {
	// ------------------------------------------------------------------------
	internal static CCodeText[]	m_LocalText;
	/// <summary>
	/// Entries added by mod files for codes absent from English, chained in the order they were
	/// created.
	/// </summary>
	static CChainList			m_ModText;
	static Dictionary<string, CCodeText>	m_Dictionary;
	/// <summary>
	/// Stays at -1 until the first load; a change of alternate forces English to be parsed again.
	/// </summary>
	public static int			m_CurrentAlternate = -1;
	public static string		m_Language;

	// ------------------------------------------------------------------------
	public static void ParseLanguageFile(string DirName, string Name, int Alternate) {
		double T = CToo.m_StopWatch.GetElapsedMs();

		m_Language = Name;

		ParseLanguageFileSub(DirName, Name, Alternate, false);
		// References are resolved only after English, the language and the mod files have all been
		// applied, so a reference can reach any code.
		for (int i=0; i<m_LocalText.Length; ++i) {
			m_LocalText[i].ParseReference();
		}

		if (m_ModText != null) {
			CCodeText	CT = (CCodeText)m_ModText.m_First;

			while (CT != null) {
				CT.ParseReference();
				CT = (CCodeText)CT.m_Next;
			}
		}

		m_CurrentAlternate = Alternate;

		Debug.LogFormat("TotalParseLang {0} codes = {1}ms (Alt = {2})\n",
			m_LocalText.Length, (CToo.m_StopWatch.GetElapsedMs() - T).ToString("f1"), Alternate);

		if (m_ModText != null && m_ModText.m_Count > 0) {
			Debug.Log("Modded ParseLang : " + m_ModText.m_Count + " new codes");
		}
	}

	// ------------------------------------------------------------------------
	public static void ParseLanguageFileSub(string DirName, string Name, int Alternate, bool Default, bool Modding = false) {
		// True on every load after the first; it decides whether the array must be created or can
		// be reused.
		bool 	First = (m_LocalText != null);

		if (Modding == false) {
			if (Default == false) {
				if (First == false || Alternate != m_CurrentAlternate) {
					ParseLanguageFileSub(DirName, "English", Alternate, true);
				}
			}

			// English is already stored by the default pass, so here the entries are only reset
			// and no file is read.
			if (Default == false && string.Compare(Name, "English", true) == 0) {
				for (int i=0; i<m_LocalText.Length; ++i) {
					m_LocalText[i].Reset();
				}

				if (m_ModText != null) {
					CCodeText	CT = (CCodeText)m_ModText.m_First;

					while (CT != null) {
						CT.Reset();
						CT = (CCodeText)CT.m_Next;
					}
				}

				return;
			}
		}

		string	Filename, Path;

		Filename = DirName + "/lang_" + Name + ".Txt";

		Path = CTooFile.ReadAllFile(Filename, true);

		if (Path.Length == 0) {
			Debug.LogWarning("Can't find language file '" + Filename + "' ! (or it's empty)");
		}
		else {
			Path = CToo.RemoveComment(Path, RemoveBlackSpaceAtEndOfLine: true, RemoveEmptyLine: true, EnableSlashCommentOneline: true, EnableReverseSlashCommment: true);
		}

		// A missing or empty file yields zero lines, so the pass only resets entries and builds
		// the dictionary.
		string[]	Lines = (Path.Length > 0) ? Path.Split('\n') : new string[0];
		int			InAlt = -1;
		int			k = 0;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		if (Default) {
			// Without an "#alternate" line, every line gets a slot: for example, 10 lines give 11
			// entries, with entry 0 kept for the placeholder.
			int	Capacity = Lines.Length + 1;
			for (int i=0; i<Lines.Length; ++i) {
				string	L = Lines[i];
				if (CToo.StartsWithCase(L, "#alternate")) {
					Capacity = i + 1;
					// On a later load with an alternate, when no alternate was applied before, the
					// main English block is already stored, so parsing starts at the "#alternate"
					// line and only the alternate section is applied.
					if (First && Alternate > 0 && m_CurrentAlternate <= 0) {
						k = i;
					}
					break;
				}
			}
			// Capacity is used only on the first load; later loads keep the same array, so the
			// English main block must keep its line layout.
			if (First == false) {
				m_LocalText = CArray.NewCCodeText(Capacity);
				for (int i=0; i<Capacity; ++i) {
					m_LocalText[i].Init();
				}
				m_LocalText[0].m_Code = string.Empty;
				for (int i=0; i<CCodeText.es_NbAlt; ++i) {
					m_LocalText[0].m_EnglishText[i] = "Unknown Code!";
				}
			}
		}

		// On the first default pass the entries are freshly initialized, so resetting them is
		// skipped.
		if (Default == false || First == true) {
			if (Modding == false) {
				for (int i=0; i<m_LocalText.Length; ++i) {
					m_LocalText[i].Reset();
				}

				if (m_ModText != null) {
					CCodeText	CT = (CCodeText)m_ModText.m_First;

					while (CT != null) {
						CT.Reset();
						CT = (CCodeText)CT.m_Next;
					}
				}
			}
		}

		for (int j=k; j<Lines.Length; ++j) {
			int		p = 0;
			string	L = Lines[j].TrimEnd();

			string	Code = CToo.GetString(L, ref p, true);
			if (string.Compare(Code, "#Alternate", true) == 0) {
				string	In = CToo.GetString(L, ref p, true);
				// Once the first alternate header is reached, the main block has set every code,
				// so the dictionary can be built for the code lookups that follow.
				if (Default && InAlt == -1) {
					CreateDictionary();
				}
				if (int.TryParse(In, out InAlt) == false) {
					Debug.LogWarningFormat("Warning: should have a number after '#Alternate' but got '{0}'", In);
					// TryParse leaves 0 on failure, so the value is forced to 1 explicitly.
					InAlt = 1;
				}
			}
			else {
				if (InAlt >= 0 && InAlt != Alternate) {
					continue;
				}

				CCodeText	CT = null;
				bool		Fem = false;

				// A "_F" suffix is stripped, so "Hero_F" updates the entry for "Hero" and marks it
				// feminine.
				if (CToo.EndsWith(Code, "_F")) {
					Fem = true;
					Code = Code.Substring(0, Code.Length-2);
				}

				// Only the English main block is matched by position; every other line is matched
				// by code through the dictionary.
				if (Default == false || Modding == true || InAlt == Alternate) {
					CT = GetCodeText(Code, false);
					if (CT == null) {
						// Only a mod's default file may create new codes, and each one is
						// registered in both the dictionary and the mod list.
						if (Default == true && Modding == true && Code.Length > 0) {
							CT = new CCodeText();
							CT.Init();
							CT.m_Code = Code;
							m_Dictionary.Add(CT.m_Code, CT);
							m_ModText.Add(CT);
						}
						else {
							Debug.LogWarning("Cannot find code '" + Code + "' on " + ((InAlt == Alternate) ? "alternate" : Name) + " (InAlt = " + InAlt + ") ! (full line = " + L + ")\n");
							continue;
						}
					}
				}
				else {
					// Line j fills entry j+1, because entry 0 is reserved.
					CT = m_LocalText[j+1];
				}

				CT.m_Feminine = Fem;

				if (Code.Length > 0) {
					if (Default) {
						CT.m_Code = Code;
					}

					p = CToo.GoTo1stChar(L, p);
					string	Line = (p < 0) ? string.Empty : L.Substring(p);

					if (Line.IndexOf('\\') >= 0) {
						sb.Length = 0;
						for (int i=0; i<Line.Length; ++i) {
							bool	rem = false;
							char	ch = Line[i];
							char	nch = (i < Line.Length-1) ? Line[i+1] : '\0';
							if (ch == '\\') {
								rem = true;
								if (nch == 'n') {
									sb.Append('\n');
									++i;
								}
								else if (nch == '\\') {
									sb.Append('\\');
									++i;
								}
								else if (nch >= '0' && nch <= '9') {
									int	d = 0;
									do {
										++i;
										d *= 10;
										d += Line[i] - '0';
									} while (i+1 < Line.Length && Line[i+1] >= '0' && Line[i+1] <= '9');
									sb.Append((char)d);
								}
								else {
									rem = false;
								}
							}
							if (rem == false) {
								sb.Append(ch);
							}
						}
						Line = sb.ToString();
					}

					if (Line.Length == 0) {
						// An empty text falls back to the code itself, so a missing translation
						// shows the code.
						Line = CT.m_Code;
					}
					// A bracket "[:a|b]" picks one part per slot; for example, "Hi [:sir|madam]!"
					// gives "Hi sir!" in slot 0 and "Hi madam!" in slot 1.
					int	ChOff = Line.IndexOf("[:");
					for (int Slot=0; Slot<CCodeText.es_NbAlt; ++Slot) {
						string	str;
						if (ChOff >= 0) {
							int	a = 0, b = ChOff;
							str = string.Empty;
							while (true) {
								str += Line.Substring(a, b-a);
								b += 2;
								int d = Line.IndexOf("]", b);
								int i;
								// Skips Slot '|' separators inside the bracket; if one is
								// missing, b becomes 0 and that bracket adds nothing.
								for (i=0; i<Slot && b > 0; ++i) {
									b = Line.IndexOf("|", b, d-b) + 1;
								}
								if (b > 0) {
									int	c = Line.IndexOf("|", b, d-b);
									if (c >= 0) {
										str += Line.Substring(b, c-b);
									}
									else {
										str += Line.Substring(b, d-b);
									}
								}
								a = d+1;
								b = Line.IndexOf("[:", a);
								if (b < 0) {
									str += Line.Substring(a);
									break;
								}
							}
						}
						else {
							str = Line;
						}
				
						if (Default) {
							CT.m_EnglishText[Slot] = str;
						}
						else {
							CT.m_Text[Slot] = str;
						}
					}
				}	// Code.Length > 0
			}
		}

		if (Default) {
			// With no alternate section the dictionary was not built inside the loop, so it is
			// built here.
			if (InAlt == -1) {
				CreateDictionary();
			}
		}
		else if (CGameSys.m_pDevMode.GetBool()) {
			for (int i=0; i<m_LocalText.Length; ++i) {
				// In dev mode, this lists each code whose translated array is the same object as
				// its English array.
				if (ReferenceEquals(m_LocalText[i].m_Text,m_LocalText[i].m_EnglishText)) {
					Debug.Log("Info: TextCode '" + m_LocalText[i].m_Code + "' is only in EnglishText\n");
				}
			}
			if (m_ModText != null) {
				CCodeText	CT = (CCodeText)m_ModText.m_First;

				while (CT != null) {
					if (ReferenceEquals(CT.m_Text,CT.m_EnglishText)) {
						Debug.Log("Info: Modded TextCode '" + CT.m_Code + "' is only in EnglishText\n");
					}
					CT = (CCodeText)CT.m_Next;
				}
			}
		}

		// Mod files are searched from the last mod path back to the first; each one is parsed with
		// Modding set, which skips the English step, the reset and this search.
		if (Modding == false && CTooFile.m_ModPath != null) {
			Name += "_Mod";
			string	Lang = DirName + "/lang_" + Name + ".Txt";
			CModPath	MP = (CModPath)CTooFile.m_ModPath.GetLast();
			while (MP != null) {
				string	Path2 = MP.m_Path + Lang;
				if (CTooFile.Exist(Path2, false)) {
					if (m_ModText == null) {
						m_ModText = new CChainList();
					}
					ParseLanguageFileSub(MP.m_Path + DirName, Name, Alternate, Default, true);
				}
				MP = (CModPath)MP.m_Prev;
			}
		}
	}

	// ------------------------------------------------------------------------
	public static void CreateDictionary() {
		// The dictionary is built only once, so entries created later must be added to it
		// directly.
		if (m_Dictionary != null) {
			return;
		}

		m_Dictionary = new Dictionary<string, CCodeText>(m_LocalText.Length);
		for (int i=0; i<m_LocalText.Length; i++) {
			try {
				m_Dictionary.Add(m_LocalText[i].m_Code, m_LocalText[i]);
			}
			catch(System.Exception) {
				// Dictionary.Add throws on a duplicate key, so the first entry with that code is
				// kept and the error is logged.
				Debug.LogError(string.Format("Code '{0}' is duplicated in Language file!", m_LocalText[i].m_Code));
			}
		}
	}

	// ------------------------------------------------------------------------
	public static string GetText(string Code, bool Default, bool Female) {
		return GetText(Code, Default, Female ? 1 : 0);
	}

	// ------------------------------------------------------------------------
	public static string GetText(string Code, bool Default = true, int Alt = 0) {
		// Passing false keeps an unknown code silent, so the caller gets the code back or null
		// instead of the placeholder.
		CCodeText CT = GetCodeText(Code, false);
		if (CT != null) {
			return CT.m_Text[Alt];
		}
		return (Default) ? Code : null;
	}

	// ------------------------------------------------------------------------
	public static CCodeText GetCodeText(string Code, bool Default = true) {
		CCodeText	CT;
		// The dictionary is null until the first English pass; if it is still null, this call
		// throws.
		if (m_Dictionary.TryGetValue(Code, out CT)) {
			return CT;
		}

		//	if not found...
		if (Default) {
			Debug.LogWarningFormat("Unknown TextCode '{0}'{1}", Code, CMenuItem.GetCurrentParsedItemInfo());
			// Unknown codes get the placeholder entry, whose English strings are "Unknown Code!".
			return m_LocalText[0];
		}

		return null;
	}
}
