using System;
using System.Collections.Generic;
using System.Reflection;
using RootMotion.FinalIK;
using UnityEngine;
using UnityStandardAssets.Water;
using Xunit;

// Scene components: each test builds the objects a scene would hold, adds the component, sets its inspector fields and
// runs the player loop (or calls a context-menu method as the editor would).
public class ComponentsTests
{
    static Material Mat(string Name) { return new Material(Shader.Find("Standard")) { name = Name }; }

    // A unit quad in the XY plane (corners at ±0.5), two triangles.
    static Mesh Quad()
    {
        var M = new Mesh { name = "Quad" };
        M.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
        M.normals = new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        // Both triangles give Facing -1, matching the normals toward -z.
        M.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        return M;
    }

    static GameObject Part(string Name, Transform Parent, Vector3 Position, Mesh M, params Material[] Mats)
    {
        var Go = new GameObject(Name);
        Go.transform.SetParent(Parent, false);
        Go.transform.localPosition = Position;
        Go.AddComponent<MeshFilter>().sharedMesh = M;
        Go.AddComponent<MeshRenderer>().sharedMaterials = Mats;
        return Go;
    }

    // The z of a triangle's normal: its winding seen along z.
    static float Facing(Vector3[] V, int[] T, int i) { return Vector3.Cross(V[T[i + 1]] - V[T[i]], V[T[i + 2]] - V[T[i]]).z; }

    static void Near(Vector3 Expected, Vector3 Actual, float Tolerance = 1e-4f)
    {
        Assert.True((Expected - Actual).magnitude < Tolerance, "expected " + Expected + ", got " + Actual);
    }

    static void Near(Quaternion Expected, Quaternion Actual)
    {
        // Abs, because q and -q are the same rotation. A dot above 0.99999 means within about half
        // a degree.
        Assert.True(Mathf.Abs(Quaternion.Dot(Expected, Actual)) > 0.99999f, "expected " + Expected + ", got " + Actual);
    }

    // A message the engine sends from outside the player loop (the audio thread, the editor's scene view).
    static object Message(object Target, string Name, params object[] Args)
    {
        // Reflection reaches private messages such as OnAudioFilterRead.
        return Target.GetType().GetMethod(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Target, Args);
    }

    static GameObject CameraAt(Vector3 Position)
    {
        var Go = new GameObject("Camera");
        Go.transform.position = Position;
        Go.AddComponent<Camera>();
        return Go;
    }

    [Fact]
    public void CombineChildrenOnStartMakesOneMeshWithASubmeshPerMaterial()
    {
        // Each test starts from an empty scene.
        PlayerLoop.Reset();
        Material Red = Mat("Red"), Blue = Mat("Blue");
        var Root = new GameObject("Root");
        Root.transform.position = new Vector3(10, 0, 0);
        var A = Part("A", Root.transform, new Vector3(1, 0, 0), Quad(), Red);
        var B = Part("B", Root.transform, new Vector3(0, 2, 0), Quad(), Blue);
        B.transform.localScale = new Vector3(-1, 1, 1);                      // mirrored: its winding must be flipped
        var D = Part("D", Root.transform, new Vector3(0, -2, 0), Quad(), Red, Blue);   // an extra material draws the submesh again
        var Cc = Root.AddComponent<CCombineChildren>();
        Cc.combineOnStart = true;
        Cc.frameToWait = 2;

        // With frameToWait 2, nothing is combined after two frames. The third frame combines.
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Assert.Null(Root.GetComponent<MeshFilter>());
        Assert.True(A.activeSelf);
        PlayerLoop.RunFrame();

        Mesh M = Root.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal("Combined.Root", M.name);
        // 3 quads of 4 vertices. D's second material adds triangles but no vertices.
        Assert.Equal(12, M.vertexCount);                                     // each source's vertices once
        Assert.Equal(new[] { Red, Blue }, Root.GetComponent<Renderer>().sharedMaterials);
        Assert.Equal(2, M.subMeshCount);
        // 6 indices from A and 6 from D.
        Assert.Equal(12, M.GetTriangles(0).Length);                          // A and D
        Assert.Equal(12, M.GetTriangles(1).Length);                          // B and D's second material
        // A spans x 0.5 to 1.5, B spans y 1.5 to 2.5, and D spans y -2.5 to -1.5. Root's x of 10
        // does not show.
        Near(new Vector3(-0.5f, -2.5f, 0), M.bounds.min);                   // in Root's own space
        Near(new Vector3(1.5f, 2.5f, 0), M.bounds.max);
        Vector3[] V = M.vertices;
        // Source is -1. Every combined triangle must keep that sign, B's mirrored ones included.
        float Source = Facing(Quad().vertices, Quad().triangles, 0);
        for (int s = 0; s < 2; s++)
        {
            int[] T = M.GetTriangles(s);
            for (int i = 0; i < T.Length; i += 3)
                Assert.True(Facing(V, T, i) * Source > 0);
        }
        Assert.False(A.activeSelf || B.activeSelf || D.activeSelf);
    }

