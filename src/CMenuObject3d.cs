using UnityEngine;

// This class is attached to scene objects, it allow to disable them when not visible
public class CMenuObject3d : MonoBehaviour
{
    public bool m_Visible = false;

    public bool SetVisible()
    {
        m_Visible = true;

        // return true if object was disabled before this call
        if (!enabled)
        {
            enabled = true;
            gameObject.SetActive(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// SetVisible must be called every frame. A frame without it deactivates the object until
    /// SetVisible re-enables it.
    /// </summary>
    public void Update()
    {
        if (m_Visible)  // reset for next frame
            m_Visible = false;
        else
        {
            gameObject.SetActive(false);
            enabled = false;
        }
    }
}
