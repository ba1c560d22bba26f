/*
 * Merges a list of mesh pieces, each with its own transform, into one Unity mesh. Without a
 * material list, Combine hands every entry to Unity's CombineMeshes. With a material list, it
 * bakes the positions, normals, tangents, UVs and colors of each sub-mesh-0 entry into shared
 * arrays in list order. It then builds one sub-mesh per material from the triangles of every entry
 * whose materials match. The copy helpers share a running offset passed by ref, so each pass over
 * the list must visit the same entries in the same order to keep vertex ranges aligned across
 * channels and with the triangle offsets.
 */
using UnityEngine;

public class CMeshCombineUtility
{
    /// <summary>
    /// One piece to merge: a source mesh, which of its sub-meshes to use, the matrix placing it in
    /// the combined mesh's space, whether its triangle winding must be reversed, and its materials
    /// indexed by sub-mesh.
    /// </summary>
    public class MeshInstance : CChainElement
    {
        public Mesh     mesh;
        public int      subMeshIndex;
        public Matrix4x4 transform;
        public bool     ScaleInvert;
        public Material[] SharedMaterials;

        public MeshInstance()
        {
        }

        /// <summary>
        /// Shallow copy: the mesh and the SharedMaterials array are shared by reference with
        /// Source, so changing an element of that array affects both instances.
        /// </summary>
        public MeshInstance(MeshInstance Source)
        {
            mesh = Source.mesh;
            subMeshIndex = Source.subMeshIndex;
            transform = Source.transform;
            ScaleInvert = Source.ScaleInvert;
            SharedMaterials = Source.SharedMaterials;
        }

    }

