/*
 * Mirrors Steam user stats and achievements in local arrays indexed by enum value and keeps them
 * in step with Steam through its callbacks. Init fills the arrays, registers the callbacks and
 * asks for the current values. OnUserStatsReceived then loads those values and sets m_StatsValid,
 * which StoreStats needs before it writes anything. Unlock, clear and stat setters change the
 * local copy first and then push it to Steam, storing at once if asked. A request or store that
 * Steam refuses is retried every half second by a coroutine, and a flag for each kind keeps a
 * second call from starting another loop.
 */
using System;
using System.Collections;
using UnityEngine;
using Steamworks;

//-----------------------------------------------------------------------------
// Purpose: Keeps track of and works with our achievements
//-----------------------------------------------------------------------------
public static class CAchievements
{
	public enum EStatTypes
	{
		Int,
		Float,
		Average
	}

	/// <summary>
	/// Called with the StatsVersion value read from Steam when it differs from the version given to
	/// Init, before the new version is written back.
	/// </summary>
	public delegate void fResetAchievements(int PrevStatVersion);
	static fResetAchievements m_ResetAchievements = null;

	// Our GameID
	private static CGameID m_GameID;

	private static Callback<UserStatsReceived_t> m_UserStatsReceived;
	private static Callback<UserStatsStored_t> m_UserStatsStored;
	private static Callback<UserAchievementStored_t> m_UserAchievementStored;

	/// <summary>
	/// Local copy of one achievement; m_Name and m_Description stay empty until the stats callback
	/// fills them from Steam's display attributes.
	/// </summary>
	private class CAchievement
	{
		public string m_AchievementID;
		public string m_Name;
		public string m_Description;
		public bool m_Achieved;

		public CAchievement(string Id, string Name = "", string Desc = "")
		{
			m_AchievementID = Id;
			m_Name = Name;
			m_Description = Desc;
			m_Achieved = false;
		}
	}
	
	/// <summary>
	/// Local copy of one stat; only the field matching m_Type is used, except Average, which keeps
	/// its last inputs in the numerator and denominator fields and Steam's averaged result in
	/// m_Float.
	/// </summary>
	private class CStat
	{
		public EStatTypes m_Type;
		public string m_Name;
		public int m_Int;
		public float m_Float;
		public float m_AvgNumerator;
		public float m_AvgDenominator;

		public CStat(string StatId, EStatTypes Type)
		{
			m_Name = StatId;
			m_Type = Type;
		}
	}
	
	/// <summary>
	/// Version given to Init; zero turns off the StatsVersion check in OnUserStatsReceived.
	/// </summary>
	private static int m_StatsVersion;
	/// <summary>
	/// Set once Steam has delivered the current values; StoreStats does nothing until then, and it
	/// is cleared again to force a reload.
	/// </summary>
	private static bool m_StatsValid = false;
	private static bool m_StoringStats = false;
	private static bool m_RequestingStats = false;

	/// <summary>
	/// Indexed by (int)EAchievement and (int)EAchievementStat, so the id arrays passed to Init must
	/// be in enum order.
	/// </summary>
	private static CAchievement[] m_Achievements;
	private static CStat[] m_Stats;
	
	/// <summary>
	/// StatType is read at the same index as StatId, so it must be at least as long. The arrays are
	/// built before the Steam check, so they exist even without Steam, though the setters then do
	/// nothing.
	/// </summary>
	public static void Init(int StatsVersion, string[] AchievementId, string[] StatId, EStatTypes[] StatType, fResetAchievements ResetAchievements = null)
	{
		m_StatsVersion = StatsVersion;
		m_ResetAchievements = ResetAchievements;

		if(AchievementId != null)
		{
			m_Achievements = new CAchievement[AchievementId.Length];
			for(int i =0 ; i < AchievementId.Length; ++i)
				m_Achievements[i] = new CAchievement(AchievementId[i]);
		}

		if(StatId != null)
		{
			m_Stats = new CStat[StatId.Length];
			for(int i =0 ; i < StatId.Length; ++i)
				m_Stats[i] = new CStat(StatId[i], StatType[i]);
		}

		if(!SteamManager.Initialized)
		{
			return;
		}

		// Cache the GameID for use in the Callbacks
		m_GameID = new CGameID(SteamUtils.GetAppID());

		// Create Callbacks
		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

		// These need to be valid at this point or else we've royally screwed up
		CAssert.Check( m_UserStatsReceived != null && m_UserStatsStored != null && m_UserAchievementStored != null, "Wohoh!");

		// Cleared before requesting so RequestStats does not return early and the received
		// callback marks the data valid again.
		m_StatsValid = false;
		RequestStats();
	}

