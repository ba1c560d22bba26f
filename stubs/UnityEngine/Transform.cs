// Stand-in for Unity's UnityEngine.Transform (the scene hierarchy and its local/world placement).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero, m_LocalScale = Vector3.one;
        Quaternion m_LocalRotation = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null)
                    return m_LocalScale;
                Vector3 P = m_Parent.lossyScale;
                return new Vector3(P.x * m_LocalScale.x, P.y * m_LocalScale.y, P.z * m_LocalScale.z);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 Local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? Local : m_Parent.localToWorldMatrix * Local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }

        public Vector3 TransformPoint(Vector3 Point) { return localToWorldMatrix.MultiplyPoint3x4(Point); }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int Index) { return m_Children[Index]; }

        public void SetParent(Transform Parent, bool WorldPositionStays)
        {
            // Nothing stops a descendant from becoming the parent, unlike Unity, which refuses it;
            // such a cycle would make position and lossyScale recurse without end.
            if (Parent == m_Parent)
                return;
            Vector3 Pos = position, Scale = lossyScale;
            Quaternion Rot = rotation;
            bool WasActive = m_GameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = Parent;
            Parent?.m_Children.Add(this);
            if (WorldPositionStays)
            {
                position = Pos;
                rotation = Rot;
                Vector3 P = Parent == null ? Vector3.one : Parent.lossyScale;
                m_LocalScale = new Vector3(Div(Scale.x, P.x), Div(Scale.y, P.y), Div(Scale.z, P.z));
            }
            if (WasActive != m_GameObject.activeInHierarchy)
                PlayerLoop.ActivationChanged(m_GameObject, !WasActive);
        }

        static float Div(float A, float B) { return B == 0 ? A : A / B; }
    }
}