    /// <summary>
    /// Every element of combines is read as a MeshInstance. Name is only used in the warning and as
    /// the name of the mesh built by the material path.
    /// </summary>
    public static Mesh Combine(CChainList combines, string Name = "Mesh", Material[] AllMaterial = null)
    {
        if (AllMaterial == null)
        {
            Mesh combinedMeshUnity = new Mesh();
            // Sized from combines.Count, so that count must equal the number of elements the loop
            // below visits.
            CombineInstance[] combineInstances = new CombineInstance[combines.Count];
            uint TotalCount = 0;
            int i = 0;
            foreach (MeshInstance combine in combines)
            {
                // An extra material past the last submesh draws the last submesh again.
                int Sub = Mathf.Min(combine.subMeshIndex, combine.mesh.subMeshCount - 1);
                // The index total only decides whether to warn below. Every entry must have a mesh
                // here, since combine.mesh is read directly.
                TotalCount += combine.mesh.GetIndexCount(Sub);
                combineInstances[i].mesh = combine.mesh;
                combineInstances[i].subMeshIndex = Sub;
                combineInstances[i].transform = combine.transform;
                i++;
            }

            // 65536 is 2^16. The combine still goes ahead after the warning, e.g. 40000 + 30000
            // indexes logs 70000 and continues.
            if (TotalCount >= 65536)
            {
                Debug.LogWarningFormat("Warning: Too many Indexes when combining to mesh {0} = {1}\n",
                    Name, TotalCount);
            }
            // Unity applies each transform itself and, with its default arguments, merges all
            // selected sub-meshes into a single sub-mesh.
            combinedMeshUnity.CombineMeshes(combineInstances);
            return combinedMeshUnity;
        }

        bool SingleMaterial = AllMaterial == null;
        // Only entries with subMeshIndex 0 contribute vertices, so a mesh listed once per sub-mesh
        // is copied once; e.g. entries for sub-meshes 0 and 1 of a 24-vertex mesh give vertexcount
        // 24.
        int vertexcount=0; // We need to know the number of vertices before copying sub-mesh0 only
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null && combine.subMeshIndex == 0)
            {
                vertexcount += combine.mesh.vertexCount;
            }
        }
        // Shared by ref across the copy helpers and reset to 0 before each channel, so every
        // channel starts filling at slot 0.
        int Offset; // can't use 'out' in callbacks !

        Vector3[] vertices=new Vector3[vertexcount];
        Vector3[] normals = new Vector3[vertexcount];
        Vector4[] tangents = new Vector4[vertexcount];
        Vector2[] uv = new Vector2[vertexcount];
        Vector2[] uv2 = new Vector2[vertexcount];
        Color[] colors = new Color[vertexcount];

        // Each entry's vertices land at [Offset, Offset + vertexCount), and the triangle pass
        // later adds the same running VertexOffset to its indexes.
        Offset = 0;
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)      
            {
                if (combine.subMeshIndex == 0||SingleMaterial) 
                Copy(combine.mesh.vertexCount, combine.mesh.vertices, vertices, ref Offset, combine.transform);
            }
        }
        // Confirms the copy pass visited exactly the entries counted above.
        CAssert.Check(Offset == vertexcount);

        Offset = 0;
        // Normals use the inverse transpose so they stay perpendicular to surfaces under
        // non-uniform scale; e.g. scale (2,1,1) halves a normal's x part before it is
        // renormalised.
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)  
            {
                if (combine.subMeshIndex == 0 || SingleMaterial)
                CopyNormal(combine.mesh.vertexCount, combine.mesh.normals, normals, ref Offset, combine.transform.inverse.transpose);
            }
        }
        CAssert.Check(Offset == vertexcount);

        Offset = 0;
        // Tangents receive the same inverse-transpose matrix as normals, and CopyTangents keeps
        // their w unchanged.
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)    
            {
                if (combine.subMeshIndex == 0 || SingleMaterial)
                CopyTangents(combine.mesh.vertexCount, combine.mesh.tangents, tangents, ref Offset, combine.transform.inverse.transpose);
            }
        }
        CAssert.Check(Offset == vertexcount);

        Offset = 0;
        // UVs are copied untransformed. A mesh lacking uv or uv2 leaves its slots at (0,0),
        // because the helper loops over the source length but still advances Offset by
        // vertexCount.
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)            
            {
                if (combine.subMeshIndex == 0 || SingleMaterial)
                Copy(combine.mesh.vertexCount, combine.mesh.uv, uv, ref Offset);
            }
        }

        Offset = 0;
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)
            {
                if (combine.subMeshIndex == 0 || SingleMaterial)
                Copy(combine.mesh.vertexCount, combine.mesh.uv2, uv2, ref Offset);
            }
        }
        CAssert.Check(Offset == vertexcount);

        Offset = 0;
        // A mesh without vertex colors leaves its range at the default Color, with all components
        // 0.
        foreach (MeshInstance combine in combines)
        {
            if (combine.mesh != null)
            {
                if (combine.subMeshIndex == 0 || SingleMaterial)
                CopyColors(combine.mesh.vertexCount, combine.mesh.colors, colors, ref Offset);
            }
        }
        CAssert.Check(Offset == vertexcount);

        // All vertex channels are assigned together here; triangle lists are attached per sub-mesh
        // below.
        Mesh combinedMesh = new Mesh()
        {
            name = "Combined." + Name,
            vertices = vertices,
            normals = normals,
            colors = colors,
            uv = uv,
            uv2 = uv2,
            tangents = tangents,
        };

        if (AllMaterial != null)
        {
            // Sub advances in step with i, so sub-mesh i of the result holds the triangles drawn
            // with AllMaterial[i].
            int Sub = 0;
            combinedMesh.subMeshCount = AllMaterial.Length;
            for (int i = 0; i < AllMaterial.Length; i++)
            {
                int[] combinedMeshTriangles = null;
                Material material = AllMaterial[i];
                // The count pass only sums index counts, so the array can be allocated at its
                // exact size before the fill pass repeats the same walk.
                for (int f=0; f<2; f++) // Pass 0 : Create Triangle table, pass 1: Fill it
                {
                    // Both counters restart each pass. VertexOffset reproduces the ranges laid out
                    // by the copy loops because it skips the same entries in the same order.
                    int TriangleIndex = 0, VertexOffset = 0;
                    foreach (MeshInstance combine in combines)
                    {
                        if (combine.mesh != null && combine.subMeshIndex == 0)
                        {
                            // The warning is logged only on the count pass, so it appears once per
                            // material rather than twice.
                            var SharedMaterials = combine.SharedMaterials;
                            if (SharedMaterials == null)
                            {
                                if (f == 0)
                                {
                                    Debug.LogWarningFormat("Mesh {0} doesn't have a material list ?!", combine.mesh.name);
                                }
                            }
                            else
                            {
                                // SharedMaterials is indexed by sub-mesh; an extra material past the
                                // last submesh draws the last submesh again.
                                for (int j = 0; j < SharedMaterials.Length; j++)
                                {
                                    // A material appearing at several indexes of SharedMaterials
                                    // adds the triangles of each matching sub-mesh.
                                    if (SharedMaterials[j] == material)
                                    {
                                        int SubIndex = Mathf.Min(j, combine.mesh.subMeshCount - 1);
                                        // Count is in indexes, three per triangle.
                                        int Count = combine.mesh.GetTriangles(SubIndex).Length;
                                        if (f == 0) TriangleIndex += Count; else
                                        {
                                            int[] triangles = combine.mesh.GetTriangles(SubIndex);
                                            // Swapping the last two indexes of each triangle
                                            // reverses its winding; e.g. (0,1,2) at VertexOffset
                                            // 10 becomes (10,12,11).
                                            if (combine.ScaleInvert)
                                            {
                                                for (int k = 0; k < triangles.Length; k += 3)
                                                {
                                                    combinedMeshTriangles[TriangleIndex++] = triangles[k] + VertexOffset;
                                                    combinedMeshTriangles[TriangleIndex++] = triangles[k + 2] + VertexOffset;
                                                    combinedMeshTriangles[TriangleIndex++] = triangles[k + 1] + VertexOffset;
                                                }
                                            }
                                            else
                                            {
                                                // Indexes are shifted by VertexOffset, the start of
                                                // this entry's range in the combined vertex arrays.
                                                for (int k = 0; k < triangles.Length; k++)
                                                {
                                                    combinedMeshTriangles[TriangleIndex++] = triangles[k] + VertexOffset;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            // This runs even when no sub-mesh matched (or the entry has no
                            // materials), because the vertices were copied regardless of material.
                            VertexOffset += combine.mesh.vertexCount;
                        }
                    }
                    // Every sub-mesh-0 entry advanced VertexOffset, so the sum must equal the
                    // vertex count copied earlier.
                    CAssert.Check(VertexOffset == vertexcount);
                    if (f == 0)
                    {
                        // A material used by no entry yields an empty array and so an empty
                        // sub-mesh.
                        combinedMeshTriangles = new int[TriangleIndex];
                    }
                    else
                    {
                        CAssert.Check(TriangleIndex == combinedMeshTriangles.Length);
                        // The third argument is calculateBounds, so bounds are computed once,
                        // after the last sub-mesh is set.
                        combinedMesh.SetTriangles(combinedMeshTriangles, Sub++, i == AllMaterial.Length - 1);
                    }
                }
            }
        }
        return combinedMesh;
    }

    /// <summary>
    /// Positions are transformed as points, with translation applied. Offset advances by
    /// vertexcount rather than src.Length, which keeps later entries aligned when a source array is
    /// shorter.
    /// </summary>
    private static void Copy(int vertexcount, Vector3[] src, Vector3[] dst,
            ref int offset, Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = transform.MultiplyPoint(src[i]);
        }
        offset += vertexcount;
    }

    /// <summary>
    /// MultiplyVector ignores translation. The result is renormalised because the inverse transpose
    /// can change a vector's length.
    /// </summary>
    private static void CopyNormal(int vertexcount, Vector3[] src, Vector3[] dst,
            ref int offset, Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = transform.MultiplyVector(src[i]).normalized;
        }
        offset += vertexcount;
    }

    private static void Copy(int vertexcount, Vector2[] src, Vector2[] dst, ref int offset)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = src[i];
        }
        offset += vertexcount;
    }

    private static void CopyColors(int vertexcount, Color[] src, Color[] dst, ref int offset)
    {
        for (int i = 0; i < src.Length; i++)
        {
            dst[i + offset] = src[i];
        }
        offset += vertexcount;
    }

    /// <summary>
    /// Only xyz is transformed and renormalised; w, the handedness sign of a Unity tangent, is
    /// copied as is.
    /// </summary>
    private static void CopyTangents(int vertexcount, Vector4[] src, Vector4[] dst,
            ref int offset, Matrix4x4 transform)
    {
        for (int i = 0; i < src.Length; i++)
        {
            Vector4 p = src[i];
			Vector3 v = new Vector3(p.x, p.y, p.z);

            v = transform.MultiplyVector(v).normalized;
            dst[i + offset] = new Vector4(v.x, v.y, v.z, p.w);
        }
        offset += vertexcount;
    }
}
