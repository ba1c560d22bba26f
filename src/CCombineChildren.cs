/*
 * Merges the meshes found under a GameObject into fewer meshes grouped by material. Combine
 * gathers every descendant MeshFilter except the object's own, turns each material slot of each
 * enabled renderer into a MeshInstance placed in the root's local space, and files it in a
 * per-material CChainList. With several materials and fewer than 65536 summed vertices it builds
 * one multi-submesh mesh on the root; with one material it builds a single mesh on the root;
 * otherwise it adds one child object per material. The source objects are then deactivated or
 * destroyed. A run is started from Start, optionally after a number of frames, or from the context
 * menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This script automatically combines the meshes of the child objects of the specified object. 
/// However they will only be combined, if the children also have a MeshFilter and a MeshRenderer attached.
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
public class CCombineChildren : MonoBehaviour {
    /// <summary>
    /// Number of frames Start waits before combining; 0 combines inside Start itself.
    /// </summary>
    public int frameToWait = 0;

    public bool combineOnStart;
    public bool destroyAfterOptimized = false;
    public bool addMeshCollider = false;
    public bool m_ReceiveShadow = true;
    public UnityEngine.Rendering.ShadowCastingMode m_CastShadow = UnityEngine.Rendering.ShadowCastingMode.On;
		public bool keepLayer = true;
    public bool m_AddInactiveChildren = true;
    public UnityEngine.Rendering.LightProbeUsage m_LightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
    public bool m_GenerateLightmappingUVs = false;
    public string m_SaveMeshPath;
    public string m_SaveMaterialPath;
    public string m_SaveTexturePath;
    public bool m_DesactivateCombinedGameObject = true;

    // Use this for initialization
    void Start() {
        if (combineOnStart)
        {
            if (frameToWait == 0)
            {
                Combine();
            }
            else
            {
                StartCoroutine(CombineLate());
            }
        }
        else {
            // CallCombineOnAllChilds checks this enabled flag to pick which component runs the
            // combine.
            this.enabled = false;
        }
    }

    IEnumerator CombineLate()
    {
        for (int i = 0; i < frameToWait; ++i)
        {
            // Each yield resumes on the next frame, so with frameToWait 3 Combine runs three
            // frames after Start.
            yield return 0;
        }
        Combine();
    }

    GameObject[] GetAllGameObjectChildren(bool IncludeParent = false)
    {
        // Holds only direct children, plus one extra last slot for this object when IncludeParent
        // is set.
        GameObject[] GOs = new GameObject[transform.childCount + (IncludeParent ? 1 : 0)];
        for (int i = 0; i < transform.childCount; ++i)
        {
            GOs[i] = transform.GetChild(i).gameObject;
        }
        if (IncludeParent) GOs[transform.childCount] = gameObject;

        return GOs;
    }

    [ContextMenu("Combine Now on Children")] [EditorButton]
    public void CallCombineOnAllChilds()
    {
        GameObject[] AllChilds = GetAllGameObjectChildren();

        for (int i = 0, iMax = AllChilds.Length; i < iMax; ++i)
        {
            GameObject Child = AllChilds[i];
            if (Child != gameObject)
            {
                CCombineChildren Cc = gameObject.GetComponent<CCombineChildren>();
                if (Cc != null && Cc.enabled)
                {
                    Cc.Combine(Child, true);
                }
                else
                {
                    Combine(Child, true);
                }
            }
        }

        // Clearing both keeps Start from combining the children a second time.
        combineOnStart = enabled = false;
    }

    [ContextMenu("Combine Now")] [EditorButton]
    public void Combine()
    {
        Combine(gameObject, false);
    }

    void Combine(GameObject Obj, bool InBatch)
    {
        // The result includes Obj's own MeshFilter, which both loops below skip by comparing
        // gameObject.
        MeshFilter[] AllMeshFilters = Obj.GetComponentsInChildren<MeshFilter>(m_AddInactiveChildren);
        // Indexed in step with AllMeshFilters; the slot for Obj's own filter stays null.
        Renderer[] AllRenderer = new Renderer[AllMeshFilters.Length];

        int NumValidChilds = 0;
        for (int i = 0; i < AllMeshFilters.Length; ++i)
        {
            MeshFilter mf = AllMeshFilters[ i];
            if (mf.gameObject == Obj) continue;

            Renderer r = AllRenderer[i] = AllMeshFilters[i].GetComponent<Renderer>();
            if (r == null || !r.enabled) continue;

            ++NumValidChilds;
        }

        // With no enabled child renderer, Obj's own renderer and filter are removed, so no merged
        // mesh is left behind. Destroy is used in play mode and DestroyImmediate in the editor.
        if (NumValidChilds == 0)
        {
            Renderer r = Obj.GetComponent<Renderer>();
            if (r != null) { if (Application.isPlaying) Destroy(r); else DestroyImmediate(r); }
            MeshFilter mf = Obj.GetComponent<MeshFilter>();
            if (mf != null) { if (Application.isPlaying) Destroy(mf); else DestroyImmediate(mf); }
            return;
        }

        // Multiplied below by each child's localToWorld, this gives a child-to-root matrix, so
        // merged vertices are expressed in Obj's space and render in place under Obj's transform.
        Matrix4x4 myTransform = Obj.transform.worldToLocalMatrix;
        // Keyed by Material reference: renderers sharing one material land in one chain, and the
        // number of keys decides the output layout below.
        Dictionary<Material, CChainList> hash = new Dictionary<Material, CChainList>();


        // Sums vertex counts, which the test below compares against 65536.
        int NumTris = 0;
        List<GameObject> ToDestroy = new List<GameObject>();

        for (int i = 0; i < AllMeshFilters.Length; i++)
        {
            MeshFilter meshFilter = AllMeshFilters[i];
            CMeshCombineUtility.MeshInstance combine = new CMeshCombineUtility.MeshInstance();
            if (meshFilter.gameObject == Obj) continue;

            Renderer MyRenderer = AllRenderer[i] ;
            // A disabled renderer has its object deactivated and takes no part in the merge.
            if (MyRenderer != null && !MyRenderer.enabled)
            {
                meshFilter.gameObject.SetActive(false);
                continue;
            }

            combine.mesh = meshFilter.sharedMesh;

            if (MyRenderer != null && combine.mesh != null)
            {
                NumTris += combine.mesh.vertexCount;
                combine.transform = myTransform * meshFilter.transform.localToWorldMatrix;
                Vector3 Scale = meshFilter.transform.localScale;
                // A negative product of the local scale axes means a mirrored object, e.g. (-1, 1,
                // 1) gives -1, so the instance is flagged to have its winding handled.
                combine.ScaleInvert = Scale.x * Scale.y * Scale.z < 0;
                Material[] materials = combine.SharedMaterials = MyRenderer.sharedMaterials;

                for (int m = 0; m < materials.Length; m++)
                {
                    if (m > 0) //on split le mesh en autant de sous mesh qu'il y a de matériaux
                        combine = new CMeshCombineUtility.MeshInstance(combine);

                    // A renderer with more materials than submeshes draws its last submesh again
                    // with each extra one; the combiner clamps the index where it reads the mesh,
                    // so only the first instance (index 0) brings the vertices.
                    combine.subMeshIndex = m;
                    CChainList PrevChain;
                    Material CurrentMaterial = materials[m];
                    // A material seen for the first time opens a new chain; later slots with the
                    // same material append to it.
                    if (!hash.TryGetValue( CurrentMaterial , out PrevChain))
                    {
                        PrevChain = new CChainList();
                        hash.Add(CurrentMaterial , PrevChain);
                    }

                    PrevChain.Add(combine);

                }

                if (destroyAfterOptimized)
                {
                    // Collected here and destroyed after the loop, so nested filters stay valid.
                    ToDestroy.Add(MyRenderer.gameObject);
                }
                else
                {
                    // Kept objects are hidden only when this flag is set; otherwise they stay
                    // visible next to the merged mesh.
                    if (m_DesactivateCombinedGameObject)
                        MyRenderer.gameObject.SetActive(false);
                }
            }
        }

        foreach (GameObject DoomedObj in ToDestroy)
        {
            if (DoomedObj == null) continue;
            // Destroy is used only while playing with combineOnStart set; every other case
            // destroys at once.
            if( Application.isPlaying && combineOnStart )
                Destroy(DoomedObj);
            else
                DestroyImmediate(DoomedObj);
        }



        // Example: three materials and 40000 vertices give one mesh with three submeshes on Obj;
        // the same materials with 70000 vertices go to the else branch and become three child
        // objects.
        if (hash.Count > 1 && NumTris < 65536)
        {
            MeshFilter meshFilter = Obj.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = Obj.AddComponent<MeshFilter>();
            }

            if (Obj.GetComponent<MeshRenderer>() == null)
            {
                Obj.AddComponent<MeshRenderer>();
            }

            Material[] materials = new Material[hash.Count];
            // The key order from this copy matches the chain order from the loop below, since both
            // enumerate the same unchanged dictionary, so submesh i gets materials[i].
            hash.Keys.CopyTo(materials, 0);

            CChainList FullElementList = new CChainList();

            foreach (KeyValuePair<Material, CChainList> hashEntry in hash)
            {
                FullElementList.Add(hashEntry.Value);
            }

            if (Application.isPlaying)
            {
                meshFilter.mesh = CMeshCombineUtility.Combine(FullElementList, Obj.name, materials);
            }
            else
            {
                meshFilter.sharedMesh = CMeshCombineUtility.Combine(FullElementList, Obj.name, materials);
            }

            Renderer MyRenderer = Obj.GetComponent<Renderer>();
            // The renderer exists here because a MeshRenderer was added above when missing.
            MyRenderer.materials = materials;

            MyRenderer.enabled = true;

            if (addMeshCollider)
            {
                MeshCollider meshCollider = (MeshCollider)Obj.AddComponent(typeof(MeshCollider));
            }

            SetRendererProperties(MyRenderer);

            AutoSaveMesh(Obj);
        }
        else
        {
            MeshFilter meshFilter = Obj.GetComponent<MeshFilter>();
            foreach (KeyValuePair<Material, CChainList> hashEntry in hash)
            {
                CChainList PrevElement = hashEntry.Value;
                // A single material puts the merged mesh straight on Obj; with several, each
                // material gets its own child below.
                if (hash.Count == 1)
                {
                    if (meshFilter == null)
                    {
                        meshFilter = (MeshFilter)Obj.AddComponent(typeof(MeshFilter));
                    }

                    if (Obj.GetComponent<MeshRenderer>() == null)
                    {
                        Obj.AddComponent<MeshRenderer>();
                    }

                    if (Application.isPlaying)
                    {
                        meshFilter.mesh = CMeshCombineUtility.Combine(PrevElement, "Mesh");
                    }
                    else
                    {
                        meshFilter.sharedMesh = CMeshCombineUtility.Combine(PrevElement, "Mesh");
                    }

                    Renderer MyRenderer = Obj.GetComponent<Renderer>();
                    MyRenderer.material = hashEntry.Key;

                    MyRenderer.enabled = true;

                    if (addMeshCollider)
                    {
                        MeshCollider meshCollider = (MeshCollider)Obj.AddComponent(typeof(MeshCollider));
                    }

                    SetRendererProperties(MyRenderer);

                    AutoSaveMesh(Obj);
                }
                else
                {
                    Material KeyMat = hashEntry.Key;
					// The child is named after Obj and the material, and is parented without
					// keeping world position, so it takes Obj's local frame, matching the
					// root-relative matrices built above.
					GameObject go = new GameObject(Obj.name + "." + KeyMat.name);
		            if( keepLayer )
			            go.layer = Obj.layer;

                    go.transform.SetParent(Obj.transform, false);
                    go.AddComponent<MeshRenderer>();
                    go.GetComponent<Renderer>().material = KeyMat;
                    MeshFilter meshfilter = (MeshFilter)go.AddComponent(typeof(MeshFilter));

                    if (Application.isPlaying)
                    {
                        meshfilter.mesh = CMeshCombineUtility.Combine(PrevElement, KeyMat.name);
                    }
                    else
                    {
                        meshfilter.sharedMesh = CMeshCombineUtility.Combine(PrevElement, KeyMat.name);
                    }

                    SetRendererProperties(go.GetComponent<Renderer>());

                    if (addMeshCollider)
                    {
                        MeshCollider meshCollider = go.AddComponent<MeshCollider>();
                    }

                    AutoSaveMesh(go);
                }
            }
        }
    }

    /// <summary>
    /// Every output renderer, on Obj or on a per-material child, gets the same shadow and light
    /// probe settings.
    /// </summary>
    void SetRendererProperties( Renderer MyRenderer )
    {
        MyRenderer.shadowCastingMode = m_CastShadow;
        MyRenderer.lightProbeUsage = m_LightProbeUsage;
        MyRenderer.receiveShadows = m_ReceiveShadow;
    }

    /// <summary>
    /// Draws From into a temporary render target with Blit, so Dest can read its pixels even when
    /// From is not readable. ReadPixels copies from the active target, so the previous target is
    /// restored before the temporary one is released. Dest must fit From's size at (DestX, DestY)
    /// and needs Apply before the GPU sees the pixels.
    /// </summary>
    static void CopyPixelsFromUnreadableTexture(Texture2D From, Texture2D Dest, int DestX, int DestY)
    {
        RenderTexture temp =
                RenderTexture.GetTemporary(From.width, From.height, 0, RenderTextureFormat.Default,
                                           RenderTextureReadWrite.Linear);
        Graphics.Blit(From, temp);
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = temp;
        Dest.ReadPixels(new Rect(0, 0, temp.width, temp.height), DestX, DestY);
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(temp);
    }

    void AutoSaveMesh( GameObject Obj )
    {
        // Runs only when a save path is set; the name passed on is the prepared path followed by
        // the object name.
        if( !string.IsNullOrEmpty(m_SaveMeshPath) )
        {
            SaveMeshAsAsset(Obj, CTooFile.PreparePath(m_SaveMeshPath) + Obj.name);
        }
    }

    [ContextMenu("Save mesh as asset")]
    void SaveMeshAsAsset()
    {
        SaveMeshAsAsset(gameObject);
    }

    public static void SaveMeshAsAsset(GameObject Obj, string Path = null)
    {
        SaveAsset(Obj.GetComponent<MeshFilter>().sharedMesh, Path);
    }

    public static void SaveAsset(Object Asset, string Path = null, string Extension = "asset")
    {
    }
}