	public static void RequestStats()
	{
		// Nothing to do if values are already loaded or a retry loop is running; the data itself
		// arrives later in OnUserStatsReceived.
		if(m_StatsValid || m_RequestingStats)
			return ;

		// Request user stats.
		if(!SteamUserStats.RequestCurrentStats())
		{
			// Steam refused the request, so a coroutine on the root MonoBehaviour retries it.
			m_RequestingStats = true;
			CToo.m_RootMonoBehaviour.StartCoroutine(RequestStatsSub());
		}
	}

	/// <summary>
	/// Retries the request every 0.5 seconds until Steam accepts it, then clears the flag so
	/// RequestStats can run again.
	/// </summary>
	public static IEnumerator RequestStatsSub()
	{
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while(!SteamUserStats.RequestCurrentStats());
		m_RequestingStats = false;
	}
	
	public static void StoreStats()
	{
		// Skipped until stats are loaded and while a retry loop is already pending.
		if(!m_StatsValid || m_StoringStats)
			return ;

		// Ask Steam to save 'our' stats and achievements
		// this will trigger a callback to "OnUserStatsStored"
		if(!SteamUserStats.StoreStats())
		{
			m_StoringStats = true;
			CToo.m_RootMonoBehaviour.StartCoroutine(StoreStatsSub());
		}
	}
	
	/// <summary>
	/// Same retry pattern as RequestStatsSub, for stores.
	/// </summary>
	public static IEnumerator StoreStatsSub()
	{
		do
		{
			yield return new WaitForSeconds(0.5f);
		}
		while(!SteamUserStats.StoreStats());
		m_StoringStats = false;
	}

	// Sets an achievement as unlocked - using Enum, since it might be easier to remember instead of the internal API Name, which is a string like "Atk_Smasher"
	// returns void as save is done via a Callback
	public static void UnlockAchievement(EAchievement Num)
	{
		if(SteamManager.Initialized)
		{
			// The index comes straight from the enum, so the enum must match the id array given to
			// Init.
			CAchievement Ach = m_Achievements[(int) Num];

			// The local flag is what stops repeat unlocks; before stats arrive it is false for
			// every achievement, so an early unlock still reaches Steam.
			if(!Ach.m_Achieved)
			{
				Ach.m_Achieved = true;

				// the API for SetAchievement/SetStat is broken - you have to call ".ToString()"
				SteamUserStats.SetAchievement(Ach.m_AchievementID.ToString());
				StoreStats();
			}
		}
	}

	public static void ClearAchievement(EAchievement Num)
	{
		if(SteamManager.Initialized)
		{
			CAchievement Ach = m_Achievements[(int) Num];

			if(Ach.m_Achieved)
			{
				Ach.m_Achieved = false;
				SteamUserStats.ClearAchievement(Ach.m_AchievementID);
				StoreStats();
			}
		}
	}

