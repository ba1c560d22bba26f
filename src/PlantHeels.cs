/*
 * Keeps each foot planted when the solved pelvis drops by running an extra limb IK solve per leg
 * after the FullBodyBipedIK solve. Start finds the FBBIK component and launches DelayedStart,
 * which builds the two Leg objects and subscribes to the solver's pre- and post-update events.
 * OnPreUpdate records the pelvis height before the solve, and OnPostUpdate hands the change in
 * that height to each Leg. ScalingUpdated re-measures each leg's rest heel and toe heights.
 */
using UnityEngine;
using System.Collections;

using RootMotion;
using RootMotion.FinalIK;

/// <summary>
/// Keeps the feet of FBBIK planted when the pelvis moves.
/// </summary>
public class PlantHeels : MonoBehaviour
{
    public bool m_DelayStart = true;
    public bool m_Ignore = false;
    public Transform leftToes;
    public Transform rightToes;

    [System.NonSerialized]
    public Leg[] legs = new Leg[2];

    private FullBodyBipedIK ik;
    private float pelvisY;
    private bool m_InitDone = false;

    void Start()
    {
        ik = GetComponent<FullBodyBipedIK>();

        if (ik == null)
        {
            Debug.LogError("PlantHeels needs to be added to the same GameObject as FullBodyBipedIK!");
            enabled = false;
            return;
        }
        StartCoroutine(DelayedStart());
    }

    public IEnumerator DelayedStart(bool AllowDelaying = true)
    {
        if (m_DelayStart && AllowDelaying)
        {
            // The legs are built two frames later, so their rest heights are measured from the
            // pose at that time.
            yield return null;
            yield return null;
        }

        legs[0] = new Leg(transform, ik.references.leftThigh, ik.references.leftCalf, ik.references.leftFoot, leftToes, AvatarIKGoal.LeftFoot);

        legs[1] = new Leg(transform, ik.references.rightThigh, ik.references.rightCalf, ik.references.rightFoot, rightToes, AvatarIKGoal.RightFoot);

        // ScalingUpdated can run DelayedStart again; this flag rebuilds the legs without adding
        // duplicate event handlers.
        if (!m_InitDone)
        {
            ik.solver.OnPreUpdate += OnPreUpdate;
            ik.solver.OnPostUpdate += OnPostUpdate;
            m_InitDone = true;
        }
    }

    private void Uninit()
    {
        if (ik != null)
        {
            ik.solver.OnPreUpdate -= OnPreUpdate;
            ik.solver.OnPostUpdate -= OnPostUpdate;
            m_InitDone = false;
        }
    }

    public void ScalingUpdated(bool InitiateSolver, float RootScaling = 1f)
    {
        if (!enabled)
        {
            return;
        }
        if (legs[0] == null)
        {
            // With delaying off the coroutine has no yield, so StartCoroutine runs it to the end
            // and the legs exist before the next line.
            StartCoroutine(DelayedStart(false));
        }
        legs[0].ScalingUpdated(InitiateSolver, RootScaling);
        legs[1].ScalingUpdated(InitiateSolver, RootScaling);
    }

    void OnPreUpdate()
    {
        pelvisY = ik.references.pelvis.position.y;
    }

    void OnPostUpdate()
    {
        if (!enabled || m_Ignore)
        {
            return;
        }

        float pelvisOffset;
        // Positive when the solve raised the pelvis, negative when it lowered it.
        pelvisOffset = ik.references.pelvis.position.y - pelvisY;

        foreach (Leg leg in legs)
        {
            leg.Update(pelvisOffset);
        }
    }

    void OnDestroy()
    {
        Uninit();
    }

    public class Leg
    {
        public IKSolverLimb solver;
        public Transform root;
        public Transform toes;
        public float toeHeight;
        public float heelHeight = 0.06f;

        public Leg(Transform root, Transform thigh, Transform calf, Transform foot, Transform toes, AvatarIKGoal goal)
        {
            this.root = root;
            this.toes = toes;

            // Setup IK
            solver = new IKSolverLimb(goal);
            solver.SetChain(thigh, calf, foot, root);
            // Only position is solved here; the foot's rotation is set by hand after the solve.
            solver.IKPositionWeight = 1f;
            solver.IKRotationWeight = 0f;

            // Get the the original relative heel and toe heights
            ScalingUpdated();
        }

        /// <summary>
        /// Call this when you're doing something that may change the scaling of the character, or at initialization!
        /// </summary>
        public void ScalingUpdated(bool InitiateSolver = true, float RootScaling = 1f)
        {
            Transform foot = solver.bone3.transform;
            // Get the the original relative heel and toe heights
            heelHeight = (foot.position.y - root.position.y) * RootScaling;
            toeHeight = (toes.position.y - root.position.y) * RootScaling;

            if (InitiateSolver)
            {
                solver.Initiate(root);
            }

            // Logged in centimetres, so a height of 0.06 prints as 6.0cm.
            Debug.LogFormat("\tPlantHeel: heelHeight = {0:0.0}cm ; toeHeight = {1:0.0}cm\n", heelHeight * 100, toeHeight * 100);
        }

        public void Update(float pelvisOffset)
        {
            // Toe position before the solve, used afterwards to turn the foot so the toes return
            // here.
            Vector3 toesPosition = toes.position;

            // Get relative foot and toe heights
            float footHeight = solver.bone3.transform.position.y - root.position.y;
            // Now the foot's lift above its rest heel height.
            footHeight -= heelHeight;

            // Only a dropping pelvis counts, and the foot never goes below rest: pelvis down 0.1
            // with the foot lifted 0.04 gives -0.04; pelvis up gives 0.
            float offset = Mathf.Clamp(pelvisOffset, -footHeight, 0f);

            // Toe lift above rest; the lerp below keeps the full offset at 0.01 and removes it by
            // 0.21, where the interpolation argument reaches 1.
            float toesHeight = toes.position.y - root.position.y;
            toesHeight -= toeHeight;

            // Tend the foot height to zero near the toe transition
            offset = Mathf.Lerp(offset, 0f, Interp.Float((toesHeight - 0.01f) * 5f, InterpolationMode.InOutQuintic));

            // Rotate the foot position towards the desired ankle position
            Vector3 footToToes = solver.bone3.transform.position - toes.position;
            Vector3 footDestination = solver.bone3.transform.position + Vector3.up * offset;
            // Swings the foot about the toes toward the lowered ankle point, keeping the
            // foot-to-toe distance.
            Quaternion rotate = Quaternion.FromToRotation(footToToes, footDestination - toes.position);
            solver.IKPosition = toes.position + rotate * footToToes;

            solver.Update();

            // Rotate the foot so that the toes stay planted
            Quaternion footRotate = Quaternion.FromToRotation(toes.position - solver.bone3.transform.position, toesPosition - solver.bone3.transform.position);
            // Pre-multiplying applies the correction in world space.
            solver.bone3.transform.rotation = footRotate * solver.bone3.transform.rotation;
        }
    }
}
