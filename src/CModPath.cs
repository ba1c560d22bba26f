/*
 * Represents one mod folder, either local or from a Steam Workshop item, together with the asset
 * bundles found in its subfolders and the name and Steam id kept in its Desc.ini. The constructor
 * loads bundles when Active is true. The ini is read lazily by LoadIni or GetDisplayName and
 * written back by SaveIni.
 */
using System;
using System.IO;
using UnityEngine;
using Steamworks;

public class CModPath : CChainElement
{
	public string m_Path;
	public String m_DisplayName;

	public string m_Name;
	public CWorkshopItem m_Item;
	public CTooIni m_Ini;
	public PublishedFileId_t m_SteamId;

	public bool m_Selected = false;

	public enum EBundle
	{
		e_Animation,
		e_Nb
	}

	/// <summary>
	/// Subfolder names under the mod path; m_Bundles holds one row of loaded bundles per entry.
	/// </summary>
	static public string[] m_BundleFolder = new string[]
	{
			"AnimationBundles",
	};

	public void SaveIni()
	{
		if (m_Ini != null)
		{
			m_Ini.SetValue("Desc", "Name", m_DisplayName);
			m_Ini.SetValue("Desc", "SteamID", m_SteamId.m_PublishedFileId);
			m_Ini.Save();
		}
	}

	public class CAssetBundle
	{
		public string m_Name;
		public AssetBundle m_Handle;

		public string[] m_AllFilenameWithPath;
		public string[] m_AllFilename;

		/// <summary>
		/// If the load fails, only an error is logged, and the name list stays null.
		/// </summary>
		public CAssetBundle(string Name)
		{
			m_Name = Name;
			m_Handle = AssetBundle.LoadFromFile(Name);

			if (m_Handle == null)
			{
				Debug.LogErrorFormat("Warning: found the bundle '{0}' but couldn't load it !\n", Name);
			}
			else
			{
				m_AllFilenameWithPath = m_Handle.GetAllAssetNames();
				for (int j = 0; j < m_AllFilenameWithPath.Length; j++)
				{
					// Removes the leading "Assets/" so each name is relative to it.
					m_AllFilenameWithPath[j] = m_AllFilenameWithPath[j].Substring("Assets/".Length);
				}
			}
		}
	}

	public CAssetBundle[][] m_Bundles = new CAssetBundle[m_BundleFolder.Length][];

	/// <summary>
	/// Computed once and cached. A local mod uses the last part of its path without a trailing '/'.
	/// A workshop mod uses SteamTag plus the item name, or its id when the name is empty.
	/// </summary>
	public string GetName(string SteamTag)
	{
		if (m_Name == null)
		{
			if (m_Item == null)
			{
				m_Name = CTooFile.GetName(m_Path);

				if (CToo.EndsWith(m_Name, "/"))
					m_Name = m_Name.Substring(0, m_Name.Length - 1);
			}
			else
			{
				m_Name = SteamTag + (m_Item.m_Name != null && m_Item.m_Name.Length > 0 ? m_Item.m_Name : (m_Item.m_Id).ToString());
			}
		}
		return m_Name;
	}

	public String[] m_FileFound;
	public String[] m_FileFoundLowerCase;
	public bool[] m_FileDuplicate;

	/// <summary>
	/// Path is joined directly to folder and file names, so it is expected to end with '/'.
	/// </summary>
	public CModPath(string Path, bool Active = true)
	{
		m_Path = Path;
		if (Active)
		{
			for (int i = 0; i < m_Bundles.Length; i++)
			{
				string[] AllBundles = CTooFile.FindFilesDirect(Path + m_BundleFolder[i] + "/", "*.*", false, false, false);
				Debug.LogFormat("Found {0} AssetBundle(s) in {1}\n", AllBundles.Length, Path + m_BundleFolder[i] + "/");

				int Index = 0;
				m_Bundles[i] = new CAssetBundle[AllBundles.Length];

				for (int j = 0; j < AllBundles.Length; j++)
				{
					Debug.LogFormat("\t{0}- Checking {1}\n", j, AllBundles[j]);
					// Names containing a '.' are skipped, so only extensionless files are opened.
					// Index counts the files opened, and the row is shrunk to that count.
					if (CTooFile.GetName(AllBundles[j]).IndexOf('.') >= 0)
						continue;

					Debug.LogFormat("\t{0}- Opening {1}\n", j, AllBundles[j]);

					m_Bundles[i][Index++] = new CAssetBundle(AllBundles[j]);
				}

				if (Index != AllBundles.Length)
				{
					Array.Resize(ref m_Bundles[i], Index);
				}
			}
		}
	}

	public void LoadIni(bool WarnIfMissing = false)
	{
		if (m_Ini != null)
			return;

		m_Ini = new CTooIni(m_Path + "Desc.ini", WarnIfMissing, false);

		m_DisplayName = m_Ini.GetString("Desc", "Name", "NoName");
		// A missing SteamID gives an id of 0.
		m_SteamId = new PublishedFileId_t((ulong)m_Ini.GetLong("Desc", "SteamID", 0L));
	}

	public String GetDisplayName()
	{
		LoadIni();
		return m_DisplayName;
	}
}
