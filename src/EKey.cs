/*
 * Key actions numbered from zero in declaration order; e_1stDev, e_LastModifier and
 * e_LastQuickChat are aliases naming range bounds and add no values of their own.
 */
using UnityEngine;

using OPS.Obfuscator.Attribute;

public enum EKey
{
    e_Modifier1 = 0,
    e_Modifier2,
    /// <summary>
    /// Forward reference: it takes e_BlockChat's value; being explicitly set, it does not move the
    /// implicit numbering, so e_Escape still follows e_LastModifier (1) as 2.
    /// </summary>
    e_1stDev = e_BlockChat,
    e_LastModifier = e_Modifier2,

    e_Escape,

    e_Replay,
    e_ChangeSide,
    e_KmhMph,
    e_MatchStat,
    e_ReplayToStart,
    e_ReplayToEnd,
    e_ReplaySpeed0,
    e_ReplaySpeed1,
    e_ReplaySpeed2,
    e_ReplaySpeed3,
    e_ReplaySpeed4,
    e_ReplaySpeed5,
    e_ReplaySpeed6,
    e_ReplaySpeed7,
    e_ReplaySpeed8,
    e_ReplaySpeed9,
    e_StatPlayer1,
    e_StatPlayer2,
    e_StatPlayer3,
    e_StatPlayer4,

    e_ChangeLoD,

    e_Screenshot,
    e_Pause,
    e_ShowServeImpact,
    e_SkipToNextPoint,
    e_SkipToNextImportantPoint,
    e_SkipToNextGame,
    e_SkipToNextSet,
    e_SendBugReport,

    // Save current match score and stats in 2d
    e_Save2dCourt,


    // in game gui stuff for trailer making, just a hide/show
    e_HideGui,


    // Mute chat
    e_BlockChat,

    // Quick chat
    e_QuickChat01,
    e_QuickChat02,
    e_QuickChat03,
    e_QuickChat04,
    e_QuickChat05,
    e_QuickChat06,
    e_QuickChat07,
    e_QuickChat08,
    e_QuickChat09,
    e_QuickChat10,
    e_QuickChat11,
    e_QuickChat12,
    e_QuickChat13,
    e_QuickChat14,
    e_QuickChat15,
    e_QuickChat16,
    e_QuickChat17,
    e_QuickChat18,
    e_QuickChat19,
    e_QuickChat20,
    e_QuickChat21,
    e_QuickChat22,
    e_QuickChat23,
    e_QuickChat24,
    /// <summary>
    /// Alias only, so e_AccelerateTime is e_QuickChat24 plus one, with no gap.
    /// </summary>
    e_LastQuickChat = e_QuickChat24,

    // Hitman time
    e_AccelerateTime,
    e_DecelerateTime,

    // Custom camera keys
    e_CameraMoveUp,
    e_CameraMoveDown,
    e_CameraMoveForward,
    e_CameraMoveBackward,
    e_CameraLookUp,
    e_CameraLookDown,
    e_CameraZoom,
    e_CameraUnzoom,
    e_CameraSpeedUp,
    e_CameraSpeedDown,
    e_CameraSave,
    e_CameraReset,
    e_CustomCameraToggle,

    // Demo Trailer
    e_ReloadAnimation,

    /// <summary>
    /// One past the last key, so it equals the number of distinct keys.
    /// </summary>
    e_Nb


}
