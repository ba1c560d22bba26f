// Stand-in for Unity's UnityEngine object model (Object, GameObject, Component, Behaviour, MonoBehaviour, attributes).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        static bool IsNull(Object O) { return ReferenceEquals(O, null) || O.m_Destroyed; }
        public static bool operator ==(Object A, Object B) { bool An = IsNull(A), Bn = IsNull(B); return An || Bn ? An && Bn : ReferenceEquals(A, B); }
        public static bool operator !=(Object A, Object B) { return !(A == B); }
        public static implicit operator bool(Object O) { return !IsNull(O); }
        public override bool Equals(object Other) { return Other is Object O ? this == O : Other == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object Obj) { if (!IsNull(Obj)) PlayerLoop.m_PendingDestroy.Add(Obj); }
        public static void DestroyImmediate(Object Obj) { PlayerLoop.DestroyNow(Obj); }
        public static void DontDestroyOnLoad(Object Target) { }  // scenes are not loaded: nothing is unloaded

        public static Object Instantiate(Object Original) { return PlayerLoop.Clone(Original, false, default, default); }
        public static T Instantiate<T>(T Original) where T : Object { return (T)PlayerLoop.Clone(Original, false, default, default); }
        public static Object Instantiate(Object Original, Vector3 Position, Quaternion Rotation) { return PlayerLoop.Clone(Original, true, Position, Rotation); }

        internal Object ShallowCopy() { var Copy = (Object)MemberwiseClone(); Copy.m_Destroyed = false; return Copy; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_InScene;
        readonly Transform m_Transform;
        /// <summary>
        /// This stub keeps any value. Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject(string Name) : this(Name, true) { }
        internal GameObject(string Name, bool InScene)
        {
            name = Name;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            m_InScene = InScene;
            if (InScene)
                PlayerLoop.m_Objects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return m_InScene && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); } }

        public void SetActive(bool Value)
        {
            if (m_ActiveSelf == Value)
                return;
            bool Before = activeInHierarchy;
            m_ActiveSelf = Value;
            if (Before != activeInHierarchy)
                PlayerLoop.ActivationChanged(this, !Before);
        }

        public static GameObject Find(string Name)
        {
            string[] Path = Name.TrimStart('/').Split('/');
            foreach (var Go in PlayerLoop.m_Objects)
            {
                if (Go.m_Destroyed || !Go.activeInHierarchy || Go.name != Path[Path.Length - 1])
                    continue;
                Transform T = Go.m_Transform;
                int i = Path.Length - 2;
                for (; i >= 0 && T.m_Parent != null && T.m_Parent.name == Path[i]; i--)
                    T = T.m_Parent;
                if (i < 0 && (Name[0] != '/' || T.m_Parent == null))
                    return Go;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type ComponentType)
        {
            // This stub adds a second Transform without complaint. Unity refuses it with an error,
            // since a GameObject holds exactly one Transform.
            var C = (Component)PlayerLoop.Create(ComponentType);
            C.m_GameObject = this;
            m_Components.Add(C);
            if (m_InScene)
                PlayerLoop.Register(C, activeInHierarchy);
            return C;
        }

        public T GetComponent<T>() { foreach (var C in m_Components) if (C is T Found) return Found; return default; }
        public T GetComponentInChildren<T>(bool IncludeInactive = false) { var All = GetComponentsInChildren<T>(IncludeInactive); return All.Length > 0 ? All[0] : default; }
        public T[] GetComponentsInChildren<T>(bool IncludeInactive = false)
        {
            var List = new List<T>();
            CollectInChildren(List, IncludeInactive);
            return List.ToArray();
        }
        void CollectInChildren<T>(List<T> List, bool IncludeInactive)
        {
            if (!IncludeInactive && !activeInHierarchy)
                return;
            foreach (var C in m_Components)
                if (C is T Found)
                    List.Add(Found);
            foreach (var Child in m_Transform.m_Children)
                Child.m_GameObject.CollectInChildren(List, IncludeInactive);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool IncludeInactive = false) { return m_GameObject.GetComponentInChildren<T>(IncludeInactive); }
        public T[] GetComponentsInChildren<T>(bool IncludeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(IncludeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour Mb && Mb.m_Awoken && !m_Destroyed && m_GameObject.activeInHierarchy)
                    PlayerLoop.Send(Mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        public Coroutine StartCoroutine(IEnumerator Routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the game object '{0}' is inactive!", name);
                return null;
            }
            var C = new Coroutine { m_Owner = this };
            C.m_Stack.Push(Routine);
            PlayerLoop.m_Coroutines.Add(C);
            PlayerLoop.Step(C);
            return C;
        }
        public void StopCoroutine(Coroutine Routine) { if (Routine != null) Routine.m_Done = true; }
        public void StopAllCoroutines() { foreach (var C in PlayerLoop.m_Coroutines) if (ReferenceEquals(C.m_Owner, this)) C.m_Done = true; }
    }

    public class ContextMenuAttribute : Attribute { public ContextMenuAttribute(string Name) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string Name) { } }
    public class ExecuteInEditModeAttribute : Attribute { }
    public class AddComponentMenuAttribute : Attribute { public AddComponentMenuAttribute(string Name) { } }
}
