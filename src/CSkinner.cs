/*
 * Holds a source object, a save path, a base mesh and two thresholds. It also provides CopyMesh,
 * which builds a new Mesh from another mesh's vertex data, bone weights, bind poses, indices and
 * blend shapes.
 */
using UnityEngine;

public class CSkinner : MonoBehaviour
{
	public GameObject m_Source;
	public string m_SaveMeshPath;
	public Mesh m_BaseMesh;

	public float m_WarningDistance = 0.2f;
	public float m_NormalDotScale = 0.2f;

	public static Mesh CopyMesh(Mesh Source, int[] NewIndices = null, bool CopyBlendShapes = true)
	{
		// The object initializer runs in order, so indexFormat is set before vertices and meshes
		// with over 65535 vertices get 32-bit indices.
		var m = new Mesh()
		{
			indexFormat = Source.indexFormat,
			vertices = Source.vertices,
			boneWeights = Source.boneWeights,
			uv = Source.uv,
			tangents = Source.tangents,
			normals = Source.normals,
			bindposes = Source.bindposes,
			subMeshCount = Source.subMeshCount,
			name = Source.name + " [Copy]"
		};
		// With NewIndices, only submesh 0 is filled, using submesh 0's topology, and any other
		// submeshes stay empty.
		if (NewIndices != null) m.SetIndices(NewIndices, Source.GetTopology(0), 0);
		else for (int i = 0; i < Source.subMeshCount; i++)
			{ m.SetIndices(Source.GetTriangles(i), Source.GetTopology(i), i); }
		if ((CopyBlendShapes) && (Source.blendShapeCount > 0))
		{
			// Buffers sized to the vertex count are reused for every frame of every shape.
			var Vertices = new Vector3[Source.vertexCount];
			var Normals = new Vector3[Source.vertexCount];
			var Tangents = new Vector3[Source.vertexCount];
			for (int i = 0; i < Source.blendShapeCount; i++)
			{
				var Name = Source.GetBlendShapeName(i);
				var c = Source.GetBlendShapeFrameCount(i);
				// Frames are added in source order, so each shape keeps its frame weights in the
				// same sequence.
				for (int j = 0; j < c; j++)
				{
					var Weight = Source.GetBlendShapeFrameWeight(i, j);
					Source.GetBlendShapeFrameVertices(i, j, Vertices, Normals, Tangents);
					m.AddBlendShapeFrame(Name, Weight, Vertices, Normals, Tangents);
				}
			}
		}
		return m;
	}
}
