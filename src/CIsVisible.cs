/*
 * Keeps m_Visible true while any camera renders this object's renderer.
 */
using UnityEngine;

public class CIsVisible : MonoBehaviour
{
    public bool m_Visible = false;

    void OnBecameVisible()
    {
        m_Visible = true;
    }

    void OnBecameInvisible()
    {
        m_Visible = false;
    }
}
