// Stand-in for RootMotion's FinalIK: the full-body biped component's references/solver hooks, and the limb solver (two-bone IK solved for real).
using UnityEngine;

namespace RootMotion
{
    public class BipedReferences
    {
        public Transform root, pelvis, leftThigh, leftCalf, leftFoot, rightThigh, rightCalf, rightFoot;
    }

    public enum InterpolationMode { None, InOutQuintic }

    public class Interp
    {
        // Quintic ease in-out (6t^5 - 15t^4 + 10t^3), unclamped.
        public static float Float(float t, InterpolationMode mode)
        {
            return mode == InterpolationMode.InOutQuintic ? t * t * t * (t * (6f * t - 15f) + 10f) : t;
        }
    }
}

namespace RootMotion.FinalIK
{
    public abstract class IKSolver
    {
        public delegate void UpdateDelegate();
        public UpdateDelegate OnPreUpdate, OnPostUpdate;
        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;
        public bool initiated { get; private set; }
        protected Transform root;

        public void Initiate(Transform Root)
        {
            root = Root;
            initiated = OnInitiate();
        }

        public void Update()
        {
            if (OnPreUpdate != null) OnPreUpdate();
            if (initiated) OnUpdate();
            if (OnPostUpdate != null) OnPostUpdate();
        }

        protected abstract bool OnInitiate();
        protected abstract void OnUpdate();
    }

    public class IKEffector
    {
        public Vector3 positionOffset;
    }

    // The full-body solve itself is not rebuilt: an update runs the hooks, moves the pelvis (and what hangs under it) by the
    // body effector's offset (effectors[0]) and consumes the per-frame effector offsets.
    public class IKSolverFullBodyBiped : IKSolver
    {
        public IKEffector[] effectors = { new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector() };
        internal Transform m_Pelvis;

        protected override bool OnInitiate() { return root != null; }
        protected override void OnUpdate()
        {
            if (m_Pelvis != null) m_Pelvis.position += effectors[0].positionOffset;
            foreach (IKEffector e in effectors) e.positionOffset = Vector3.zero;
        }
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        void Start() { solver.m_Pelvis = references.pelvis; solver.Initiate(references.root != null ? references.root : transform); }
        void LateUpdate() { solver.Update(); }
    }

    public class IKSolverTrigonometric : IKSolver
    {
        public class TrigonometricBone
        {
            public Transform transform;
        }

        public TrigonometricBone bone1 = new TrigonometricBone(), bone2 = new TrigonometricBone(), bone3 = new TrigonometricBone();
        public Quaternion IKRotation = Quaternion.identity;
        public float IKRotationWeight = 1f;
        Vector3 m_LocalBendNormal = Vector3.right;

        public bool SetChain(Transform Bone1, Transform Bone2, Transform Bone3, Transform Root)
        {
            bone1.transform = Bone1;
            bone2.transform = Bone2;
            bone3.transform = Bone3;
            Initiate(Root);
            return initiated;
        }

        protected override bool OnInitiate()
        {
            if (bone1.transform == null || bone2.transform == null || bone3.transform == null || root == null)
            {
                return false;
            }
            IKPosition = bone3.transform.position;
            IKRotation = bone3.transform.rotation;
            Vector3 Normal = BendNormal();
            if (Normal.sqrMagnitude > 1E-10f)
            {
                m_LocalBendNormal = Quaternion.Inverse(root.rotation) * Normal.normalized;
            }
            return true;
        }

        Vector3 BendNormal()
        {
            Vector3 A = bone1.transform.position, B = bone2.transform.position, C = bone3.transform.position;
            return Vector3.Cross(B - A, C - B);
        }

        // Law of cosines in the limb's bend plane: bone1 turns so the middle joint reaches its place, then bone2 turns onto the target.
        protected override void OnUpdate()
        {
            float Weight = Mathf.Clamp01(IKPositionWeight);
            if (Weight > 0f)
            {
                Vector3 A = bone1.transform.position, B = bone2.transform.position, C = bone3.transform.position;
                float La = (B - A).magnitude, Lb = (C - B).magnitude;
                Vector3 Target = C + (IKPosition - C) * Weight, ToTarget = Target - A;
                float D = Mathf.Clamp(ToTarget.magnitude, Mathf.Abs(La - Lb) + 1E-05f, La + Lb - 1E-05f);
                Vector3 Dir = ToTarget.sqrMagnitude > 1E-10f ? ToTarget.normalized : (C - A).normalized;
                Vector3 Normal = BendNormal();
                if (Normal.sqrMagnitude < 1E-10f)
                {
                    Normal = root.rotation * m_LocalBendNormal;
                }
                Vector3 Knee = Vector3.Cross(Dir, Normal).normalized;
                float X = (La * La - Lb * Lb + D * D) / (2f * D), H = Mathf.Sqrt(Mathf.Max(La * La - X * X, 0f));
                Vector3 NewB = A + Dir * X + Knee * H;
                bone1.transform.rotation = Quaternion.FromToRotation(B - A, NewB - A) * bone1.transform.rotation;
                B = bone2.transform.position;
                C = bone3.transform.position;
                bone2.transform.rotation = Quaternion.FromToRotation(C - B, A + Dir * D - B) * bone2.transform.rotation;
            }
            float RotationWeight = Mathf.Clamp01(IKRotationWeight);
            if (RotationWeight > 0f)
            {
                Quaternion From = bone3.transform.rotation, To = IKRotation;
                float Sign = Quaternion.Dot(From, To) < 0f ? -1f : 1f;
                bone3.transform.rotation = Quaternion.Normalize(new Quaternion(From.x + (To.x * Sign - From.x) * RotationWeight, From.y + (To.y * Sign - From.y) * RotationWeight,
                    From.z + (To.z * Sign - From.z) * RotationWeight, From.w + (To.w * Sign - From.w) * RotationWeight));
            }
        }
    }

    public class IKSolverLimb : IKSolverTrigonometric
    {
        public AvatarIKGoal goal;

        public IKSolverLimb(AvatarIKGoal Goal) { goal = Goal; }
    }
}
