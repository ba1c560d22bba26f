/*
 * Achievements and the tracked statistics, each enum numbered consecutively from zero with e_Nb as
 * its count.
 */
using UnityEngine;

using OPS.Obfuscator.Attribute;

/// <summary>
/// Tiered achievements share a base name with a numeric suffix, such as e_NbAce_1 to e_NbAce_1000;
/// values follow declaration order, so inserting a member shifts every later value.
/// </summary>
[DoNotRename]
public enum EAchievement
{
    // Game
    e_NbAce_1       = 0,
    e_NbAce_10,
    e_NbAce_100,
    e_NbAce_1000,
    e_NbSeason_1,
    e_NbSeason_2,
    e_NbSeason_5,
    e_NbSeason_10,
    e_NbSeason_16,

    e_NbMatchWT_1,
    e_NbMatchWT_10,
    e_NbMatchWT_100,
    e_NbMatchWT_1000,

    e_NbReturnWinner_1,
    e_NbReturnWinner_10,
    e_NbReturnWinner_100,
    
    e_RunDistance_1,
    e_RunDistance_10,
    e_RunDistance_100,

    e_ShoulderHeightAccWinnerFH_1,
    e_ShoulderHeightAccWinnerFH_10,
    e_ShoulderHeightAccWinnerFH_100,

    e_Rank1_0,
    e_Rank1_1,
    e_Rank1_2,
    e_Rank1_3,
    e_Rank1_4,

    e_Rank10,
    e_Rank20,
    e_Rank50,
    e_Rank100,
    e_Rank200,
    e_Rank500,
    e_GrandSlamNonYear,
    e_GrandSlam,
    e_GrandSlamCareer,
    e_SaveBreakPointWithAce,
    e_Save3BreakPointInSameGameWithAce,

    e_Win6_0,
    e_Lose6_0,
    e_BeatNumber1,
    e_WinTieBreak,

    e_VolleyDropShotWinner,
    e_WinMatchAfterSavingMatchPoint,
    e_LongRally,
    
    // Other (not a game)
    e_Modding,

    // TE-Studio
    e_TheCoach,
    e_Tactician,
    e_ATeam,
    e_FullyStaffed,
    e_WithTennisCourtView,
    e_DanceWithTheStar,
    e_AnOfferHeCantRefuse,

    /// <summary>
    /// With no aliases in the list, this is one past the last achievement and equals the number of
    /// achievements.
    /// </summary>
    e_Nb,
}

/// <summary>
/// Statistic slots numbered independently of EAchievement: e_NbAce here is 7, while
/// EAchievement.e_NbAce_1 is 0.
/// </summary>
[DoNotRename]
public enum EAchievementStat
{
    e_StatsVersion,
    e_LastRunTime,
    e_Difficulty,
    e_Difficulty3D,

    // Platform Play time
    e_PlayTimeWin,
    e_PlayTimeMac,
    e_PlayTimeLinux,

    e_NbAce,
    e_NbSeason,
    e_NbMatchWT,
    
    e_GrandSlamFlag,

    e_CareerScore,
    e_NbReturnWinner,
    e_RunDistance,
    e_ShoulderHeightAccWinnerFH,

    e_NbOnlineSingles,
    e_NbOnlineDoublesVs,
    e_NbOnlineDoublesCoop,

    e_NbRealtTimeWorldTourMatchCoached,
    e_NbRealtTimeWorldTourMatchPlayed,

    /// <summary>
    /// Count of statistic slots, one past e_NbRealtTimeWorldTourMatchPlayed.
    /// </summary>
    e_Nb,
};
