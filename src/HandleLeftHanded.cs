using UnityEngine;

using RootMotion.FinalIK;

/// <summary>
/// Allows IK setups to work in left-handed coordinate space.
/// </summary>
public class HandleLeftHanded : MonoBehaviour
{
    private FullBodyBipedIK ik;
    private PlantHeels m_PlantHeel = null;
    float m_PrevScaleX = 0;

    // Find the IK component
    void Start()
    {
        ik = GetComponent<FullBodyBipedIK>();

        if (ik == null)
        {
            Debug.LogError("HandleLeftHanded needs to be added to the same GameObject as FullBodyBipedIK!");
            enabled = false;
            return;
        }

        m_PrevScaleX = transform.localScale.x;
        m_PlantHeel = GetComponent<PlantHeels>();
        ik.solver.OnPreUpdate += OnPreUpdate;
        ik.solver.OnPostUpdate += OnPostUpdate;
    }

    private void Update()
    {
		// The product is negative only when the x scale changed sign since the last flip. A zero
		// on either side never triggers it.
		if (m_PrevScaleX * transform.localScale.x < 0)
		{
			m_PrevScaleX = transform.localScale.x;
            // Scaling changed side
		    ik.solver.Initiate(ik.references.root);
		    if (m_PlantHeel != null)
		        m_PlantHeel.ScalingUpdated(true);
		}
    }

    // Invert stuff, only while left-handed (the sign Update last saw); the solver runs these around each solve
    void OnPreUpdate()
    {
        if (!enabled || m_PrevScaleX > 0)
        {
            return;
        }

        InvertHandScale(true);

        for (int i = 0; i < ik.solver.effectors.Length; i++)
        {
            // X offsets are negated so effectors stay on the right side while the scale is
            // flipped.
            ik.solver.effectors[i].positionOffset.x *= -1;
        }
    }

    // Restore the transform
    void OnPostUpdate()
    {
        if (!enabled || m_PrevScaleX > 0)
        {
            return;
        }

        InvertHandScale(false);
    }

    void OnDestroy()
    {
        if (ik != null)
        {
            ik.solver.OnPreUpdate -= OnPreUpdate;
            ik.solver.OnPostUpdate -= OnPostUpdate;
        }
    }

    void InvertHandScale(bool SetToRightHanded)
    {
        var scale = transform.localScale;
        // With true this flips only a negative x scale; with false it flips only a positive one.
        if ((scale.x > 0) ^ SetToRightHanded) // set to right-handed is if we're currently left-handed!
        {
            scale.x *= -1f;
            transform.localScale = scale;
        }
    }
}