	/// <summary>
	/// Pushes the cached value of a stat to Steam by its type without changing it; for Average it
	/// resubmits the last numerator and denominator and reads the new average back into m_Float.
	/// Only this method stores through StoreStats; the setters below call Steam directly.
	/// </summary>
	public static void StoreStat(EAchievementStat Num, bool Store)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];

			switch(Stat.m_Type)
			{
			case EStatTypes.Int:
				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Int);
				break;

			case EStatTypes.Float:
				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Float);
				break;

			case EStatTypes.Average:
				SteamUserStats.UpdateAvgRateStat(Stat.m_Name, Stat.m_AvgNumerator , Stat.m_AvgDenominator);

				// The averaged result is calculated for us
				SteamUserStats.GetStat(Stat.m_Name, out Stat.m_Float);
				break;
			}

			if(Store)
				StoreStats();
		}
	}

	/// <summary>
	/// Returns the cached value, so it reflects Steam only after OnUserStatsReceived; returns 0
	/// when Steam is off or the stat is not Int.
	/// </summary>
	public static int GetStatInt(EAchievementStat Num)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Int:
				return Stat.m_Int;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Integer!");
				break;
			}
		}
		return 0;
	}


	// Get/Set Stats

	public static void SetStat(EAchievementStat Num, int Value, bool Store = true)
	{
		// Writes the local value and Steam's copy together; a stat of another type is left
		// unchanged and only logged.
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Int:
				Stat.m_Int = Value;
				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Int);
				break;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Integer!");
				break;
			}
			// Stores through the Steam API directly, not through StoreStats, so neither
			// m_StatsValid nor the retry loop applies here.
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	public static void SetStatFloat(EAchievementStat Num, float Value, bool Store = true)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Float:
				Stat.m_Float = Value;
				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Float);
				break;

			default:
				Debug.LogError("Warning: Stat" + Num + " is Float!");
				break;
			}
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Steam folds the pair into its running rate, e.g. 30 over 2 units adds a sample of 15 per
	/// unit, and GetStat then reads the combined result into m_Float.
	/// </summary>
	public static void SetStatAverage(EAchievementStat Num, float AvgNumerator, float AvgDenominator, bool Store = true)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Average:
				Stat.m_AvgNumerator = AvgNumerator;
				Stat.m_AvgDenominator = AvgDenominator;
				SteamUserStats.UpdateAvgRateStat(Stat.m_Name, Stat.m_AvgNumerator, Stat.m_AvgDenominator);

				// The averaged result is calculated for us
				SteamUserStats.GetStat(Stat.m_Name, out Stat.m_Float);
				break;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Average!");
				break;
			}
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Keeps the larger value: with m_Int 40, a Value of 55 writes 55 and a Value of 30 writes
	/// nothing, though a store is still requested when Store is true.
	/// </summary>
	public static void MaxStat(EAchievementStat Num, int Value, bool Store = true)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Int:
				if(Value > Stat.m_Int)
				{
					Stat.m_Int = Value;
					SteamUserStats.SetStat(Stat.m_Name, Value);
				}
				break;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Integer!");
				break;
			}
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	public static void IncreaseStat(EAchievementStat Num, int Delta = 1, bool Store = true)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Int:
				int PrevVal = Stat.m_Int;
				Stat.m_Int += Delta;

				// Overflow
				if(!((PrevVal > 0) ^ (Delta > 0)) && ((PrevVal > 0) ^ (Stat.m_Int > 0)))
				{
					// Undoes an addition that wrapped, where both operands sit on the same side of
					// zero and the result lands on the other. E.g. PrevVal int.MaxValue plus Delta
					// 1 gives int.MinValue, which is rolled back, and Steam is not updated.
					Stat.m_Int -= Delta;
					break;
				}

				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Int);
				break;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Integer!");
				break;
			}
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Float stats have no wrap check; the sum is sent as it is.
	/// </summary>
	public static void IncreaseStatFloat(EAchievementStat Num, float Delta, bool Store = true)
	{
		if(SteamManager.Initialized)
		{
			CStat Stat = m_Stats[(int) Num];
			switch(Stat.m_Type)
			{
			case EStatTypes.Float:
				Stat.m_Float += Delta;
				SteamUserStats.SetStat(Stat.m_Name, Stat.m_Float);
				break;

			default:
				Debug.LogError("Warning: Stat " + Num + " is Float!");
				break;
			}
			if(Store)
				SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Runs for Steam's stats callback and also when OnUserStatsStored reports rejected values. It
	/// overwrites every local achievement and stat from Steam, then checks the StatsVersion stat.
	/// </summary>
	public static void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		if(!SteamManager.Initialized)
			return;

		// we may get callbacks for other games' stats arriving, ignore them
		if((ulong) m_GameID == pCallback.m_nGameID)
		{
			if(EResult.k_EResultOK == pCallback.m_eResult)
			{
				// Index of the stat named StatsVersion when it differs from the Init version; -1
				// means no reset.
				int ResetStatIndex = -1;
				int PrevVersion = -1;

				Debug.Log("Received stats and achievements from Steam\n");
				m_StatsValid = true;

				// load achievements
				foreach(CAchievement Ach in m_Achievements)
				{
					// GetAchievement writes the unlocked state straight into the local flag; on
					// failure, name and description keep their previous values.
					bool Ret = SteamUserStats.GetAchievement(Ach.m_AchievementID, out Ach.m_Achieved);

					if(Ret)
					{
						Ach.m_Name = SteamUserStats.GetAchievementDisplayAttribute(Ach.m_AchievementID.ToString(), "name");
						Ach.m_Description = SteamUserStats.GetAchievementDisplayAttribute(Ach.m_AchievementID.ToString(), "desc");
					}
					else
					{
						Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + Ach.m_AchievementID + "\nIs it registered in the Steam Partner site?");
					}
				}
	
				// load stats

				for(int i = 0 ; i < m_Stats.Length ; ++i)
				{
					CStat Stat = m_Stats[i];

					switch(Stat.m_Type)
					{
					case EStatTypes.Int:
						SteamUserStats.GetStat(Stat.m_Name, out Stat.m_Int);

						// E.g. Init with version 3 and Steam holding 2: PrevVersion becomes 2, the
						// reset delegate later gets 2, and SetStat writes 3. A stored value of 0
						// also triggers this.
						if(m_StatsVersion !=0 && Stat.m_Name == "StatsVersion" && Stat.m_Int != m_StatsVersion)
						{
							PrevVersion = Stat.m_Int;
							ResetStatIndex = i;
						}

						break;

					case EStatTypes.Float:
					case EStatTypes.Average:
						SteamUserStats.GetStat(Stat.m_Name, out Stat.m_Float);
						break;
					}
				}
				if(ResetStatIndex >= 0)
				{
					if(m_ResetAchievements != null)
						m_ResetAchievements(PrevVersion);
					// Casting the array index back to EAchievementStat relies on m_Stats matching
					// the enum order; SetStat also asks Steam to store before the reload.
					SetStat((EAchievementStat) ResetStatIndex, m_StatsVersion);
					// Clear m_StatsValid so this request reloads stats and achievements.
					m_StatsValid = false;
					RequestStats();
				}
			}
			else
			{
				Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	/// <summary>
	/// Success needs no action. An invalid-parameter result means Steam reverted some values, so a
	/// success callback is built by hand to reload everything through OnUserStatsReceived.
	/// </summary>
	private static void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if((ulong) m_GameID == pCallback.m_nGameID)
		{
			if(EResult.k_EResultOK == pCallback.m_eResult)
			{
			}
			else if(EResult.k_EResultInvalidParam == pCallback.m_eResult)
			{
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t CallbackTemp = new UserStatsReceived_t();
				CallbackTemp.m_eResult = EResult.k_EResultOK;
				CallbackTemp.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(CallbackTemp);
			}
			else
			{
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	private static void OnAchievementStored(UserAchievementStored_t pCallback)
	{
	// we may get callbacks for other games' stats arriving, ignore them
		if((ulong) m_GameID == pCallback.m_nGameID)
		{
			// A zero maximum is treated as a real unlock; otherwise the callback reports progress
			// toward one.
			if(0 == pCallback.m_nMaxProgress)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}
}
