/*
 * Forwards Unity's OnPreRender callback to the current game system's OnPreRender.
 */
using UnityEngine;

public class CUnityEventRedirect : MonoBehaviour
{
    void OnPreRender()
    {
        CGameSys.m_pCurrent.OnPreRender();
    }
}
