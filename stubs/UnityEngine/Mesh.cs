// Stand-in for Unity's meshes and their components (Mesh, MeshFilter, Renderer, SkinnedMeshRenderer, Collider): arrays are stored, bounds/tangents/combine/bake computed.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        List<int[]> m_Indices = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        class CShape { public string m_Name; public List<float> m_Weight = new List<float>(); public List<Vector3[][]> m_Frame = new List<Vector3[][]>(); }
        List<CShape> m_Shapes = new List<CShape>();

        static Vector3 Min3(Vector3 A, Vector3 B) { return new Vector3(Mathf.Min(A.x, B.x), Mathf.Min(A.y, B.y), Mathf.Min(A.z, B.z)); }
        static Vector3 Max3(Vector3 A, Vector3 B) { return new Vector3(Mathf.Max(A.x, B.x), Mathf.Max(A.y, B.y), Mathf.Max(A.z, B.z)); }
        static T[] Dup<T>(T[] A) { return A == null ? new T[0] : (T[])A.Clone(); }

        public Vector3[] vertices { get { return Dup(m_Vertices); } set { m_Vertices = Dup(value); RecalculateBounds(); } }
        /// <summary>
        /// This stub stores normals of any length. Unity logs an error and rejects normals,
        /// tangents, uv or colors whose length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get { return Dup(m_Normals); } set { m_Normals = Dup(value); } }
        public Vector4[] tangents { get { return Dup(m_Tangents); } set { m_Tangents = Dup(value); } }
        public Vector2[] uv { get { return Dup(m_Uv); } set { m_Uv = Dup(value); } }
        public Vector2[] uv2 { get { return Dup(m_Uv2); } set { m_Uv2 = Dup(value); } }
        public Color[] colors { get { return Dup(m_Colors); } set { m_Colors = Dup(value); } }
        public BoneWeight[] boneWeights { get { return Dup(m_BoneWeights); } set { m_BoneWeights = Dup(value); } }
        public Matrix4x4[] bindposes { get { return Dup(m_Bindposes); } set { m_Bindposes = Dup(value); } }
        public IndexFormat indexFormat { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return m_Indices.Count; }
            set
            {
                while (m_Indices.Count > Math.Max(0, value)) { m_Indices.RemoveAt(m_Indices.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
                while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
            }
        }

        public int[] triangles
        {
            get { List<int> All = new List<int>(); for (int i = 0; i < m_Indices.Count; i++) if (m_Topology[i] == MeshTopology.Triangles) All.AddRange(m_Indices[i]); return All.ToArray(); }
            set { subMeshCount = 1; SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public void SetTriangles(int[] Triangles, int Submesh, bool CalculateBounds = true) { SetIndices(Triangles, MeshTopology.Triangles, Submesh, CalculateBounds); }
        /// <summary>
        /// This stub does not check the indices. Unity logs an error and rejects a triangle list
        /// whose length is not a multiple of 3, or that holds an index outside the vertex range.
        /// </summary>
        public void SetIndices(int[] Indices, MeshTopology Topology, int Submesh, bool CalculateBounds = true)
        {
            if (Submesh < 0 || Submesh >= m_Indices.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            m_Indices[Submesh] = Dup(Indices);
            m_Topology[Submesh] = Topology;
            if (CalculateBounds) RecalculateBounds();
        }
        public int[] GetIndices(int Submesh) { return Dup(m_Indices[Submesh]); }
        public int[] GetTriangles(int Submesh) { return m_Topology[Submesh] == MeshTopology.Triangles ? Dup(m_Indices[Submesh]) : new int[0]; }
        public uint GetIndexCount(int Submesh) { return (uint)m_Indices[Submesh].Length; }
        public MeshTopology GetTopology(int Submesh) { return m_Topology[Submesh]; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 Min = m_Vertices[0], Max = m_Vertices[0];
            foreach (Vector3 V in m_Vertices) { Min = Min3(Min, V); Max = Max3(Max, V); }
            bounds = new Bounds((Min + Max) * 0.5f, Max - Min);
        }

        /// <summary>Per-vertex tangents from the triangles' uv directions, orthogonalised against the normals; w = handedness.</summary>
        public void RecalculateTangents()
        {
            int N = m_Vertices.Length;
            Vector3[] Tan = new Vector3[N], Bit = new Vector3[N];
            int[] T = triangles;
            if (m_Uv.Length == N)
                for (int i = 0; i + 2 < T.Length; i += 3)
                {
                    int A = T[i], B = T[i + 1], C = T[i + 2];
                    Vector3 E1 = m_Vertices[B] - m_Vertices[A], E2 = m_Vertices[C] - m_Vertices[A];
                    Vector2 U1 = m_Uv[B] - m_Uv[A], U2 = m_Uv[C] - m_Uv[A];
                    float D = U1.x * U2.y - U2.x * U1.y;
                    if (Mathf.Abs(D) < 1e-12f) continue;
                    Vector3 S = (E1 * U2.y - E2 * U1.y) / D, R = (E2 * U1.x - E1 * U2.x) / D;
                    Tan[A] += S; Tan[B] += S; Tan[C] += S; Bit[A] += R; Bit[B] += R; Bit[C] += R;
                }
            m_Tangents = new Vector4[N];
            for (int i = 0; i < N; i++)
            {
                Vector3 Nr = i < m_Normals.Length ? m_Normals[i] : Vector3.zero;
                Vector3 Tg = (Tan[i] - Nr * Vector3.Dot(Nr, Tan[i])).normalized;
                if (Tg == Vector3.zero) Tg = Vector3.right;
                m_Tangents[i] = new Vector4(Tg.x, Tg.y, Tg.z, Vector3.Dot(Vector3.Cross(Nr, Tg), Bit[i]) < 0f ? -1f : 1f);
            }
        }

        public int blendShapeCount { get { return m_Shapes.Count; } }
        public string GetBlendShapeName(int Shape) { return m_Shapes[Shape].m_Name; }
        public int GetBlendShapeFrameCount(int Shape) { return m_Shapes[Shape].m_Weight.Count; }
        public float GetBlendShapeFrameWeight(int Shape, int Frame) { return m_Shapes[Shape].m_Weight[Frame]; }
        public void GetBlendShapeFrameVertices(int Shape, int Frame, Vector3[] DeltaVertices, Vector3[] DeltaNormals, Vector3[] DeltaTangents)
        {
            Vector3[][] F = m_Shapes[Shape].m_Frame[Frame];
            if (DeltaVertices != null) F[0].CopyTo(DeltaVertices, 0);
            if (DeltaNormals != null) F[1].CopyTo(DeltaNormals, 0);
            if (DeltaTangents != null) F[2].CopyTo(DeltaTangents, 0);
        }
        public void AddBlendShapeFrame(string ShapeName, float FrameWeight, Vector3[] DeltaVertices, Vector3[] DeltaNormals, Vector3[] DeltaTangents)
        {
            CShape S = m_Shapes.Find(x => x.m_Name == ShapeName);
            if (S == null) m_Shapes.Add(S = new CShape { m_Name = ShapeName });
            int N = m_Vertices.Length;
            S.m_Weight.Add(FrameWeight);
            // This stub stores frame weights in any order. Unity logs an error when a frame's
            // weight is not greater than the previous frame's weight of the same shape.
            S.m_Frame.Add(new[] { Fill(DeltaVertices, N), Fill(DeltaNormals, N), Fill(DeltaTangents, N) });
        }
        static Vector3[] Fill(Vector3[] A, int N) { Vector3[] R = new Vector3[N]; if (A != null) Array.Copy(A, R, Math.Min(N, A.Length)); return R; }

        /// <summary>Every instance's whole vertex streams (through its matrix) and its submesh's indices, offset.</summary>
        public void CombineMeshes(CombineInstance[] Combine, bool MergeSubMeshes = true, bool UseMatrices = true)
        {
            List<Vector3> V = new List<Vector3>(), Nr = new List<Vector3>();
            List<Vector4> Tg = new List<Vector4>();
            List<Vector2> U = new List<Vector2>(), U2 = new List<Vector2>();
            List<Color> Cl = new List<Color>();
            bool HasN = false, HasT = false, HasU = false, HasU2 = false, HasC = false;
            List<int[]> Idx = new List<int[]>();
            List<MeshTopology> Top = new List<MeshTopology>();
            foreach (CombineInstance Ci in Combine)
            {
                Mesh M = Ci.mesh;
                if (M == null) continue;
                Matrix4x4 P = UseMatrices ? Ci.transform : Matrix4x4.identity, Nm = P.inverse.transpose;
                int Start = V.Count, Count = M.vertexCount;
                for (int i = 0; i < Count; i++)
                {
                    V.Add(P.MultiplyPoint3x4(M.m_Vertices[i]));
                    Nr.Add(i < M.m_Normals.Length ? Nm.MultiplyVector(M.m_Normals[i]).normalized : Vector3.zero);
                    Vector4 T = i < M.m_Tangents.Length ? M.m_Tangents[i] : default(Vector4);
                    Vector3 Td = P.MultiplyVector(new Vector3(T.x, T.y, T.z)).normalized;
                    Tg.Add(new Vector4(Td.x, Td.y, Td.z, T.w));
                    U.Add(i < M.m_Uv.Length ? M.m_Uv[i] : Vector2.zero);
                    U2.Add(i < M.m_Uv2.Length ? M.m_Uv2[i] : Vector2.zero);
                    Cl.Add(i < M.m_Colors.Length ? M.m_Colors[i] : Color.white);
                }
                HasN |= M.m_Normals.Length > 0; HasT |= M.m_Tangents.Length > 0; HasU |= M.m_Uv.Length > 0; HasU2 |= M.m_Uv2.Length > 0; HasC |= M.m_Colors.Length > 0;
                int Sub = Math.Min(Math.Max(0, Ci.subMeshIndex), M.subMeshCount - 1);
                int[] I = M.m_Indices[Sub].Clone() as int[];
                for (int i = 0; i < I.Length; i++) I[i] += Start;
                Idx.Add(I);
                Top.Add(M.m_Topology[Sub]);
            }
            m_Vertices = V.ToArray();
            m_Normals = HasN ? Nr.ToArray() : new Vector3[0];
            m_Tangents = HasT ? Tg.ToArray() : new Vector4[0];
            m_Uv = HasU ? U.ToArray() : new Vector2[0];
            m_Uv2 = HasU2 ? U2.ToArray() : new Vector2[0];
            m_Colors = HasC ? Cl.ToArray() : new Color[0];
            if (MergeSubMeshes)
            {
                List<int> All = new List<int>();
                foreach (int[] I in Idx) All.AddRange(I);
                m_Indices = new List<int[]> { All.ToArray() };
                m_Topology = new List<MeshTopology> { Top.Count > 0 ? Top[0] : MeshTopology.Triangles };
            }
            else
            {
                m_Indices = Idx.Count > 0 ? Idx : new List<int[]> { new int[0] };
                m_Topology = Top.Count > 0 ? Top : new List<MeshTopology> { MeshTopology.Triangles };
            }
            RecalculateBounds();
        }

        /// <summary>The axis-aligned box around the 8 corners of bounds through World.</summary>
        internal Bounds WorldBounds(Matrix4x4 World)
        {
            Vector3 C = bounds.center, E = bounds.extents, Min = Vector3.zero, Max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 P = World.MultiplyPoint3x4(C + new Vector3((i & 1) != 0 ? E.x : -E.x, (i & 2) != 0 ? E.y : -E.y, (i & 4) != 0 ? E.z : -E.z));
                Min = i == 0 ? P : Min3(Min, P);
                Max = i == 0 ? P : Max3(Max, P);
            }
            return new Bounds((Min + Max) * 0.5f, Max - Min);
        }

        internal Mesh Copy(string Name)
        {
            // The arrays are replaced on each set, never written in place, so the copy can share them.
            Mesh M = new Mesh { m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents, m_Uv = m_Uv, m_Uv2 = m_Uv2, m_Colors = m_Colors, m_BoneWeights = m_BoneWeights, m_Bindposes = m_Bindposes, bounds = bounds, name = Name };
            M.m_Indices = new List<int[]>(m_Indices);
            M.m_Topology = new List<MeshTopology>(m_Topology);
            foreach (CShape S in m_Shapes) M.m_Shapes.Add(new CShape { m_Name = S.m_Name, m_Weight = new List<float>(S.m_Weight), m_Frame = new List<Vector3[][]>(S.m_Frame) });
            return M;
        }

        /// <summary>Linear blend skinning: Σ weight × (Bone × bindpose), into the renderer's local space.</summary>
        internal void Bake(Mesh Dest, Transform[] Bones, Matrix4x4 WorldToLocal)
        {
            Vector3[] V = Dup(m_Vertices), Nr = Dup(m_Normals);
            if (Bones != null && Bones.Length > 0 && m_BoneWeights.Length == V.Length)
            {
                Matrix4x4[] Skin = new Matrix4x4[Bones.Length];
                for (int b = 0; b < Bones.Length; b++)
                    Skin[b] = Bones[b] == null || b >= m_Bindposes.Length ? Matrix4x4.identity : WorldToLocal * Bones[b].localToWorldMatrix * m_Bindposes[b];
                for (int i = 0; i < V.Length; i++)
                {
                    BoneWeight W = m_BoneWeights[i];
                    int[] B = { W.boneIndex0, W.boneIndex1, W.boneIndex2, W.boneIndex3 };
                    float[] F = { W.weight0, W.weight1, W.weight2, W.weight3 };
                    Vector3 P = Vector3.zero, N = Vector3.zero;
                    for (int k = 0; k < 4; k++)
                    {
                        if (F[k] == 0f || B[k] < 0 || B[k] >= Skin.Length) continue;
                        P += Skin[B[k]].MultiplyPoint3x4(m_Vertices[i]) * F[k];
                        if (i < Nr.Length) N += Skin[B[k]].MultiplyVector(m_Normals[i]) * F[k];
                    }
                    V[i] = P;
                    if (i < Nr.Length) Nr[i] = N.normalized;
                }
            }
            Dest.m_Vertices = V;
            Dest.m_Normals = Nr;
            // This stub copies the tangents unskinned. Unity's BakeMesh transforms them with the
            // bones, as it does the normals.
            Dest.m_Tangents = Dup(m_Tangents);
            Dest.m_Uv = Dup(m_Uv);
            Dest.m_Uv2 = Dup(m_Uv2);
            Dest.m_Colors = Dup(m_Colors);
            Dest.m_Indices = new List<int[]>(m_Indices);
            Dest.m_Topology = new List<MeshTopology>(m_Topology);
            Dest.RecalculateBounds();
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        public bool enabled = true;
        public bool isVisible { get; internal set; }      // set by the player loop's camera pass
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        // World box of the mesh drawn (the filter's, or the skinned renderer's shared mesh).
        public Bounds bounds
        {
            get
            {
                MeshFilter F = GetComponent<MeshFilter>();
                Mesh M = this is SkinnedMeshRenderer S ? S.sharedMesh : F != null ? F.sharedMesh : null;
                return M == null ? new Bounds(transform.position, Vector3.zero) : M.WorldBounds(transform.localToWorldMatrix);
            }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; } }

        // Like Unity, reading material(s) gives this renderer its own copies once.
        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    Material[] Own = new Material[m_Materials.Length];
                    for (int i = 0; i < Own.Length; i++) Own[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    m_Materials = Own;
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; m_Instanced = true; }
        }
        public Material material { get { Material[] M = materials; return M.Length > 0 ? M[0] : null; } set { materials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        // Like Unity, reading mesh gives this filter its own copy once.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null) m_Mesh = m_Mesh.Copy(m_Mesh.name + " Instance");
                m_Instanced = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public void BakeMesh(Mesh Dest) { if (sharedMesh != null) sharedMesh.Bake(Dest, bones, transform.worldToLocalMatrix); }
    }

    public class Collider : Component
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Vector3 ClosestPoint(Vector3 Position)
        {
            Bounds B = bounds;
            Vector3 Min = B.min, Max = B.max;
            return new Vector3(Mathf.Clamp(Position.x, Min.x, Max.x), Mathf.Clamp(Position.y, Min.y, Max.y), Mathf.Clamp(Position.z, Min.z, Max.z));
        }
    }

    /// <summary>ClosestPoint works on the world box of the mesh (no exact mesh query).</summary>
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        bool m_MeshSet;
        public Mesh sharedMesh
        {
            get { if (!m_MeshSet) { MeshFilter F = GetComponent<MeshFilter>(); return F != null ? F.sharedMesh : null; } return m_Mesh; }
            set { m_Mesh = value; m_MeshSet = true; }
        }
        public override Bounds bounds { get { Mesh M = sharedMesh; return M == null ? base.bounds : M.WorldBounds(transform.localToWorldMatrix); } }
    }
}
