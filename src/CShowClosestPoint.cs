/*
 * Draws m_Location as a solid gizmo sphere and the nearest point on this object's collider as a
 * wire one. That point is stored in m_ClosestPoint.
 */
using UnityEngine;

public class CShowClosestPoint : MonoBehaviour
{
    public Vector3 m_Location;
    public Vector3 m_ClosestPoint;

    public void OnDrawGizmos()
    {
        Collider Col = GetComponent<Collider>();
        if (!Col)
            return;

        m_ClosestPoint = Col.ClosestPoint(m_Location);

        Gizmos.DrawSphere(m_Location, .1f);
        Gizmos.DrawWireSphere(m_ClosestPoint, .1f);
    }
}
