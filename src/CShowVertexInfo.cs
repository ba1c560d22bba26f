/*
 * Holds an alternate mesh, gizmo normal length and show distance.
 */
using UnityEngine;

public class CShowVertexInfo : MonoBehaviour
{
	public Mesh m_AltMesh;
	public float m_GizmoNormalLength = 0.03f;
	public float m_ShowDistance = 0.25f;
}
