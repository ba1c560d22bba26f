/*
 * Spins the object about its local Y axis at m_DegreePerSecond, independent of frame rate.
 */
using UnityEngine;

public class CRotateY : MonoBehaviour
{
    public float m_DegreePerSecond = 0f;

    void Update()
    {
        var Euler = transform.localEulerAngles;
        Euler.y += m_DegreePerSecond * Time.deltaTime;
        transform.localEulerAngles = Euler;
    }
}
