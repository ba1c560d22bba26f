// Stand-in for Unity's rendering state, cameras, materials, animation and asset bundles: state is kept, cameras project for real, nothing is drawn.
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> m_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> m_Found = new Dictionary<string, Shader>();
        /// <summary>
        /// Always 2000 in this stub; Unity returns the queue the shader itself declares.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        internal Shader() { }

        /// <summary>A placeholder shader named so (one per name).</summary>
        public static Shader Find(string Name)
        {
            Shader S;
            if (!m_Found.TryGetValue(Name, out S)) m_Found[Name] = S = new Shader { name = Name };
            return S;
        }

        public static int PropertyToID(string Name)
        {
            int Id;
            if (!m_Ids.TryGetValue(Name, out Id)) m_Ids[Name] = Id = m_Ids.Count + 1;
            return Id;
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> m_Values = new Dictionary<int, object>();
        int m_RenderQueue = -1;
        public Shader shader;
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); } set { m_RenderQueue = value; } }

        internal Material() : this(Shader.Find("Standard")) { }
        public Material(Shader Shader) { shader = Shader; }
        public Material(Material Source)
        {
            shader = Source.shader;
            m_RenderQueue = Source.m_RenderQueue;
            m_Values = new Dictionary<int, object>(Source.m_Values);
            name = Source.name;
        }

        public Color color { get { object O; return m_Values.TryGetValue(Shader.PropertyToID("_Color"), out O) ? (Color)O : Color.white; } set { SetColor(Shader.PropertyToID("_Color"), value); } }

        public void SetColor(int Id, Color Value) { m_Values[Id] = Value; }
        public void SetFloat(string Name, float Value) { m_Values[Shader.PropertyToID(Name)] = Value; }
        public float GetFloat(string Name) { object O; return m_Values.TryGetValue(Shader.PropertyToID(Name), out O) ? (float)O : 0f; }
        public void SetTexture(int Id, Texture Value) { m_Values[Id] = Value; }
        public void SetMatrix(string Name, Matrix4x4 Value) { m_Values[Shader.PropertyToID(Name)] = Value; }
        public Color GetColor(int Id) { object O; return m_Values.TryGetValue(Id, out O) ? (Color)O : Color.white; }
        public Matrix4x4 GetMatrix(string Name) { object O; return m_Values.TryGetValue(Shader.PropertyToID(Name), out O) ? (Matrix4x4)O : Matrix4x4.identity; }

        // The placeholder shader has _Color and _MainTex; other properties exist once set.
        public bool HasProperty(string Name) { return Name == "_Color" || Name == "_MainTex" || m_Values.ContainsKey(Shader.PropertyToID(Name)); }
        /// <summary>
        /// Always true in this stub; Unity returns false when the pass cannot be activated.
        /// </summary>
        public bool SetPass(int Pass) { return true; }
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier = GraphicsTier.Tier3;
        /// <summary>
        /// Nothing is copied in this stub, so Dest keeps its old content; Unity copies Source into
        /// Dest.
        /// </summary>
        public static void Blit(Texture Source, RenderTexture Dest) { }
        public static void Blit(Texture Source, RenderTexture Dest, Material Mat, int Pass = -1) { }
        // Recorded in GUI.DrawnImages with the material's colour (or the colour given).
        public static void DrawTexture(Rect ScreenRect, Texture Tex, Material Mat = null, int Pass = -1) { GUI.RecordImage(ScreenRect, Tex, Mat != null ? Mat.color : Color.white); }
        public static void DrawTexture(Rect ScreenRect, Texture Tex, Rect SourceRect, int LeftBorder, int RightBorder, int TopBorder, int BottomBorder, Material Mat = null, int Pass = -1) { GUI.RecordImage(ScreenRect, Tex, Mat != null ? Mat.color : Color.white); }
        public static void DrawTexture(Rect ScreenRect, Texture Tex, Rect SourceRect, int LeftBorder, int RightBorder, int TopBorder, int BottomBorder, Color C, Material Mat = null, int Pass = -1) { GUI.RecordImage(ScreenRect, Tex, C); }
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void Begin(int Mode) { }
        public static void End() { }
        public static void Vertex3(float X, float Y, float Z) { }
        public static void TexCoord2(float X, float Y) { }
        public static void Color(Color C) { }
        public static void LoadOrtho() { }
        public static void MultMatrix(Matrix4x4 M) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Clear(bool ClearDepth, bool ClearColor, Color BackgroundColor, float Depth = 1f) { }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1f, reflectionIntensity = 1f;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static DefaultReflectionMode defaultReflectionMode = DefaultReflectionMode.Skybox;
        public static Cubemap customReflection;
        public static Material skybox;
        public static Light sun;
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }

    public static class Gizmos
    {
        public static void DrawSphere(Vector3 Center, float Radius) { }
        public static void DrawWireSphere(Vector3 Center, float Radius) { }
    }

    public class Light : Behaviour { }

    /// <summary>A perspective camera on its transform; the viewport is rect on the Screen size.</summary>
    public class Camera : Behaviour
    {
        public static Camera current;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float Aspect { get { Rect P = pixelRect; return P.height > 0f ? P.width / P.height : 1f; } }

        public Vector3 WorldToScreenPoint(Vector3 Position)
        {
            Vector3 L = Quaternion.Inverse(transform.rotation) * (Position - transform.position);
            Rect P = pixelRect;
            float Z = L.z != 0f ? L.z : 1e-6f;
            float X = L.x / (Z * TanHalf * Aspect), Y = L.y / (Z * TanHalf);
            return new Vector3(P.x + (X + 1f) * 0.5f * P.width, P.y + (Y + 1f) * 0.5f * P.height, L.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 Position)
        {
            Rect P = pixelRect;
            float X = (Position.x - P.x) / P.width * 2f - 1f, Y = (Position.y - P.y) / P.height * 2f - 1f;
            Vector3 L = new Vector3(X * TanHalf * Aspect * Position.z, Y * TanHalf * Position.z, Position.z);
            return transform.position + transform.rotation * L;
        }

        public Ray ScreenPointToRay(Vector3 Position)
        {
            Vector3 Near = ScreenToWorldPoint(new Vector3(Position.x, Position.y, nearClipPlane));
            return new Ray(Near, (Near - transform.position).normalized);
        }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class AnimationClip : Object { }

    public struct AnimatorStateInfo
    {
        internal int m_Short, m_Full;
        internal float m_Time, m_Length;
        public float normalizedTime { get { return m_Time; } }
        public float length { get { return m_Length; } }
        public bool IsName(string Name) { int H = Animator.StringToHash(Name); return H == m_Short || H == m_Full; }
    }

    /// <summary>
    /// No controller is read: a state is the name played, its clip lasts 1 s, and normalizedTime runs
    /// with Time.time from the play; a cross-fade is in transition for its duration.
    /// </summary>
    public class Animator : Behaviour
    {
        class CState { public string m_Name; public float m_Start, m_Norm; }
        const float es_Length = 1f;
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        CState m_Current, m_Next;
        float m_TransitionEnd;

        internal static int StringToHash(string Name)
        {
            unchecked
            {
                uint H = 2166136261;
                foreach (char C in Name) H = (H ^ C) * 16777619;
                return (int)H;
            }
        }

        public void SetFloat(string Name, float Value) { m_Floats[StringToHash(Name)] = Value; }
        public float GetFloat(string Name) { float V; return m_Floats.TryGetValue(StringToHash(Name), out V) ? V : 0f; }

        /// <summary>
        /// Layer is ignored, since the stub keeps one state for all layers; Unity plays the state
        /// on the given layer.
        /// </summary>
        public void Play(string StateName, int Layer = -1, float NormalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(NormalizedTime) && m_Current != null && m_Current.m_Name == StateName) return;
            m_Current = new CState { m_Name = StateName, m_Start = Time.time, m_Norm = float.IsNegativeInfinity(NormalizedTime) ? 0f : NormalizedTime };
            m_Next = null;
        }
        public void PlayInFixedTime(string StateName, int Layer = -1, float FixedTime = float.NegativeInfinity)
        {
            Play(StateName, Layer, float.IsNegativeInfinity(FixedTime) ? FixedTime : FixedTime / es_Length);
        }
        public void CrossFadeInFixedTime(string StateName, float FixedTransitionDuration, int Layer = -1, float FixedTimeOffset = 0f)
        {
            Resolve();
            if (m_Current == null) { PlayInFixedTime(StateName, Layer, FixedTimeOffset); return; }
            m_Next = new CState { m_Name = StateName, m_Start = Time.time, m_Norm = FixedTimeOffset / es_Length };
            m_TransitionEnd = Time.time + FixedTransitionDuration;
        }

        void Resolve()
        {
            if (m_Next != null && Time.time >= m_TransitionEnd) { m_Current = m_Next; m_Next = null; }
        }

        public bool IsInTransition(int Layer) { Resolve(); return m_Next != null; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int Layer) { Resolve(); return Info(m_Current); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int Layer) { Resolve(); return m_Next == null ? default(AnimatorStateInfo) : Info(m_Next); }

        AnimatorStateInfo Info(CState S)
        {
            if (S == null) return new AnimatorStateInfo { m_Length = es_Length };
            return new AnimatorStateInfo
            {
                m_Short = StringToHash(S.m_Name), m_Full = StringToHash("Base Layer." + S.m_Name), m_Length = es_Length,
                m_Time = S.m_Norm + (Time.time - S.m_Start) / es_Length
            };
        }
    }

    /// <summary>Unity's bundle format is not read: a present file gives an empty bundle, a missing one null.</summary>
    public class AssetBundle : Object
    {
        readonly string[] m_Names = new string[0];
        public static AssetBundle LoadFromFile(string Path) { return File.Exists(Path) ? new AssetBundle { name = System.IO.Path.GetFileName(Path) } : null; }
        public string[] GetAllAssetNames() { return (string[])m_Names.Clone(); }
        public T LoadAsset<T>(string Name) where T : Object { return null; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum GraphicsTier { Tier1, Tier2, Tier3 }
    public enum IndexFormat { UInt16, UInt32 }
}
