// Stand-in for Unity's player loop (frames, MonoBehaviour messages, coroutines, Instantiate/Destroy), Time and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float Seconds) { m_Seconds = Seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitUntil;
        internal long m_Frame;
        internal bool m_Done;
        internal Coroutine() { }
    }

    // The operation that does the work (e.g. UnityWebRequest's send) overrides isDone.
    public class AsyncOperation : YieldInstruction { public virtual bool isDone { get { return true; } } }

    public static class Time
    {
        static readonly Stopwatch m_Clock = Stopwatch.StartNew();
        static double m_Time, m_UnscaledTime;
        public static float time { get { return (float)m_Time; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get { return (float)m_UnscaledTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return (float)m_Clock.Elapsed.TotalSeconds; } }
        public static int frameCount { get { return (int)PlayerLoop.FrameCount; } }

        internal static void Advance(float Dt)
        {
            unscaledDeltaTime = Dt;
            m_UnscaledTime += Dt;
            deltaTime = Dt * timeScale;
            m_Time += deltaTime;
        }
        internal static void Reset() { m_Time = m_UnscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
    }

    public static class PlayerLoop
    {
        public static bool QuitRequested;
        public static long FrameCount { get; private set; }

        internal static List<GameObject> m_Objects = new List<GameObject>();
        internal static List<MonoBehaviour> m_Behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal static List<Object> m_PendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> m_Methods = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame()
        {
            FrameCount++;
            // Time advances by a fixed step, not by wall time: 1/targetFrameRate, else 1/60. A
            // target of 30 gives 0.0333 s per frame. Unity measures the real time between frames.
            Time.Advance(Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60);
            m_Behaviours.RemoveAll(B => B.m_Destroyed);
            MonoBehaviour[] All = m_Behaviours.ToArray();
            foreach (var B in All)
                if (!B.m_Started && Live(B))
                {
                    B.m_Started = true;
                    if (Send(B, "Start") is IEnumerator Routine)
                        B.StartCoroutine(Routine);
                }
            SendAll(All, "Update");
            RunCoroutines(false);
            SendAll(All, "LateUpdate");
            foreach (var B in All)
                if (B.m_Started && Live(B) && B.GetComponent<Camera>() is Camera Cam && Cam.isActiveAndEnabled)
                    Send(B, "OnPreRender");
            Render();
            foreach (var Key in Input.KeysDown())
            {
                GUI.BeginFrame();   // a key event before the repaint, as Unity sends OnGUI once an event
                Event.current.type = EventType.KeyDown;
                Event.current.keyCode = Key;
                SendAll(All, "OnGUI");
            }
            // This stub runs only one repaint pass. Unity also sends a Layout event before each
            // event, so OnGUI runs at least twice per frame there.
            GUI.BeginFrame();
            SendAll(All, "OnGUI");
            RunCoroutines(true);
            while (m_PendingDestroy.Count > 0)
            {
                Object[] List = m_PendingDestroy.ToArray();
                m_PendingDestroy.Clear();
                foreach (var O in List)
                    DestroyNow(O);
            }
            Input.EndFrame();
        }

        public static void Quit()
        {
            foreach (var B in m_Behaviours.ToArray())
                if (!B.m_Destroyed && B.m_GameObject.activeInHierarchy)
                    Send(B, "OnApplicationQuit");
            foreach (var Go in m_Objects.ToArray())
                if (Go.transform.m_Parent == null)
                    DestroyNow(Go);
            m_PendingDestroy.Clear();
            m_Coroutines.Clear();
        }

        public static void SetFocus(bool Focus)
        {
            foreach (var B in m_Behaviours.ToArray())
                if (!B.m_Destroyed && B.m_GameObject.activeInHierarchy)
                    Send(B, "OnApplicationFocus", Focus);
        }

        public static void Reset()
        {
            foreach (var Go in m_Objects)
            {
                Go.m_Destroyed = true;
                foreach (var C in Go.m_Components)
                    C.m_Destroyed = true;
            }
            m_Objects.Clear();
            m_Behaviours.Clear();
            m_Coroutines.Clear();
            m_PendingDestroy.Clear();
            Resources.m_Cache.Clear();
            SceneManagement.SceneManager.m_ActiveScene = "";
            FrameCount = 0;
            Time.Reset();
            QuitRequested = false;
        }

        // The cameras' part: for each active camera (Camera.current), OnWillRenderObject on the objects of the renderers in
        // its view, then OnRenderImage(source, null = the screen) on the camera's own behaviours. A renderer that came into or
        // went out of every view gets OnBecameVisible/OnBecameInvisible. In view: the centre or a corner of its world box
        // inside the camera's frustum.
        static void Render()
        {
            var Renderers = new List<Renderer>();
            foreach (var Go in m_Objects.ToArray())
                foreach (var C in Go.m_Components)
                    if (C is Renderer R)
                        Renderers.Add(R);
            var Seen = new HashSet<Renderer>();
            foreach (var Go in m_Objects.ToArray())
            {
                if (!(Go.GetComponent<Camera>() is Camera Cam) || !Cam.isActiveAndEnabled)
                    continue;
                Camera.current = Cam;
                foreach (var R in Renderers)
                    if (R.enabled && R.gameObject.activeInHierarchy && InView(Cam, R.bounds))
                    {
                        Seen.Add(R);
                        SendTo(R.gameObject, "OnWillRenderObject");
                    }
                SendTo(Go, "OnRenderImage", new RenderTexture(Screen.width, Screen.height, 24), null);
            }
            Camera.current = null;
            foreach (var R in Renderers)
                if (R.isVisible != Seen.Contains(R))
                {
                    R.isVisible = !R.isVisible;
                    SendTo(R.gameObject, R.isVisible ? "OnBecameVisible" : "OnBecameInvisible");
                }
        }

        static bool InView(Camera Cam, Bounds B)
        {
            // This stub samples only 9 points, unlike Unity's test of the whole box against the
            // frustum. A box that spans the view with its centre and all corners outside counts as
            // invisible here.
            for (int i = 0; i < 9; i++)
            {
                Vector3 Corner = new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1);
                Vector3 S = Cam.WorldToScreenPoint(B.center + (i == 8 ? Vector3.zero : Vector3.Scale(B.extents, Corner)));
                if (S.z >= Cam.nearClipPlane && S.z <= Cam.farClipPlane && Cam.pixelRect.Contains(S))
                    return true;
            }
            return false;
        }

        static void SendTo(GameObject Go, string Message, params object[] Args)
        {
            foreach (var C in Go.m_Components.ToArray())
                if (C is MonoBehaviour B && B.m_Started && Live(B))
                    Send(B, Message, Args);
        }

        static bool Live(MonoBehaviour B) { return !B.m_Destroyed && B.isActiveAndEnabled; }
        static void SendAll(MonoBehaviour[] All, string Message) { foreach (var B in All) if (B.m_Started && Live(B)) Send(B, Message); }

        // A message is any instance method of that name (public or not) with that many parameters.
        internal static object Send(MonoBehaviour Mb, string Message, params object[] Args)
        {
            var Key = (Mb.GetType(), Message);
            if (!m_Methods.TryGetValue(Key, out MethodInfo Method))
            {
                for (Type T = Key.Item1; Method == null && T != typeof(MonoBehaviour); T = T.BaseType)
                    foreach (var M in T.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (M.Name == Message && M.GetParameters().Length == Args.Length)
                            Method = M;
                m_Methods[Key] = Method;
            }
            if (Method == null)
                return null;
            try
            {
                return Method.Invoke(Mb, Args);
            }
            catch (TargetInvocationException E)
            {
                Debug.LogException(E.InnerException);
                return null;
            }
        }

        internal static void Register(Component C, bool Active)
        {
            if (C is MonoBehaviour Mb)
            {
                m_Behaviours.Add(Mb);
                if (Active)
                    Awaken(Mb);
            }
        }

        static void Awaken(MonoBehaviour Mb)
        {
            Mb.m_Awoken = true;
            Send(Mb, "Awake");
            if (Mb.enabled && !Mb.m_Destroyed && Mb.m_GameObject.activeInHierarchy)
                Send(Mb, "OnEnable");
        }

        // activeInHierarchy of Go (and its self-active children) changed (or, on destroy, is about to go).
        internal static void ActivationChanged(GameObject Go, bool NowActive)
        {
            if (!Go.m_InScene)
                return;
            foreach (var C in Go.m_Components.ToArray())
            {
                if (!(C is MonoBehaviour Mb) || Mb.m_Destroyed || (NowActive && !Go.activeInHierarchy))
                    continue;
                if (!NowActive)
                {
                    Mb.StopAllCoroutines();
                    if (Mb.m_Awoken && Mb.enabled)
                        Send(Mb, "OnDisable");
                }
                else if (!Mb.m_Awoken)
                    Awaken(Mb);
                else if (Mb.enabled)
                    Send(Mb, "OnEnable");
            }
            foreach (var Child in Go.transform.m_Children.ToArray())
                if (Child.m_GameObject.m_ActiveSelf)
                    ActivationChanged(Child.m_GameObject, NowActive);
        }

        internal static void DestroyNow(Object O)
        {
            if (ReferenceEquals(O, null) || O.m_Destroyed)
                return;
            if (O is GameObject Go)
            {
                if (Go.activeInHierarchy)
                    ActivationChanged(Go, false);
                DestroyTree(Go);
                Go.transform.m_Parent?.m_Children.Remove(Go.transform);
            }
            else if (O is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (O is Component C)
            {
                if (C is MonoBehaviour Mb)
                {
                    Mb.StopAllCoroutines();
                    if (Mb.m_Awoken && Mb.enabled && Mb.m_GameObject.activeInHierarchy)
                        Send(Mb, "OnDisable");
                    if (Mb.m_Awoken)
                        Send(Mb, "OnDestroy");
                }
                C.m_GameObject.m_Components.Remove(C);
                C.m_Destroyed = true;
            }
            else
                O.m_Destroyed = true;
        }

        static void DestroyTree(GameObject Go)
        {
            foreach (var C in Go.m_Components.ToArray())
            {
                if (C is MonoBehaviour Mb && !Mb.m_Destroyed)
                {
                    Mb.StopAllCoroutines();
                    if (Mb.m_Awoken)
                        Send(Mb, "OnDestroy");
                }
                C.m_Destroyed = true;
            }
            foreach (var Child in Go.transform.m_Children.ToArray())
                DestroyTree(Child.m_GameObject);
            Go.m_Destroyed = true;
            m_Objects.Remove(Go);
        }

        internal static object Create(Type T)
        {
            try
            {
                return Activator.CreateInstance(T, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(T);
            }
        }

        // Instantiate: clones the GameObject hierarchy with its components; references into the clone are remapped.
        internal static Object Clone(Object Original, bool Place, Vector3 Position, Quaternion Rotation)
        {
            if (Original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject SrcGo = Original as GameObject ?? (Original as Component)?.m_GameObject;
            if (SrcGo == null)
                return Original.ShallowCopy();
            var Map = new Dictionary<Object, Object>();
            var Pairs = new List<(Component, Component)>();
            GameObject Root = CloneShell(SrcGo, null, Map, Pairs);
            foreach (var (Src, Dst) in Pairs)
                CopyFields(Src, Dst, Map);
            Root.name = SrcGo.name + "(Clone)";
            if (Place)
            {
                Root.transform.position = Position;
                Root.transform.rotation = Rotation;
            }
            foreach (var Pair in Map)
                if (Pair.Value is GameObject Go)
                {
                    Go.m_InScene = true;
                    m_Objects.Add(Go);
                }
                else if (Pair.Value is MonoBehaviour Mb)
                    m_Behaviours.Add(Mb);
            if (Root.m_ActiveSelf)
                ActivationChanged(Root, true);
            return Map[Original];
        }

        static GameObject CloneShell(GameObject Src, Transform Parent, Dictionary<Object, Object> Map, List<(Component, Component)> Pairs)
        {
            var Go = new GameObject(Src.name, false) { layer = Src.layer, m_ActiveSelf = Src.m_ActiveSelf };
            Transform T = Go.transform;
            Map[Src] = Go;
            Map[Src.transform] = T;
            T.localPosition = Src.transform.localPosition;
            T.localRotation = Src.transform.localRotation;
            T.localScale = Src.transform.localScale;
            if (Parent != null)
            {
                T.m_Parent = Parent;
                Parent.m_Children.Add(T);
            }
            foreach (var C in Src.m_Components)
                if (!(C is Transform))
                {
                    var D = (Component)Create(C.GetType());
                    D.m_GameObject = Go;
                    Go.m_Components.Add(D);
                    Map[C] = D;
                    Pairs.Add((C, D));
                }
            foreach (var Child in Src.transform.m_Children)
                CloneShell(Child.m_GameObject, T, Map, Pairs);
            return Go;
        }

        // Engine components copy all their state; game scripts their serialized (public) fields, as Unity does.
        static void CopyFields(Component Src, Component Dst, Dictionary<Object, Object> Map)
        {
            bool Engine = Src.GetType().Assembly == typeof(Object).Assembly;
            // This stub skips private fields marked SerializeField and copies public fields of any
            // type. Unity copies what it serializes, which includes the first and excludes types
            // such as dictionaries.
            for (Type T = Src.GetType(); T != typeof(MonoBehaviour) && T != typeof(Behaviour) && T != typeof(Component); T = T.BaseType)
                foreach (var F in T.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Engine || (F.IsPublic && !F.IsInitOnly && !F.IsDefined(typeof(NonSerializedAttribute), false)))
                        F.SetValue(Dst, Remap(F.GetValue(Src), Map));
            if (Src is Behaviour B)
                ((Behaviour)Dst).m_Enabled = B.enabled;
        }

        static object Remap(object Value, Dictionary<Object, Object> Map)
        {
            if (Value is Object O)
                return Map.TryGetValue(O, out Object Mapped) ? Mapped : O;
            // Only arrays are remapped. A List of Object references is passed over as is, so it
            // still points at the original's objects, whereas Unity remaps such lists as it does
            // arrays.
            if (!(Value is Array A))
                return Value;
            var Copy = (Array)A.Clone();
            if (typeof(Object).IsAssignableFrom(A.GetType().GetElementType()))
                for (int i = 0; i < Copy.Length; i++)
                    Copy.SetValue(Remap(Copy.GetValue(i), Map), i);
            return Copy;
        }

        // Each coroutine steps at most once a phase; one that waits on a coroutine ended in this phase resumes in it.
        static void RunCoroutines(bool EndOfFrame)
        {
            var Stepped = new HashSet<Coroutine>();
            for (bool Again = true; Again;)
            {
                Again = false;
                foreach (var C in m_Coroutines.ToArray())
                    if (!C.m_Done && !Stepped.Contains(C) && Ready(C, EndOfFrame))
                    {
                        Stepped.Add(C);
                        Step(C);
                        Again = true;
                    }
            }
            m_Coroutines.RemoveAll(C => C.m_Done);
        }

        static bool Ready(Coroutine C, bool EndOfFrame)
        {
            if (C.m_Wait is WaitForEndOfFrame || EndOfFrame)
                return C.m_Wait is WaitForEndOfFrame && EndOfFrame;
            if (C.m_Frame == FrameCount)
                return false;
            switch (C.m_Wait)
            {
                case WaitForSeconds _: return Time.time >= C.m_WaitUntil;
                case Coroutine Other: return Other.m_Done;
                case AsyncOperation Op: return Op.isDone;
                // WaitForFixedUpdate lands here and resumes in the next frame's pass after Update.
                // Unity resumes it after the next physics step.
                default: return true;
            }
        }

        // Runs the coroutine to its next yield (nested IEnumerators run inside it).
        internal static void Step(Coroutine C)
        {
            C.m_Frame = FrameCount;
            while (!C.m_Done)
            {
                IEnumerator Top = C.m_Stack.Peek();
                bool More;
                try
                {
                    More = Top.MoveNext();
                }
                catch (Exception E)
                {
                    Debug.LogException(E);
                    C.m_Done = true;
                    break;
                }
                if (!More)
                {
                    C.m_Stack.Pop();
                    C.m_Done = C.m_Stack.Count == 0;
                    continue;
                }
                object Yielded = Top.Current;
                if (Yielded is IEnumerator Nested)
                {
                    C.m_Stack.Push(Nested);
                    continue;
                }
                if (Yielded is WaitForSeconds Wait)
                    C.m_WaitUntil = Time.time + Wait.m_Seconds;
                C.m_Wait = Yielded;
                break;
            }
        }
    }
}
