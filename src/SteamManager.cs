using UnityEngine;
using Steamworks;

/// <summary>
/// Starts the Steam API when added, runs its callbacks every frame and shuts it down when destroyed.
/// </summary>
public class SteamManager : MonoBehaviour
{
	static bool m_Initialized;
	public static bool Initialized
	{
		get { return m_Initialized; }
	}

	/// <summary>
	/// Set by CGameSys.SetSteam once the manager is added.
	/// </summary>
	public static bool m_ThisFileNeedToBeUpdatedByCheckingForTooDoubleDotInThePreviousVersion;

	void Awake()
	{
		if (m_Initialized)
			return;

		if (SteamAPI.RestartAppIfNecessary(new AppId_t(CGameSys.m_SteamAppIdNum)))
		{
			Application.Quit();
			return;
		}

		m_Initialized = SteamAPI.Init();
		if (!m_Initialized)
			Debug.LogError("SteamAPI.Init() failed");
	}

	void Update()
	{
		if (m_Initialized)
			SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (!m_Initialized)
			return;

		SteamAPI.Shutdown();
		m_Initialized = false;
	}
}
