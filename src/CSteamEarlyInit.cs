/*
 * Enables Steam with the inspector's app ID only when KeyStore.txt, after its line endings are
 * normalized, holds a full line naming the Steam store host.
 */
using System;
using UnityEngine;
using Steamworks;

public class CSteamEarlyInit : MonoBehaviour
{
	public uint m_SteamAppIdNum = 0;

	//-----------------------------------------------------------------------------
	void Awake()
	{
		CAssert.Check(m_SteamAppIdNum != 0, "Missing Steam App ID");

		string k_Filename = "KeyStore.txt";
		string PcKey = CTooFile.ReadAllFile(k_Filename, true);
		string WindowsKey = PcKey.Replace("\r\n", "\n");

		if(WindowsKey.Contains("\nstore.steampowered.com\n"))
		{
			CGameSys.SetSteam(true, m_SteamAppIdNum);
		}
	}
}
