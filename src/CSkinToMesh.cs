/*
 * Bakes the first SkinnedMeshRenderer found in the children into a static mesh and saves it as an
 * asset. Before saving, it can apply a rotation, translation and scale to the baked vertices,
 * normals and tangents. Each of these values is copied from the local transform when its auto flag
 * is set, and otherwise keeps the value set by hand.
 */
using UnityEngine;

public class CSkinToMesh : MonoBehaviour
{
	public bool m_AutoRotation = true;
	public Vector3 m_Rotation;
	public bool m_AutoTranslation = true;
	public Vector3 m_Translation;
	public bool m_AutoScaling = true;
	public Vector3 m_Scaling = Vector3.one;

	[ContextMenu("Save as Mesh")][EditorButton]
	public void SaveAsMesh()
	{
		var Base = GetComponentInChildren<SkinnedMeshRenderer>();
		if (Base != null)
		{
			var Mesh = new Mesh();
			Base.BakeMesh(Mesh);
			if (m_AutoRotation)
				m_Rotation = transform.localEulerAngles;
			if (m_AutoTranslation)
				m_Translation = transform.localPosition;
			if (m_AutoScaling)
				m_Scaling = transform.localScale;
			// The transform step is skipped for identity values, meaning zero rotation, zero
			// translation and a scale of (1,1,1).
			if ((m_Rotation.x != 0) || (m_Rotation.y != 0) || (m_Rotation.z != 0) ||
				(m_Translation.x != 0) || (m_Translation.y != 0) || (m_Translation.z != 0) ||
				(m_Scaling.x != 1) || (m_Scaling.y != 1) || (m_Scaling.z != 1))
			{
				var vertices = Mesh.vertices;
				var normals = Mesh.normals;
				var tangents = Mesh.tangents;
				var matrix = Matrix4x4.TRS(m_Translation, Quaternion.Euler(m_Rotation), m_Scaling);
				var normalMatrix = matrix.inverse.transpose;
				// A negative determinant, for example from scale (-1,1,1), mirrors the mesh, so
				// each tangent's w sign is flipped to keep the bitangent pointing the right way.
				float handedness = matrix.determinant < 0 ? -1f : 1f;
				for (int i = 0; i < vertices.Length; i++)
				{
					vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
					// Normals use the inverse transpose so they stay perpendicular under non-uniform scale.
					normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized;
					// Meshes can have fewer tangents than vertices, or none at all.
					if (i < tangents.Length)
					{
						Vector3 t = matrix.MultiplyVector(tangents[i]).normalized;
						tangents[i] = new Vector4(t.x, t.y, t.z, tangents[i].w * handedness);
					}
				}
				Mesh.vertices = vertices;
				Mesh.normals = normals;
				Mesh.tangents = tangents;
			}
			CCombineChildren.SaveAsset(Mesh, null, "asset");
		}
		else Debug.LogError("Can't find any SkinnedMeshRenderer in Children !");
	}
}