    [Fact]
    public void CombineChildrenContextMenusCombineEachChildOrMakeAChildPerMaterial()
    {
        PlayerLoop.Reset();
        Material Red = Mat("Red"), Blue = Mat("Blue");
        var Root = new GameObject("Root");
        var Cc = Root.AddComponent<CCombineChildren>();
        Cc.destroyAfterOptimized = true;
        var G1 = new GameObject("G1");
        G1.transform.SetParent(Root.transform, false);
        Part("A", G1.transform, new Vector3(1, 0, 0), Quad(), Red);
        Part("B", G1.transform, new Vector3(-1, 0, 0), Quad(), Red);
        var G2 = new GameObject("G2");
        G2.transform.SetParent(Root.transform, false);
        Part("C", G2.transform, Vector3.zero, Quad(), Red);
        Part("D", G2.transform, Vector3.zero, Quad(), Blue);

        Cc.CallCombineOnAllChilds();

        // A and B, 4 vertices each.
        Assert.Equal(8, G1.GetComponent<MeshFilter>().sharedMesh.vertexCount);     // one material: one plain mesh
        Assert.Equal(new[] { Red }, G1.GetComponent<Renderer>().sharedMaterials);
        Assert.Equal(2, G2.GetComponent<MeshFilter>().sharedMesh.subMeshCount);
        Assert.Equal(0, G1.transform.childCount + G2.transform.childCount);          // sources destroyed at once
        Assert.False(Cc.enabled || Cc.combineOnStart);

        // Over 65535 vertices: a child per material, on the combining object's layer; sources only deactivated.
        var Big = new Mesh { vertices = new Vector3[33000], triangles = new[] { 0, 1, 2 } };
        // Two 33000-vertex sources make 66000, over the 65535 that 16-bit indices can reach.
        var Stadium = new GameObject("Stadium") { layer = 5 };
        var E = Part("E", Stadium.transform, Vector3.zero, Big, Red);
        Part("F", Stadium.transform, Vector3.zero, Big, Blue);
        Stadium.AddComponent<CCombineChildren>().Combine();
        Assert.Null(Stadium.GetComponent<MeshFilter>());
        // E and F are children 0 and 1, so the made children come after them.
        Transform RedChild = Stadium.transform.GetChild(2);
        Assert.Equal("Stadium.Red", RedChild.name);
        Assert.Equal(5, RedChild.gameObject.layer);
        // Each child holds only the source with its material.
        Assert.Equal(33000, RedChild.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal("Stadium.Blue", Stadium.transform.GetChild(3).name);
        Assert.False(E.activeSelf);
    }

    [Fact]
    public void MeshCombineKeepsOffsetsAfterAnEntryWithoutMaterials()
    {
        Material Red = Mat("Red");
        var List = new CChainList();
        for (int i = 0; i < 3; i++)
            List.AddEnd(new CMeshCombineUtility.MeshInstance { mesh = Quad(), transform = Matrix4x4.Translate(new Vector3(2 * i, 0, 0)), SharedMaterials = i == 1 ? null : new[] { Red } });

        Mesh M = CMeshCombineUtility.Combine(List, "Row", new[] { Red });

        Assert.Equal(12, M.vertexCount);
        // The entry without materials adds no triangles but keeps its 4 vertices, so the third
        // quad's indices start at 8.
        Assert.Equal(new[] { 0, 2, 1, 2, 3, 1, 8, 10, 9, 10, 11, 9 }, M.GetTriangles(0));
    }

    class CCounted : MonoBehaviour
    {
        public static List<CCounted> m_All = new List<CCounted>();
        void Awake() { m_All.Add(this); }
    }

    [Fact]
    public void SpawnManyLaysOutClonesInGrowingRowsAhead()
    {
        PlayerLoop.Reset();
        var Ball = new GameObject("Ball");
        Ball.AddComponent<CCounted>();
        // Clears the original Ball's own entry, so only the clones are counted.
        CCounted.m_All.Clear();
        var Spawner = new GameObject("Spawner");
        Spawner.transform.position = new Vector3(10, 0, 0);
        Spawner.transform.rotation = Quaternion.Euler(0, 90, 0);            // forward +x, right -z
        var Spawn = Spawner.AddComponent<CSpawnMany>();
        Spawn.m_NbSpawn = 4;
        Spawn.m_ObjectToSpawn = Ball;
        var Self = new GameObject("Self").AddComponent<CSpawnMany>();
        Self.m_NbSpawn = 3;
        Self.m_ObjectToSpawn = Self.gameObject;                              // refused: it would spawn itself

        PlayerLoop.RunFrame();

        // 4 clones from Spawner and none from Self.
        Assert.Equal(4, CCounted.m_All.Count);
        // Row n holds n clones 1 apart, 2 + n ahead of the spawner. Each row is centred at z 0.5,
        // and its first clone is leftmost (highest z).
        var Expected = new[] { new Vector3(13, 0, 0.5f), new Vector3(14, 0, 1), new Vector3(14, 0, 0), new Vector3(15, 0, 1.5f) };
        for (int i = 0; i < 4; i++)
        {
            Near(Expected[i], CCounted.m_All[i].transform.position);
            // The clones do not take the spawner's rotation.
            Near(Quaternion.identity, CCounted.m_All[i].transform.rotation);
        }
    }

    [Fact]
    public void RotateLockScaleAndCupMoveTheirTransformEachFrame()
    {
        PlayerLoop.Reset();
        Application.targetFrameRate = 60;
        var Go = new GameObject("Turntable");
        Go.transform.localRotation = Quaternion.Euler(10, 0, 0);
        Go.AddComponent<CRotateY>().m_DegreePerSecond = 90;
        Go.AddComponent<CLockScale>();
        CToo.m_SystemTime = 100;
        var Cup = new GameObject("Cup");
        Cup.transform.localRotation = Quaternion.Euler(0, 90, 0);
        var Sway = Cup.AddComponent<CCup3d>();
        Sway.m_Speed = new Vector3(1, 0, 0);
        Sway.m_MaxRotation = new Vector3(30, 0, 0);

        for (int i = 0; i < 30; i++)
        {
            // Scaled each frame; CLockScale must put it back to one.
            Go.transform.localScale = new Vector3(3, 3, 3);
            PlayerLoop.RunFrame();
        }
        // π/2 after the 100 the cup started at. At speed 1 on x the sway is at its full 30
        // degrees, applied in front of the cup's own 90 on y.
        CToo.m_SystemTime = 100 + Mathf.PI / 2;
        PlayerLoop.RunFrame();

        // 31 frames at 60 a second and 90 degrees a second: 31 × 1.5 = 46.5 on y, with the x of 10
        // kept.
        Near(new Vector3(10, 45 + 1.5f, 0), Go.transform.localEulerAngles, 1e-2f);
        Assert.Equal(Vector3.one, Go.transform.localScale);
        Near(Quaternion.Euler(30, 0, 0) * Quaternion.Euler(0, 90, 0), Cup.transform.localRotation);
    }

    [Fact]
    public void MirrorQuaternionMirrorsOnEachAxisSwapsAndFixes()
    {
        PlayerLoop.Reset();
        Quaternion Q = Quaternion.Euler(10, 20, 30), P = Quaternion.Euler(-40, 5, 60);
        var Parent = new GameObject("Hand").transform;
        var Bone = new GameObject("Bone");
        Bone.transform.localRotation = Q;
        var Mirror = Bone.AddComponent<CMirrorQuaternion>();
        Mirror.m_Axis = CMirrorQuaternion.EAxis.e_X;
        Mirror.m_NewParent = Parent;

        PlayerLoop.RunFrame();
        Assert.Same(Parent, Bone.transform.parent);
        Near(new Quaternion(Q.x, -Q.y, -Q.z, Q.w), Bone.transform.localRotation);
        PlayerLoop.RunFrame();                                               // unchanged rotation: not mirrored twice
        Near(new Quaternion(Q.x, -Q.y, -Q.z, Q.w), Bone.transform.localRotation);
        var Expected = new Dictionary<CMirrorQuaternion.EAxis, Quaternion>
        {
            { CMirrorQuaternion.EAxis.e_Y, new Quaternion(-Q.x, Q.y, -Q.z, Q.w) },
            { CMirrorQuaternion.EAxis.e_Z, new Quaternion(-Q.x, -Q.y, Q.z, Q.w) },
            { CMirrorQuaternion.EAxis.e_RotX180, Quaternion.Euler(180, 0, 0) * Q },
            { CMirrorQuaternion.EAxis.e_RotY180, Quaternion.Euler(0, 180, 0) * Q },
            { CMirrorQuaternion.EAxis.e_RotZ180, Quaternion.Euler(0, 0, 180) * Q },
            { CMirrorQuaternion.EAxis.e_None, Q },
        };
        foreach (var Axis in Expected)
        {
            Mirror.m_Axis = Axis.Key;                                       // a new axis mirrors the unmirrored rotation
            PlayerLoop.RunFrame();
            Near(Axis.Value, Bone.transform.localRotation);
        }

        // The swap: each bone takes the other's rotation, mirrored.
        var Left = new GameObject("Left");
        var Right = new GameObject("Right");
        Left.transform.localRotation = Q;
        Right.transform.localRotation = P;
        var Swap = Left.AddComponent<CMirrorQuaternion>();
        Swap.m_Axis = CMirrorQuaternion.EAxis.e_Y;
        Swap.m_SwapWith = Right.transform;
        PlayerLoop.RunFrame();
        // Left takes P mirrored on Y, and Right takes Q the same way.
        Near(new Quaternion(-P.x, P.y, -P.z, P.w), Left.transform.localRotation);
        Near(new Quaternion(-Q.x, Q.y, -Q.z, Q.w), Right.transform.localRotation);

        // The context-menu fixes, as the editor calls them.
        var Racket = new GameObject("Bone_rocket");
        Racket.transform.localPosition = new Vector3(1, 2, 3);
        Racket.transform.localRotation = Q;
        var Fix = Racket.AddComponent<CMirrorQuaternion>();
        Fix.MirrorOnZ();
        Assert.Equal(CMirrorQuaternion.EAxis.e_Z, Fix.m_Axis);
        Near(new Quaternion(-Q.x, -Q.y, Q.z, Q.w), Racket.transform.localRotation);
        Fix.MirrorOnCurrent();
        // Mirroring again on the current axis (Z) gives back Q.
        Near(Q, Racket.transform.localRotation);
        Fix.Invert();
        Near(Quaternion.Inverse(Q), Racket.transform.localRotation);
        // The second Invert brings back Q before the fix.
        Fix.Invert();
        Fix.FixWomanBoneRacket();
        // (x, y, z) becomes (-z, -x, y): (1, 2, 3) gives (-3, -1, 2).
        Assert.Equal(new Vector3(-3, -1, 2), Racket.transform.localPosition);
        Near(Quaternion.AngleAxis(90, Vector3.right) * Quaternion.AngleAxis(-90, Vector3.up) * Q, Racket.transform.localRotation);
    }

    [Fact]
    public void IsVisibleFollowsTheCameraView()
    {
        PlayerLoop.Reset();
        CameraAt(Vector3.zero);
        // The camera at the origin looks along +z, so z 5 is in view.
        var Go = Part("Seen", null, new Vector3(0, 0, 5), Quad(), Mat("Red"));
        var Visible = Go.AddComponent<CIsVisible>();

        PlayerLoop.RunFrame();
        Assert.True(Visible.m_Visible);
        Go.transform.position = new Vector3(0, 0, -5);                      // behind the camera
        PlayerLoop.RunFrame();
        Assert.False(Visible.m_Visible);
    }

    [Fact]
    public void WaterTileFindsItsWaterAndReportsEachRender()
    {
        PlayerLoop.Reset();
        var Cam = CameraAt(Vector3.zero).GetComponent<Camera>();
        var Water = new GameObject("Water");
        var Reflection = Water.AddComponent<PlanarReflection>();
        var Base = Water.AddComponent<WaterBase>();
        var Tile = Part("Tile", Water.transform, new Vector3(0, 0, 10), Quad(), Mat("Water"));
        Tile.AddComponent<WaterTile>();
        var Lone = Part("Lone", null, new Vector3(0, 0, 20), Quad(), Mat("Water"));
        var LoneBase = Lone.AddComponent<WaterBase>();
        var LoneTile = Lone.AddComponent<WaterTile>();

        PlayerLoop.RunFrame();

        Assert.Same(Tile.transform, Reflection.LastTile);
        Assert.Same(Cam, Reflection.LastCamera);
        Assert.Same(Tile.transform, Base.LastTile);
        Assert.Same(LoneBase, LoneTile.waterBase);                           // a root tile looks on itself
        // Lone has no PlanarReflection.
        Assert.Null(LoneTile.reflection);
        Assert.Same(Lone.transform, LoneBase.LastTile);
    }

    [Fact]
    public void ShowClosestPointClampsToTheCollider()
    {
        PlayerLoop.Reset();
        var Go = Part("Post", null, new Vector3(0, 1, 0), Quad(), Mat("Red"));
        Go.AddComponent<MeshCollider>();
        var Show = Go.AddComponent<CShowClosestPoint>();
        Show.m_Location = new Vector3(3, 1.2f, 1);

        Show.OnDrawGizmos();                                                 // the editor's scene view draws gizmos

        // The quad at y 1 spans x -0.5 to 0.5 and y 0.5 to 1.5 at z 0. The point (3, 1.2, 1)
        // clamps to (0.5, 1.2, 0).
        Near(new Vector3(0.5f, 1.2f, 0), Show.m_ClosestPoint);
    }

    [Fact]
    public void LoopAnimationRestartsTheStateOrStopsIt()
    {
        PlayerLoop.Reset();
        Application.targetFrameRate = 60;
        var Player = new GameObject("Player");
        var Anim = Player.AddComponent<Animator>();
        Player.AddComponent<CLoopAnimation>().m_State = "Waiting";
        var Stopper = new GameObject("Stopper");
        var StopAnim = Stopper.AddComponent<Animator>();
        var Stop = Stopper.AddComponent<CLoopAnimation>();
        Stop.m_State = "Waiting";
        Stop.m_AutoStop = true;
        Stop.m_StopTime = 0.5f;
        foreach (var A in new[] { Anim, StopAnim })
        {
            A.Play("Waiting");                                               // the controller's default state
            A.SetFloat("SpeedWaiting", 1f);
        }

        for (int i = 0; i < 25; i++)
            PlayerLoop.RunFrame();
        // 25 frames at 60 a second is about 0.42 s, short of the 0.5 s stop time.
        Assert.Equal(1f, StopAnim.GetFloat("SpeedWaiting"));
        for (int i = 0; i < 40; i++)
            PlayerLoop.RunFrame();

        // 65 frames is about 1.08 s: the stopper has stopped, and the other has looped once.
        Assert.Equal(0f, StopAnim.GetFloat("SpeedWaiting"));
        Assert.Equal(1f, Anim.GetFloat("SpeedWaiting"));
        AnimatorStateInfo State = Anim.GetCurrentAnimatorStateInfo(0);
        Assert.True(State.IsName("Waiting"));
        Assert.InRange(State.normalizedTime, 0f, 0.1f);                      // restarted after 1 s (60 frames)
    }

    [Fact]
    public void SkinToMeshTakesTheTransformToBakeWith()
    {
        PlayerLoop.Reset();
        var Root = new GameObject("Character");
        Root.transform.localPosition = new Vector3(1, 2, 3);
        Root.transform.localRotation = Quaternion.Euler(0, 90, 0);
        Root.transform.localScale = new Vector3(2, 2, 2);
        var Skin = new GameObject("Body");
        Skin.transform.SetParent(Root.transform, false);
        var Smr = Skin.AddComponent<SkinnedMeshRenderer>();
        Smr.sharedMesh = Quad();
        var Baker = Root.AddComponent<CSkinToMesh>();
        Baker.m_AutoScaling = false;

        Baker.SaveAsMesh();

        Near(new Vector3(1, 2, 3), Baker.m_Translation);
        Near(new Vector3(0, 90, 0), Baker.m_Rotation, 1e-3f);
        Assert.Equal(Vector3.one, Baker.m_Scaling);                          // not taken: the inspector's value stays
        UnityEngine.Object.DestroyImmediate(Smr);
        Root.transform.localPosition = Vector3.zero;
        Baker.SaveAsMesh();                                                  // nothing to bake: the fields stay
        Near(new Vector3(1, 2, 3), Baker.m_Translation);
    }

    [Fact]
    public void SkinnerCopiesAMeshWithItsSubmeshesAndBlendShapes()
    {
        var Source = Quad();
        Source.name = "Body";
        Source.boneWeights = new BoneWeight[4];
        Source.bindposes = new[] { Matrix4x4.identity };
        Source.subMeshCount = 2;
        Source.SetTriangles(new[] { 0, 2, 1 }, 0);
        Source.SetTriangles(new[] { 2, 3, 1 }, 1);
        var Up = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        Source.AddBlendShapeFrame("Smile", 50f, Up, null, null);
        Source.AddBlendShapeFrame("Smile", 100f, Up, null, null);

        Mesh Copy = CSkinner.CopyMesh(Source);

        Assert.Equal("Body [Copy]", Copy.name);
        Assert.Equal(Source.vertices, Copy.vertices);
        Assert.Equal(4, Copy.boneWeights.Length);
        Assert.Equal(new[] { 2, 3, 1 }, Copy.GetTriangles(1));
        // Two frames under one name make one shape with two frames.
        Assert.Equal(1, Copy.blendShapeCount);
        Assert.Equal(100f, Copy.GetBlendShapeFrameWeight(0, 1));
        var Delta = new Vector3[4];
        Copy.GetBlendShapeFrameVertices(0, 1, Delta, null, null);
        Assert.Equal(Up, Delta);
        // With triangles given, submesh 0 holds them instead of the source's.
        Assert.Equal(new[] { 0, 1, 2 }, CSkinner.CopyMesh(Source, new[] { 0, 1, 2 }, false).GetTriangles(0));
    }

    // root > pelvis > thigh > calf > foot > toes, both legs; heel (foot) 0.1 above the root, toes 0.02.
    static Transform Bone(string Name, Transform Parent, Vector3 Position)
    {
        var T = new GameObject(Name).transform;
        T.SetParent(Parent, false);
        T.position = Position;
        return T;
    }

    [Fact]
    public void PlantHeelsKeepsHeelsUpAndLeftHandedFlipReinitiates()
    {
        PlayerLoop.Reset();
        var Root = new GameObject("Player");
        var Ik = Root.AddComponent<FullBodyBipedIK>();
        var Heels = Root.AddComponent<PlantHeels>();
        var Refs = Ik.references;
        Refs.root = Root.transform;
        Refs.pelvis = Bone("Pelvis", Root.transform, new Vector3(0, 1, 0));
        var Toes = new Transform[2];
        for (int s = 0; s < 2; s++)
        {
            // The left leg is at x -0.1, the right at 0.1.
            float X = s == 0 ? -0.1f : 0.1f;
            Transform Thigh = Bone("Thigh", Refs.pelvis, new Vector3(X, 0.95f, 0));
            Transform Calf = Bone("Calf", Thigh, new Vector3(X, 0.55f, 0.05f));
            Transform Foot = Bone("Foot", Calf, new Vector3(X, 0.1f, 0));
            Toes[s] = Bone("Toes", Foot, new Vector3(X, 0.02f, 0.15f));
            if (s == 0) { Refs.leftThigh = Thigh; Refs.leftCalf = Calf; Refs.leftFoot = Foot; Heels.leftToes = Toes[0]; }
            else { Refs.rightThigh = Thigh; Refs.rightCalf = Calf; Refs.rightFoot = Foot; Heels.rightToes = Toes[1]; }
        }
        Root.AddComponent<HandleLeftHanded>();

        for (int i = 0; i < 3; i++)
            PlayerLoop.RunFrame();                                           // the legs are set up after two frames
        // The foot at y 0.1 over a root at 0.
        Assert.Equal(0.1f, Heels.legs[0].heelHeight, 3);
        Assert.Equal(1f, Root.transform.localScale.x);                       // right-handed stays so through the solves

        Ik.solver.effectors[0].positionOffset = new Vector3(0, -0.02f, 0);   // the body goes down: the feet with it
        PlayerLoop.RunFrame();
        // 1 - 0.02.
        Assert.Equal(0.98f, Refs.pelvis.position.y, 4);
        Assert.Equal(0f, Toes[0].position.y, 4);                             // the toes stay where the solve put them
        Assert.InRange(Refs.leftFoot.position.y, 0.09f, 0.1f);               // the heel back up near its height (0.08 sunk)
        Assert.InRange(Refs.rightFoot.position.y, 0.09f, 0.1f);

        Heels.legs[0].heelHeight = 0f;
        Root.transform.localScale = new Vector3(-1, 1, 1);                   // left-handed: the solver starts again
        PlayerLoop.RunFrame();
        Assert.InRange(Heels.legs[0].heelHeight, 0.09f, 0.1f);               // measured again
        Assert.Equal(-1f, Root.transform.localScale.x);                      // the solve's flip is undone after it
    }

    [Fact]
    public void GammaCorrectionBlitsThroughItsMaterialEachFrame()
    {
        PlayerLoop.Reset();
        var Gamma = CameraAt(Vector3.zero).AddComponent<CGammaCorrection>();
        Gamma.m_Gamma = 2.2f;

        PlayerLoop.RunFrame();
        var Mat = Resources.Load("Materials/GammaCorrection") as Material;
        Assert.Equal("Hidden/GammaCorrection", Mat.shader.name);
        Assert.Equal(2.2f, Mat.GetFloat("_Gamma"));
        Gamma.Set(1.8f);
        PlayerLoop.RunFrame();
        Assert.Equal(1.8f, Mat.GetFloat("_Gamma"));
    }

    [Fact]
    public void MenuCameraSwapsRenderSettingsWhileEnabled()
    {
        PlayerLoop.Reset();
        Material SceneSky = Mat("SceneSky"), MenuSky = Mat("MenuSky");
        RenderSettings.skybox = SceneSky;
        RenderSettings.sun = null;
        RenderSettings.ambientIntensity = 1f;
        RenderSettings.reflectionIntensity = 1f;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
        RenderSettings.customReflection = null;
        var Go = CameraAt(Vector3.zero);
        Go.SetActive(false);
        var Menu = Go.AddComponent<CMenuCamera>();
        Menu.m_SkyboxMaterial = MenuSky;
        Menu.m_SunSource = new GameObject("MenuSun").AddComponent<Light>();
        Menu.m_CustomReflection = Resources.Load<Cubemap>("MenuReflection");
        Menu.m_AmbientIntensity = 0.5f;

        Go.SetActive(true);
        Assert.Same(MenuSky, RenderSettings.skybox);
        Assert.Same(Menu.m_SunSource, RenderSettings.sun);
        Assert.Same(Menu.m_CustomReflection, RenderSettings.customReflection);
        Assert.Equal(UnityEngine.Rendering.DefaultReflectionMode.Custom, RenderSettings.defaultReflectionMode);
        Assert.Equal(UnityEngine.Rendering.AmbientMode.Skybox, RenderSettings.ambientMode);
        Assert.Equal(0.5f, RenderSettings.ambientIntensity);
        RenderSettings.ambientIntensity = 0.8f;                              // a scene sets its own
        PlayerLoop.RunFrame();
        Assert.Equal(0.5f, RenderSettings.ambientIntensity);                 // put back before each render

        Menu.enabled = false;
        Assert.Same(SceneSky, RenderSettings.skybox);
        Assert.Null(RenderSettings.sun);
        Assert.Null(RenderSettings.customReflection);
        Assert.Equal(UnityEngine.Rendering.AmbientMode.Flat, RenderSettings.ambientMode);
        Assert.Equal(1f, RenderSettings.ambientIntensity);
    }

    [Fact]
    public void UnityEventRedirectHandsTheCameraPreRenderToTheGame()
    {
        PlayerLoop.Reset();
        var Sys = new GameObject("GameSys");
        Sys.SetActive(false);
        CGameSys.m_pCurrent = Sys.AddComponent<CGameSys>();
        CameraAt(Vector3.zero).AddComponent<CUnityEventRedirect>();
        // Zero differs from any real width, so the next pre-render counts as a new screen size.
        CGui.m_LastScreenWidth = 0;
        CGui.m_Ratio = 0;

        PlayerLoop.RunFrame();

        Assert.Equal(Screen.width * 1f / Screen.height, CGui.m_Ratio);      // the game saw a new screen size
    }

    [Fact]
    public void DspStereoUpmixFillsCentreAndRearChannels()
    {
        PlayerLoop.Reset();
        var Upmix = new GameObject("Music").AddComponent<CDspStereoUpmix>();
        // One frame of each layout, as the audio thread hands it over: L = 1, R = 0.5, the rest 0.
        var Six = new float[] { 1, 0.5f, 0, 0, 0, 0 };
        var Five = new float[] { 1, 0.5f, 0, 0, 0 };
        var Four = new float[] { 1, 0.5f, 0, 0 };
        var Two = new float[] { 1, 0.5f };

        Message(Upmix, "OnAudioFilterRead", Six, 6);
        Message(Upmix, "OnAudioFilterRead", Five, 5);
        Message(Upmix, "OnAudioFilterRead", Four, 4);
        Message(Upmix, "OnAudioFilterRead", Two, 2);

        // The fronts are scaled by 0.9: 1 gives 0.9 and 0.5 gives 0.45. The centre is their mean,
        // 0.675. The rears are 0.9 of the fronts again, 0.81 and 0.405. Stereo is left as it is.
        Assert.Equal(new[] { 0.9f, 0.45f, 0.675f, 0f, 0.81f, 0.405f }, Six, new FloatEq());  // L R C LFE BL BR
        Assert.Equal(new[] { 0.9f, 0.45f, 0.675f, 0.81f, 0.405f }, Five, new FloatEq());
        Assert.Equal(new[] { 0.9f, 0.45f, 0.81f, 0.405f }, Four, new FloatEq());
        Assert.Equal(new[] { 1f, 0.5f }, Two);
    }

    class FloatEq : IEqualityComparer<float>
    {
        public bool Equals(float A, float B) { return Math.Abs(A - B) < 1e-5f; }
        /// <summary>
        /// A constant hash, so values equal within 1e-5 never hash apart.
        /// </summary>
        public int GetHashCode(float A) { return 0; }
    }

    [Fact]
    public void CreateSeatsCountsTheSeatsOfItsOwnSeatPlane()
    {
        PlayerLoop.Reset();
        // The plane type is private, so it is reached by reflection.
        Type PlaneSeat = typeof(CCreateSeats).GetNestedType("CPlaneSeat", BindingFlags.NonPublic);
        object Plane = Activator.CreateInstance(PlaneSeat, 6, 500, 400, 0.8f, 0.2f);
        var M = (Mesh)PlaneSeat.GetField("m_Mesh").GetValue(Plane);

        // The name is built from the arguments; 0.8 and 0.2 become 80-20.
        Assert.Equal("MultiSeatPlane.6x500x400.80-20", M.name);
        // 6 seats × 500 mm is 3 m wide, so x runs -1.5 to 1.5. 400 mm high gives y -0.2 to 0.2.
        Near(new Vector3(-1.5f, -0.2f, 0), M.bounds.min);                   // 6 seats of 500 mm, 400 mm high
        Near(new Vector3(1.5f, 0.2f, 0), M.bounds.max);
        Assert.Equal(4, M.tangents.Length);
        var Seats = new GameObject("Row");
        Seats.transform.position = new Vector3(5, 3, 0);
        Seats.transform.rotation = Quaternion.Euler(0, 180, 0);
        float MinV, MaxV;
        Assert.Equal(12, CCreateSeats.CountSeatInPlane(Seats.transform, M, out MinV, out MaxV, 2));
        Assert.Equal(0.8f, MinV);                                            // the plane's own V range back
        Assert.Equal(0.2f, MaxV);
    }
}
