/*
 * Reads an INI-style text file into one string, parses its [section] headers and name=value
 * entries, and records each one's character offsets into that string. Sections sit both in a chain
 * list and a name dictionary, and entries sit in a per-section chain and dictionary. The
 * constructor opens the base file and then merges mod files over it. Lookups fall back to
 * m_pAlternate when a section or entry is missing. Save copies untouched spans of m_Buffer between
 * recorded offsets and re-emits only names and values, so it depends on the offsets from the last
 * non-mod Open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CTooIni
{
	/// <summary>
	/// Ends a section name at ']' or at a line break, so an unclosed "[Name" line still yields the
	/// section "Name".
	/// </summary>
	static readonly char[] m_EndOfSection = { ']', '\n', '\r' };
	/// <summary>
	/// Keeps sections in insertion order; AddSection sets each section's m_Index to its position
	/// here.
	/// </summary>
	public CChainList m_Section;    // CChainList of CSection
	/// <summary>
	/// Maps a name to its section; with duplicates allowed, later copies are stored under suffixed
	/// names.
	/// </summary>
	public Dictionary<string, CSection> m_SectionDic = new Dictionary<string, CSection>();
	/// <summary>
	/// GetNames(string, out string) substitutes this for a leading "Self" name.
	/// </summary>
	public string m_SelfSectionName = "Self";
	/// <summary>
	/// Counts sections created on the fly; each gets the next value (1, 2, 3...) as its m_Offset,
	/// which Save uses to order appended sections.
	/// </summary>
	public int m_CurrentSectionAdd;
	public int m_CurrentEntryAdd;
	/// <summary>
	/// Set once a mod file has been merged; Save refuses to write after that.
	/// </summary>
	public bool m_Modded;

	/// <summary>
	/// Holds the text of the last file read; loaded offsets index into it.
	/// </summary>
	public string m_Buffer;
	/// <summary>
	/// Holds the buffer length, or -1 after a failed read, which Found reports.
	/// </summary>
	public int m_Size;

	public string m_FileName;
	/// <summary>
	/// Consulted by the lookups here when this ini lacks a section or entry.
	/// </summary>
	public CTooIni m_pAlternate;


	// Initializing
	public CTooIni(string FileName = null, bool WarnIfMissing = true, bool AllowDuplicateSection = false)
	{
		// Starts empty, so a null FileName gives an ini with no sections and no buffer.
		m_Buffer = null;
		m_Size = 0;
		m_Section=new CChainList();
		m_CurrentSectionAdd = m_CurrentEntryAdd = 0;
		m_pAlternate = null;

		if (FileName != null)
		{
			// Opens the base file first; this resets any previous state and sets m_FileName.
			Open(FileName, WarnIfMissing, false, AllowDuplicateSection);

			// Mods
			if (CTooFile.m_ModPath != null)
			{
				// Walks mod paths from the last to the first, merging each existing mod copy of
				// the file, so a path nearer the head of the list is applied later and its values
				// win.
				string ModName = CTooFile.GetModName(FileName);
				CModPath pPath = CTooFile.m_ModPath.GetLast() as CModPath;
				while (pPath != null)
				{
					string ModFileName = pPath.m_Path + ModName;
					if (CTooFile.Exist(ModFileName, false))
						Open(ModFileName, true, true, AllowDuplicateSection);

					pPath = pPath.m_Prev as CModPath;
				}
			}
		}
	}

	/// <summary>
	/// Returns the index just past the next '\n' at or after Ptr, or -1 when none remains. For
	/// example, in "a\nb" with Ptr 0 it returns 2.
	/// </summary>
	public int GoToNextLine(int Ptr)
	{
		Ptr = m_Buffer.IndexOf('\n', Ptr);
		if (Ptr >= 0)
			Ptr++;

		return Ptr;
	}

	public char Fetch(ref int Ptr)
	{
		if (Ptr >= m_Buffer.Length)
		{
			Ptr++;
			return '\0';
		}

		char c;
		c = m_Buffer[Ptr++];

		// Comment ?
		if (c == '/' && Ptr < m_Buffer.Length && m_Buffer[Ptr] == '*')
		{
			int pEnd = m_Buffer.IndexOf("*/", Ptr + 1);
			if (pEnd >= 0)
			{
				Ptr = pEnd + 2;
				return Fetch(ref Ptr);
			}
		}

		return c;
	}

	/// <summary>
	/// Scans the buffer line by line. Only a line whose first char is '[' starts a section, and
	/// each following line is read as an entry until the next '[' line. With Modding set, sections
	/// and entries found by name are reused, so mod values overwrite the loaded ones.
	/// </summary>
	public void FillSectionAndEntry(bool Modding, bool AllowDuplicateSection)
	{
		int Ptr = 0;
		while (true)
		{
			// Searches for sections
			char c = Fetch(ref Ptr);

			if (c == '[')
			{
				// It may be a section !
			}
			else
			{
				// Go to next line
				Ptr = GoToNextLine(Ptr - 1);
				if (Ptr < 0)
					break; // end of string

				continue;
			}

			// End of section
			int pEnd = m_Buffer.IndexOfAny(m_EndOfSection, Ptr);
			if (pEnd < 0)
				break; // section not closed

			// Takes the text between '[' and the first ']' or line break.
			string Name = m_Buffer.Substring(Ptr, pEnd - Ptr);
			CSection pSection = null;
			// Without modding, each header makes a new section, even if the name repeats.
			if (!Modding || (pSection = FindSection(Name)) == null)
			{
				pSection = new CSection();
				pSection.m_Name = Name;
				AddSection(pSection, AllowDuplicateSection);
			}

			// Instanciate section
			pSection.m_Offset = Ptr;

			// Go to next line
			Ptr = GoToNextLine(Ptr);

			// Searches for entries
			while (Ptr >= 0 && Ptr < m_Buffer.Length)
			{
				// Reached new section or error ?
				c = m_Buffer[Ptr];
				// A line starting with '[' closes this section; the outer loop re-reads it as a
				// header.
				if (c == '[')
					break;

				// Spaces at the beginning are not known by game
				// Comment ?
				if (c == '\n'  || c == '\r' || c == ' ' || c == '\t' || (c == '/' && CToo.GetChar(m_Buffer, Ptr + 1) == '/'))
				{
					// Skips blank lines, // comment lines, and any line starting with a space or
					// tab, so indented entries are ignored.
					Ptr = GoToNextLine(Ptr);
					continue;
				}

				// Read entry name
				int pStart = Ptr++;
				while (true)
				{
					c = Fetch(ref Ptr);
					// '\0' also stops the name at end of buffer; Fetch has still advanced Ptr past
					// it.
					if (c == ' ' || c == '\t' || c == '=' || c == '\n' || c == '\r' || c == '\0')
						break;

					if (c == '/' && CToo.GetChar(m_Buffer, Ptr) == '/')
						break;
				}
				// Ptr sits one past the terminator. For "abc = 12", pStart is 0, the space is at 3
				// and Ptr is 4, so the name length is 4 - 1 - 0 = 3.
				Name = m_Buffer.Substring(pStart, Ptr - 1 - pStart);

				CEntry pEntry = null;
				if (!Modding || (pEntry = pSection.FindEntry(Name)) == null)
				{
					pEntry = new CEntry();
					pEntry.m_Name = Name;
					pEntry.m_NameOffset = pStart;
					// Loaded values start as strings and are parsed only when a number is asked
					// for. Loading=true makes AddEntry link the entry at the head instead of
					// sorting it.
					pEntry.m_Mode = CEntry.EMode.e_String;
					AddEntry(pSection, pEntry, true);
				}

				// Get value
				int pLineFeed = Ptr - 1;
				while (c == ' ' || c == '\t')	// HB.ini:S105
					c = Fetch(ref Ptr);

				if (c == '=')
				{
					do
						c = Fetch(ref Ptr);
					while (c == ' ' || c == '\t');

					// Fetch has moved one past the first value char. For "abc = 12" this is 6; for
					// an empty value it is the line break.
					pEntry.m_ValueOffset = Ptr - 1;
					// Skip to end of line
					while (true)
					{
						if (c == '\n' || c == '\r' || c == '\0')
						{
							// Backs Ptr onto the terminator, so Ptr is the exclusive end of the
							// value.
							Ptr--;
							break;
						}

						// A value stops at "//", so "abc = 12 // x" ends at index 9.
						if (c == '/' && CToo.GetChar(m_Buffer, Ptr) == '/')
						{
							Ptr--;
							break;
						}

						c = Fetch(ref Ptr);
					}

					// Finds the next line before trimming moves Ptr back.
					pLineFeed = GoToNextLine(Ptr);

					// Removes spaces / Tabs after value
					// No test with game
					if (Ptr > pEntry.m_ValueOffset)
					{
						// Trims trailing spaces and tabs without going below the value start. In
						// "abc = 12 // x", Ptr goes from 9 to 8 and the value is "12".
						while (true)
						{
							c = m_Buffer[Ptr - 1];
							if (c != ' ' && c != '\t')
								break;

							Ptr--;
							if (Ptr == pEntry.m_ValueOffset)
								break;
						}
					}

					pEntry.m_Value = m_Buffer.Substring(pEntry.m_ValueOffset, Ptr - pEntry.m_ValueOffset);
					// Go to next entry
					Ptr = pLineFeed;
				}
				else
				{
					// Ptr - 1 is the char that ended the name, so a name alone on its line moves
					// to the next line.
					Ptr = GoToNextLine(Ptr - 1);
					pEntry.m_Value = string.Empty;

					// In a mod file, a name given without '=' drops that entry from the section's
					// name lookup. The entry object stays linked in the section chain.
					if (Modding)
						pSection.m_EntryDic.Remove(pEntry.m_Name);
				}
				// Records the value text as loaded. Save uses its length to skip the original
				// value span, so it must match the buffer.
				pEntry.m_Back = pEntry.m_Value;
			}

			// -1 means no line follows, so parsing ends.
			if (Ptr < 0)
				break;
		}
	}

	/// <summary>
	/// Resets the section's entry and flag fields, so callers set m_OnFly or m_DoNotSave only after
	/// this call.
	/// </summary>
	public void AddSection(CSection Section, bool AllowDuplicate = false)
	{
		CAssert.Check(Section != null);

		Section.m_Entry = null;
		Section.m_NbEntry = 0;
		Section.m_OnFly = false;
		Section.m_DoNotSave = false;
		Section.m_Alternate = null;
		// Uses the count before adding, making indices 0-based.
		Section.m_Index = m_Section.m_Count;
		m_Section.Add(Section);

		CSection pOther;
		if (m_SectionDic.TryGetValue(Section.m_Name, out pOther))
		{
			if (AllowDuplicate)
			{
				string Name = Section.m_Name;
				int Index;
				// Renames a duplicate "Name" to Name.000, Name.001 and so on until one is free.
				// "D3" pads to three digits and widens past 999.
				for (Index = 0; Index < 100000; Index++)
				{
					Section.m_Name = Name + '.' + Index.ToString("D3");
					if (!m_SectionDic.TryGetValue(Section.m_Name, out pOther))
					{
						m_SectionDic.Add(Section.m_Name, Section);
						break;
					}
				}

				// When every suffix is taken, the section stays in the chain as Name.99999 with no
				// dictionary key.
				if (Index == 100000)
					Debug.LogWarningFormat("Section '{0}' is already duplicated {1} times in '{2}'", Name, 100000, m_FileName);
			}
			else
				Debug.LogWarningFormat("Section '{0}' appears more than once in '{1}'", Section.m_Name, m_FileName);
		}
		else
			m_SectionDic.Add(Section.m_Name, Section);
	}

	/// <summary>
	/// Links an entry into a section. Loaded entries, and entries of DoNotSave sections, go to the
	/// head of the chain; any other entry is placed by ordinal name order.
	/// </summary>
	public void AddEntry(CSection Section, CEntry Entry, bool Loading = false)
	{
		CAssert.Check(Section != null);
		CAssert.Check(Entry != null);

		// Callers set m_Back after this call, as the loader and SetValue(string) do.
		Entry.m_Back = null;

		// Counts duplicates too, though the dictionary keeps the first entry of a name.
		Section.m_NbEntry++;
		Entry.m_Section = Section;

		CEntry pOther;
		if (Section.m_EntryDic.TryGetValue(Entry.m_Name, out pOther))
			Debug.LogWarningFormat("Entry '{0}' appears more than once in Section '{1}' of '{2}'", Entry.m_Name, Section.m_Name, m_FileName);
		else
			Section.m_EntryDic.Add(Entry.m_Name, Entry);

		// For ".ini" loading we put at the beginning of the list to respect the order
		if (Loading || Section.m_DoNotSave)
		{
			if (Section.m_Entry != null)
				Entry.AddBefore(Section.m_Entry);

			Section.m_Entry = Entry;
			return;
		}

		// Looks for the right place
		CEntry pTmp = Section.m_Entry;
		if (pTmp == null)
		{
			Section.m_Entry = Entry;
			return;
		}

		// Seek for pSection->m_Name >= m_Name
		while (string.CompareOrdinal(Entry.m_Name, pTmp.m_Name) > 0)
		{
			if (pTmp.m_Next == null)
			{
				// OK, that's the end
				Entry.AddAfter(pTmp);
				return;
			}

			pTmp = pTmp.m_Next as CEntry;
		}

		Entry.AddBefore(pTmp);
		// Inserting before the head makes the new entry the head.
		if (pTmp == Section.m_Entry)
			Section.m_Entry = Entry;
	}

	public void RemoveSection(CSection Section)
	{
		CAssert.Check(Section != null);
		// Only empty sections can be removed; entries are not detached here.
		CAssert.Check(Section.m_NbEntry == 0);

		m_Section.Remove(Section);
		m_SectionDic.Remove(Section.m_Name);
	}

	public void RemoveEntry(CEntry Entry)
	{
		CAssert.Check(Entry != null);
		CAssert.Check(Entry.m_Section != null);

		if (Entry.m_Section != null)
		{
			// Moves the section's head to the next entry before Entry.Remove unlinks it.
			if (Entry == Entry.m_Section.m_Entry)
			{
				Entry.m_Section.m_Entry = Entry.m_Next as CEntry;
				if (Entry.m_Section.m_Entry != null)
					Entry.m_Section.m_Entry.m_Prev = null;
			}

			Entry.m_Section.m_EntryDic.Remove(Entry.m_Name);
			Entry.m_Section.m_NbEntry--;

			CAssert.Check(Entry.m_Section.m_NbEntry >= 0);
		}

		Entry.Remove();
	}

	public int GetNbSection()
	{
		return m_Section != null ? m_Section.m_Count : 0;
	}

	/// <summary>
	/// On a hit, links the alternate ini's same-named section as m_Alternate, unless ForWrite, so
	/// CSection.FindEntry can fall through to it. On a miss, returns the alternate's section, which
	/// belongs to the other ini.
	/// </summary>
	public CSection FindSection(string SectionName, bool Create = false, bool ForWrite = false)
	{
		CAssert.Check(SectionName != null);

		CSection pSection;
		if (m_SectionDic.TryGetValue(SectionName, out pSection))
		{
			if (m_pAlternate != null && !ForWrite)
				pSection.m_Alternate = m_pAlternate.FindSection(SectionName);
			else
				pSection.m_Alternate = null;
			return pSection;
		}

		// Does not exist in .ini
		if (m_pAlternate != null && !ForWrite)
		{
			pSection = m_pAlternate.FindSection(SectionName);
			if (pSection != null)
				return pSection;
		}

		if (Create)
		{
			pSection = new CSection();
			// On-the-fly offsets are counters, not buffer positions; Save keeps them apart with
			// m_OnFly.
			pSection.m_Offset = ++m_CurrentSectionAdd;
			pSection.m_Name = SectionName;
			AddSection(pSection);
			// Set after AddSection because AddSection clears m_OnFly.
			pSection.m_OnFly = true;
			return pSection;
		}

		return null;
	}

	public CEntry FindEntry(string SectionName, string EntryName, bool ForWrite = false)
	{
		if (SectionName == null || EntryName == null)
			return null;

		CSection Section = FindSection(SectionName, false, ForWrite);
		if (Section == null)
			return null;

		return Section.FindEntry(EntryName);
	}

	public void Uninit()
	{
		// m_Size is left unchanged; Open sets it again.
		m_Buffer = null;

		m_Section = new CChainList();
		m_SectionDic.Clear();

		if (m_pAlternate != null)
			m_pAlternate = null;
	}

	public CSection Get1stSection()
	{
		return m_Section.m_First as CSection;
	}

	public CSection GetLastSection()
	{
		return m_Section.GetLast() as CSection;
	}

	public bool Found()
	{
		return m_Size >= 0;
	}

	/// <summary>
	/// Without Modding, clears all sections and takes FileName as the save target. With Modding,
	/// keeps the sections and replaces m_Buffer with the mod text, so offsets recorded earlier no
	/// longer match it.
	/// </summary>
	public bool Open(string FileName, bool WarnIfMissing = true, bool Modding = false, bool AllowDuplicateSection = false)
	{
		CAssert.Check(FileName != null);

		if (!Modding)
		{
			m_FileName = FileName;
			Uninit();
		}
		else
			m_Modded = true;

		m_Buffer = CTooFile.ReadAllFile(FileName);
		if (m_Buffer == null)
		{
			if (WarnIfMissing)
				Debug.LogWarningFormat("Can't find Ini '{0}'\n", FileName);

			// Marks the ini as not found, and Save then copies no original text.
			m_Size = -1;
			return false;
		}
		m_Size = m_Buffer.Length;

		FillSectionAndEntry(Modding, AllowDuplicateSection);
		return true;
	}

	// Write (and sorting)
	public bool Save(string FileName = null)
	{
		// Defaults to the name given to the last non-mod Open.
		if (FileName == null)
			FileName = m_FileName;

		if (m_Modded)
		{
			CAssert.Check(false, "Trying to save a Modded .ini => " + FileName);
			return false;
		}

		if (CTooFile.IsRelativePath(FileName))
			FileName = CTooFile.GetBasePath() + FileName;

		string BackupFileName = FileName;
		BackupFileName += "-new";
		// Writes to FileName plus "-new" and renames it over FileName only after all output is
		// written.
		CTooFile Fp = CTooFile.CreateText(BackupFileName);	// Suffix with '-new'
		if (Fp == null)
		{
			Debug.LogWarning("Warning: can't create '" + BackupFileName + "' (read only file ?)\n");
			return false;
		}

		char SectionEnd = ']';
		char SectionStart = '[';
		// Tab used as padding between an added entry's name and '='.
		char Equal = '\t';
		char EqualToValue = '=';
		const string LineEnd = "\r\n";
		// Holds the buffer index up to which original text has been copied.
		int LastWritten = 0;

		// Holds the last on-the-fly section written; once it is set, the loaded-section scan is
		// skipped.
		CSection Section = null;

		// Section ?
		bool NeedRewriteOrder = false;
		// Adding a new Section (at the end of the .ini)
		bool AddedSection = false;
		// There is at least one added section (updates RewriteOrder)

		while (true)
		{
			// Each pass writes one section. Loaded sections come first in buffer order, then
			// on-the-fly sections in creation order.
			CSection pSectionStart = m_Section.m_First as CSection;
			CSection pMin = null;

			// Looks for the lowest offset not on fly
			if (Section == null)
			{
				// Takes the loaded section with the smallest offset at or past LastWritten, which
				// is the next one in the file.
				while (pSectionStart != null)
				{
					if (pSectionStart.m_Offset >= LastWritten && !pSectionStart.m_OnFly)
						if (pMin == null || pSectionStart.m_Offset < pMin.m_Offset)
							pMin = pSectionStart;

					pSectionStart = pSectionStart.m_Next as CSection;
				}
			}

			// Nothing left
			if (pMin == null)
			{
				// With no loaded section left, the tail of the buffer is copied once. It is not
				// copied if the last loaded section was skipped, because NeedRewriteOrder is then
				// still set and the tail belongs to that section.
				pSectionStart = m_Section.m_First as CSection;

				if (Section == null && !NeedRewriteOrder)
				{
					// Writes remaining of Stream
					int Size = m_Size - LastWritten;
					CAssert.Check(Size >= 0 || m_Size < 0);
					if (Size > 0)
						Fp.WriteString(m_Buffer.Substring(LastWritten, Size));
				}

				// Search for the lowest offset of section created on fly
				while (pSectionStart != null)
				{
					// Takes the on-the-fly section with the smallest counter above the previous
					// one.
					if (pSectionStart.m_OnFly)
					{
						if (Section == null || pSectionStart.m_Offset > Section.m_Offset)
							if (pMin == null || pSectionStart.m_Offset < pMin.m_Offset)
								pMin = pSectionStart;
					}

					pSectionStart = pSectionStart.m_Next as CSection;
				}

				// Line feeding
				if (pMin != null && !AddedSection && !pMin.m_DoNotSave)
				{
					// Puts two blank lines before the first appended section, but only when the
					// file had content.
					if (m_Size > 0)
					{
						Fp.WriteString(LineEnd);
						Fp.WriteString(LineEnd);
					}

					AddedSection = true;
				}

				Section = pMin;
			}

			if (pMin == null)
				break;

			// Write section
			pSectionStart = pMin;

			// SET_NOT_TO_SAVE
			if (pSectionStart.m_DoNotSave)
			{
				// A skipped loaded section copies text up to just before its '['. LastWritten then
				// jumps past "Name]", and the next section writes its own '[', so the skipped
				// section's body is dropped. For "[A]" at index 0, m_Offset is 1 and LastWritten
				// becomes 1 + 1 + 1 = 3.
				if (!pSectionStart.m_OnFly)
				{
					if (!NeedRewriteOrder)
						Fp.WriteString(m_Buffer.Substring(LastWritten, pSectionStart.m_Offset - LastWritten - 1));

					LastWritten = pSectionStart.m_Offset + pSectionStart.m_Name.Length + 1;
				}

				NeedRewriteOrder = true;
				continue;
			}

			// [ => Section start, ] => Section end.
			if (pSectionStart.m_OnFly)
				Fp.WriteChar(SectionStart);
			else
			{
				// m_Offset is one past '[', so this copy includes the bracket.
				if (!NeedRewriteOrder)
					Fp.WriteString(m_Buffer.Substring(LastWritten, pSectionStart.m_Offset - LastWritten));
				else
					Fp.WriteChar(SectionStart);								// NeedRewriteOrder

				LastWritten = pSectionStart.m_Offset + pSectionStart.m_Name.Length + 1;
				NeedRewriteOrder = false;
			}

			// Writes section name
			Fp.WriteString(pSectionStart.m_Name);
			Fp.WriteChar(SectionEnd);

			// Writes entries
			var Entry = pSectionStart.m_Entry;
			// NeedRewrite asks for one gap write before the first added entry.
			bool NeedRewrite = true;
			bool NewSection = true;
			while (true)
			{
				CEntry pTmp;
				CEntry pMinEntry = null;

				// Looks for the first entry not on fly
				if (Entry != null)
				{
					// Walks the chain for entries with m_NameOffset below 0, which were added
					// after loading. The first call starts at the head, and later calls start
					// after the previous such entry.
					if (NewSection)
					{
						pTmp = pSectionStart.m_Entry;
						NewSection = false;
					}
					else
						pTmp = Entry.m_Next as CEntry;

					while (pTmp != null)
					{
						if (pTmp.m_NameOffset < 0)
						{
							pMinEntry = pTmp;
							break;
						}

						pTmp = pTmp.m_Next as CEntry;
					}

					Entry = pMinEntry;
				}

				if (pMinEntry == null || NeedRewrite)
				{
					// Finds the loaded entry with the smallest name offset at or past LastWritten,
					// which is the next one in buffer order. Added entries (-1) never qualify.
					pTmp = pSectionStart.m_Entry;
					pMinEntry = null;

					while (pTmp != null)
					{
						if (pTmp.m_NameOffset >= LastWritten && pTmp.m_NameOffset < (LastWritten + m_Size))
							if (pMinEntry == null || pTmp.m_NameOffset < pMinEntry.m_NameOffset)
								pMinEntry = pTmp;

						pTmp = pTmp.m_Next as CEntry;
					}
				}

				if (Entry != null)
				{
					// Writes non-sorted data
					if (NeedRewrite)
					{
						// Before the first added entry, copies original text up to the first
						// loaded entry, or writes a line break if none remains, so added entries
						// appear at the top of the section.
						if (pMinEntry != null)
						{
							Fp.WriteString(m_Buffer.Substring(LastWritten, pMinEntry.m_NameOffset - LastWritten));
							LastWritten = pMinEntry.m_NameOffset;
						}
						else
							Fp.WriteString(LineEnd);

						NeedRewrite = false;
					}

					// Writes entry if alive
					pTmp = Entry;
					int Written = pTmp.m_Name.Length;
					Fp.WriteString(pTmp.m_Name);
					// Pads to column 16 with tabs. A 3-char name gets two tabs (3, 11, then 19
					// stops), a 10-char name gets one, and a name of 16 or more gets none.
					for (; Written < 16; Written += 8)
						Fp.WriteChar(Equal);
					Fp.WriteChar(EqualToValue);
					Fp.WriteChar(Equal);
					pTmp.Write(Fp);
					Fp.WriteString(LineEnd);
				}
				else
				{
					// Writes entry (generic)
					if (pMinEntry == null)
						break;
					// Loaded entries are written once the added ones are exhausted, until none
					// remains past LastWritten.
					pTmp = pMinEntry;

					// Writes data till pMinEntry.Offset
					if (pTmp.m_NameOffset > LastWritten)
					{
						Fp.WriteString(m_Buffer.Substring(LastWritten, pTmp.m_NameOffset - LastWritten));
						LastWritten = pTmp.m_NameOffset;
					}
					else
						CAssert.Check(pTmp.m_NameOffset == LastWritten);

					// To avoid changing spaces or special chars

					int Length = pTmp.m_Name.Length;
					// Counts the original chars between name and value, so "abc = 12" gives 6 - 0
					// - 3 = 3 and " = " is copied verbatim.
					var SpaceCount = pTmp.m_ValueOffset - pTmp.m_NameOffset - Length;

					Fp.WriteString(pTmp.m_Name);
					
					// It is negative for entries read without '=', whose m_ValueOffset was never
					// set.
					if (SpaceCount > 0)
						Fp.WriteString(m_Buffer.Substring(pTmp.m_NameOffset + Length, SpaceCount));
					else if (SpaceCount < 0)
					{
						Debug.LogErrorFormat("Ini entry mismatch for entry '/{0}/{1}",
							pTmp.m_Section != null ? pTmp.m_Section.m_Name : "<NoSection>", pTmp.m_Name);
					}

					pTmp.Write(Fp);
					// LastWritten skips the value as loaded (m_Back), not the new one, so text
					// after it, such as a comment or line break, is copied next.
					CAssert.Check(pTmp.m_Back != null);

					if (pTmp.m_ValueOffset > pTmp.m_NameOffset)
						LastWritten = pTmp.m_ValueOffset + pTmp.m_Back.Length;
					else
						LastWritten = pTmp.m_NameOffset + pTmp.m_Name.Length;
				}
			}

			// Usefull for new sections (AddEntry)
			if (pSectionStart.m_OnFly)
			{
				// Ends an on-the-fly section with two line breaks.
				Fp.WriteString(LineEnd);
				Fp.WriteString(LineEnd);
			}
		}

		CTooFile.Close(ref Fp);
		CTooFile.Rename(BackupFileName, FileName);

		return true;
	}

	public string GetString(string SectionName, string EntryName) { return GetString(SectionName, EntryName, string.Empty); }

	public string GetString(string SectionName, string EntryName, string Default)
	{
		// FindEntry already falls back through the alternate's section; this second fallback
		// covers entries still not found.
		CEntry Entry = FindEntry(SectionName, EntryName);
		if (Entry == null)
		{
			if (m_pAlternate != null)
				return m_pAlternate.GetString(SectionName, EntryName, Default);

			return Default;
		}

		return Entry.GetString(Default);
	}

	public bool GetBool(string SectionName, string EntryName, bool Default)
	{
		return GetInt(SectionName, EntryName, (Default ? 1 : 0)) != 0;
	}

	/// <summary>
	/// Default is used only when the entry is missing. A non-numeric value gives 0, and the
	/// alternate is always asked with warnings on.
	/// </summary>
	public int GetInt(string SectionName, string EntryName, int Default = 0, bool WarningIfNotNumber = true)
	{
		CEntry Entry = FindEntry(SectionName, EntryName);
		if (Entry == null)
		{
			if (m_pAlternate != null)
				return m_pAlternate.GetInt(SectionName, EntryName, Default, true);

			return Default;
		}

		return Entry.GetInt(WarningIfNotNumber);
	}

	public long GetLong(string SectionName, string EntryName, long Default, bool WarningIfNotNumber = true)
	{
		CEntry Entry = FindEntry(SectionName, EntryName);
		if (Entry == null)
		{
			if (m_pAlternate != null)
				return m_pAlternate.GetLong(SectionName, EntryName, Default, true);

			return Default;
		}

		return Entry.GetLong(WarningIfNotNumber);
	}

	public double GetDouble(string SectionName, string EntryName, double Default, bool WarningIfNotNumber = true)
	{
		CEntry Entry = FindEntry(SectionName, EntryName);
		if (Entry == null)
		{
			if (m_pAlternate != null)
				return m_pAlternate.GetDouble(SectionName, EntryName, Default, true);

			return Default;
		}

		// Uses the entry's cached number when it has one, otherwise parses its text.
		return Entry.GetValue(WarningIfNotNumber);
	}

	public float GetFloat(string SectionName, string EntryName, float Default)
	{
		return (float)GetDouble(SectionName, EntryName, Default);
	}

	// Modify values
	public bool SetValue(string SectionName, string EntryName, string Value)
	{
		CAssert.Check(Value != null);
		// ForWrite makes the lookup ignore the alternate, so writes always land in this ini.
		CEntry Entry = FindEntry(SectionName, EntryName, true);
		if(Entry ==null)
		{
			// Creates the section on the fly if needed; the new entry keeps m_NameOffset -1, so
			// Save writes it as an added line.
			CSection Section = FindSection(SectionName, true, true);
			if (Section == null)
				return false;

			Entry = new CEntry();
			m_CurrentEntryAdd++;
			Entry.m_Name = EntryName;
			Entry.SetValue(Value);
			AddEntry(Section, Entry);
			// Set after AddEntry, which clears m_Back.
			Entry.m_Back = Entry.m_Value;
		}
		else
			Entry.SetValue(Value);

		return true;
	}

	public bool SetValue(string SectionName, string EntryName, bool Value)
	{
		return SetValue(SectionName, EntryName, Value ? 1.0 : 0.0);
	}

	public bool SetValue(string SectionName, string EntryName, ulong Value)
	{
		return SetValue(SectionName, EntryName, Value.ToString());
	}

	public bool SetValue(string SectionName, string EntryName, double Value)
	{
		CEntry Entry = FindEntry(SectionName, EntryName, true);
		if (Entry == null)
		{
			CSection Section = FindSection(SectionName, true, true);
			if (Section == null)
			    return false;

			Entry = new CEntry();
			m_CurrentEntryAdd++;
			Entry.m_Name = EntryName;
			// AddEntry is given an entry already in numeric mode; its m_Back stays null, which
			// Save never reads for added entries.
			Entry.SetValue(0.0);
			AddEntry(Section, Entry);
		}

		Entry.SetValue(Value);

		return true;
	}

	public CSection SetSectionDoNotSave(string SectionName, bool DoNotSave = true, bool CreateIt = true)
	{
		// Creates the section by default, so a section can be excluded from saving before it has
		// any entries.
		CSection pSection = FindSection(SectionName, CreateIt, true);
		if (pSection != null)
			pSection.m_DoNotSave = DoNotSave;

		return pSection;
	}

	// String
	public static string[] GetNames(string Str)
	{
		// Strips surrounding braces, so "{A.B}" and "A.B" both give ["A","B"].
		if(Str[0]=='{')
			Str = Str.Substring(1, Str.Length - 2);

		return Str.Split('.');
	}

	public string[] GetNames(string Str, out string Localize)
	{
		// Splits an optional "prefix>" off the text, after any braces. "{Txt>Menu.Title}" gives
		// Localize "Txt" and names ["Menu","Title"], while text with no '>' gives Localize null.
		int Start = 0;
		int Size = Str.Length;
		if (Str[0] == '{')
		{
			Start = 1;
			Size -= 2;
		}

		int LocStart = Str.IndexOf('>');
		if (LocStart >= 0)
		{
			Localize = Str.Substring(Start, LocStart - Start);
			// Removes the prefix and '>' from the length. In the example above, Size goes from 14
			// to 14 - (4 - 1 + 1) = 10.
			Size -= LocStart - Start + 1;
			Start = LocStart + 1;
		}
		else
			Localize = null;

		if (Start > 0)
			Str = Str.Substring(Start, Size);

		string[] names = Str.Split('.');
		if (names[0] == "Self")
		{
			names[0] = m_SelfSectionName;
		}

		return names;
	}

	public CEntry FindEntry(string Str, bool ForWrite = false)
	{
		string[] Names = GetNames(Str);

		return FindEntry(Names[0], Names[1], ForWrite);
	}

	public float GetFloat(string Str, float Default = 0.0f)
	{
		string[] Names = GetNames(Str);

		return GetFloat(Names[0], Names[1], Default);
	}

	public double GetDouble(string Str, double Default = 0.0)
	{
		string[] Names = GetNames(Str);
		// Needs exactly two names; any other count returns 0, not Default.
		if (Names.Length != 2)
		{
			Debug.LogWarningFormat("Warning: '{0}' isn't an Ini{1}", Str, CMenuItem.GetCurrentParsedItemInfo());
			return 0;
		}

		return GetDouble(Names[0], Names[1], Default);
	}

	public string GetStringIni(string Str, string Default = "", int Alt = 0)
	{
		string Localize;
		// Handles three forms. Plain "S.E" returns the string. "Pre>S.E" looks up text for Pre
		// plus the int value in two digits, so value 7 gives "Pre07". ">Key" or ">S.E" looks up
		// text for Key or for the entry's string.
		string[] Names = GetNames(Str, out Localize);
		if (Localize == null)
		{
			if (Names.Length < 2)
			{
				Debug.LogWarningFormat("'{0}' isn't a {{Section.Entry}} string. You wanted to call GetString(Section, Entry, Default), right ?\n", Str);
				return string.Empty;
			}
			else
				return GetString(Names[0], Names[1], Default);
		}

		if (Localize.Length > 0)
		{
			return CMenuSys.GetText(Localize + string.Format("{0:00}", GetInt(Names[0], Names[1])), true, Alt);
		}
		else
		{
			if (Names.Length <= 1)
				return CMenuSys.GetText(Names[0], true, Alt);
			else
				return CMenuSys.GetText(GetString(Names[0], Names[1], string.Empty), true, Alt);
		}
	}

	/// <summary>
	/// Keeps an entry's value as text, a number, or both, with m_Mode saying which form is current.
	/// </summary>
	public class CEntry : CChainElement
	{
		/// <summary>
		/// Order matters: IsNumber treats both modes from e_Double on as numeric.
		/// </summary>
		public enum EMode
		{
			e_String,
			e_DoubleCachedFromString,
			e_Double,
			e_StringCachedFromDouble,
		};

		public string m_Name;
		public string m_Value;
		public string m_Back;	// DrawString/ButtonOKCancel need to restore value if we sort the buffer
		public double m_Double;
		public CSection m_Section;
		/// <summary>
		/// Defaults to numeric; the loader and SetValue(string) switch it to e_String.
		/// </summary>
		public EMode m_Mode = EMode.e_Double;
		// Save character position
		public int m_NameOffset = -1;          // Where it begins. -1 == added after loading
		/// <summary>
		/// Holds the index of the first value char, or the line break when the value is empty.
		/// </summary>
		public int m_ValueOffset;

		public override string ToString()
		{
		    return m_Name;
		}

		public void Clear()
		{
			m_Name = m_Value = m_Back = null;
			m_Double = 0;
			m_Section = null;
			m_Mode = EMode.e_Double;
		}

		public void SetBasics(CEntry Other)
		{
			m_Value = Other.m_Value;
			m_Double = Other.m_Double;
			m_Mode = Other.m_Mode;
		}

		public bool IsNumber()
		{
			return m_Mode >= EMode.e_Double;
		}

		public double GetValue(bool WarningIfNotNumber = false)
		{
			// Any cached or numeric mode returns m_Double without reparsing.
			if (m_Mode != EMode.e_String)
				return m_Double;

			// Switches mode before parsing, so later calls skip parsing and the warning even when
			// the parse fails.
			m_Mode = EMode.e_DoubleCachedFromString;
			if (CMath.ParseDouble(m_Value, out m_Double))
				return m_Double;

			if (!string.IsNullOrEmpty(m_Value))
			{
				char c = m_Value[0];
				// Text that starts with a digit but is not a valid double is read with
				// CToo.ParseInt.
				if (c >= '0' && c <= '9')
				{
					m_Double = CToo.ParseInt(m_Value);
					return m_Double;
				}

				if (WarningIfNotNumber)
					Debug.LogWarningFormat("'{0}' isn't a number for /{1}/{2} in CEntry.GetValue()\n", m_Value,
						m_Section != null ? m_Section.m_Name : "<NoSection>", m_Name);
			}

			return 0.0;
		}

		public float GetFloat()
		{
			return (float)GetValue();
		}

		public int GetInt(bool WarningIfNotNumber = true)
		{
			return (int)GetValue(WarningIfNotNumber);
		}

		public long GetLong(bool WarningIfNotNumber = true)
		{
			// Text and cached-from-text modes reparse m_Value, so a long keeps digits a double
			// would lose. It tries decimal first, then hex.
			if (m_Mode != EMode.e_String && m_Mode != EMode.e_DoubleCachedFromString)
				return (long)m_Double;

			long i;
			if (long.TryParse(m_Value, out i))
				return i;

			if (CToo.TryParseHex(m_Value, out i))
				return i;

			if (WarningIfNotNumber)
				Debug.LogWarningFormat("{0} isn't a number for /{1}/{2} in CEntry.GetLong()", m_Value,
					m_Section != null ? m_Section.m_Name : "<NoSection>", m_Name);

			return 0;
		}

		public bool GetBool()
		{
			return (GetInt() != 0);
		}

		public string GetString(string Default = "", bool ReturnDefaultIfEmpty = false)
		{
			// Only pure numeric mode formats m_Double; other modes return the text.
			if (m_Mode == EMode.e_Double)
			{
				return CMath.ToString(m_Double);
			}

			// Default
			if (ReturnDefaultIfEmpty)
			{
				if (m_Value == null || m_Value.Length == 0)
					return Default;
			}

			return m_Value;
		}

		public void SetValue(string Value)
		{
			m_Value = Value;
			m_Mode = EMode.e_String;
		}

		public void SetValue(double Value)
		{
			m_Double = Value;
			m_Value = null;
			m_Mode = EMode.e_Double;
		}

		public void SetValue(bool b)
		{
			SetValue(b ? 1.0 : 0.0);
		}

		public void Write(CTooFile Fp)
		{
			// A value containing "//" would be cut at that point when reloaded, so each slash is
			// written as a look-alike char.
			if (m_Value == null)
				Fp.WriteString(CMath.ToString(m_Double));
			else if (m_Value.IndexOf("//") >= 0)	// hack for LI4 save
				Fp.WriteString(m_Value.Replace("//", "∕∕"));
			else
				Fp.WriteString(m_Value);
		}
	};

    /// <summary>
    /// Holds one section's entries as a chain starting at m_Entry, plus a name dictionary.
    /// </summary>
    public class CSection : CChainElement
    {
        public Dictionary<string, CEntry> m_EntryDic = new Dictionary<string, CEntry>();
        public string m_Name;
        public int m_NbEntry;
        public CEntry m_Entry;    // CChainList of CEntry
        public bool m_OnFly;  // Added after loading
        public bool m_DoNotSave;     // Will never be saved in Ini
        /// <summary>
        /// Set by CTooIni.FindSection to the alternate ini's same-named section, or null.
        /// </summary>
        public CSection m_Alternate;
        /// <summary>
        /// Holds the index just past '[' for loaded sections, or a creation counter for on-the-fly
        /// ones.
        /// </summary>
        public int m_Offset;
        public int m_Index;

        public override string ToString()
        {
            return m_Name;
        }

        public CEntry GetLastEntry()
        {
            return (m_Entry != null) ? m_Entry.GetLast() as CEntry : null;
        }

        public CEntry FindEntry(string EntryName)
        {
            return FindEntry(EntryName, false);
        }

        public CEntry FindEntry(string EntryName, bool ForWrite)
        {
            CEntry Entry;
            // Falls back to the alternate section's entries, except for writes.
            if (m_EntryDic.TryGetValue(EntryName, out Entry))
                return Entry;

            // Hierarchy
            if (m_Alternate != null && !ForWrite)
                return m_Alternate.FindEntry(EntryName);

            return null;
        }

        public string GetString(string EntryName, string Default, bool ReturnDefaultIfEmpty = true)
        {
            CEntry Entry = FindEntry(EntryName);
            if (Entry == null)
                return Default;

            return Entry.GetString(Default, ReturnDefaultIfEmpty);
        }

        public bool GetString(string EntryName, string Default, out string Dst, bool ReturnDefaultIfEmpty = true)
        {
            CEntry Entry = FindEntry(EntryName);
            if (Entry == null)
            {
                Dst = Default;
                return false;
            }

            Dst = Entry.GetString(Default, ReturnDefaultIfEmpty);
            return true;
        }

        public bool GetBool(string EntryName, bool Default)
        {
            return (GetInt(EntryName, (Default) ? 1 : 0, true) != 0);
        }

        public int GetInt(string EntryName, int Default, bool WarningIfNotNumber = true)
        {
            CEntry Entry = FindEntry(EntryName);
            if (Entry == null)
                return Default;

            return Entry.GetInt(WarningIfNotNumber);
        }

        public long GetLong(string EntryName, long Default, bool WarningIfNotNumber = true)
        {
            CEntry Entry = FindEntry(EntryName);
            if (Entry == null)
                return Default;

            return Entry.GetLong(WarningIfNotNumber);
        }

        public float GetFloat(string EntryName, float Default, bool WarningIfNotNumber = true)
        {
            return (float)GetDouble(EntryName, Default, WarningIfNotNumber);
        }

        public double GetDouble(string EntryName, double Default, bool WarningIfNotNumber = true)
        {
            CEntry Entry = FindEntry(EntryName);
            if (Entry == null)
                return Default;

            return Entry.GetValue(WarningIfNotNumber);
        }

        // Modifications
        public bool SetValue(string EntryName, string Value, CTooIni pParent)
        {
            CAssert.Check(Value != null, "Setting a NULL value");
            // A missing entry is created through the parent ini, which also makes the section if
            // it is not there.
            CEntry Entry = FindEntry(EntryName, true);
            if (Entry == null)
                return pParent.SetValue(m_Name, EntryName, Value);

            Entry.SetValue(Value);
            return true;
        }

        public bool SetValue(string EntryName, double Value, CTooIni pParent)
        {
            CEntry Entry = FindEntry(EntryName, true);
            if (Entry == null)
                return pParent.SetValue(m_Name, EntryName, Value);

            Entry.SetValue(Value);
            return true;
        }

        public bool SetValue(string EntryName, bool Value, CTooIni pParent)
        {
            return SetValue(EntryName, (Value) ? 1.0 : 0.0, pParent);
        }

        // Without the parent: the section belongs to the game's ini, CToo.m_Ini.
        public bool SetValue(string EntryName, string Value) { return SetValue(EntryName, Value, CToo.m_Ini); }
        public bool SetValue(string EntryName, double Value) { return SetValue(EntryName, Value, CToo.m_Ini); }
        public bool SetValue(string EntryName, bool Value) { return SetValue(EntryName, Value, CToo.m_Ini); }
    };
};
