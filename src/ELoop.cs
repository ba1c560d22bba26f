/*
 * The game's loops; e_Nb is their count, one past e_Network.
 */
using UnityEngine;

public enum ELoop
{
    e_Game,
    e_MenuRendering,
    e_MenuProcessing,
    e_Init,
    e_Tour,
    e_Network,
    e_Nb,
};
