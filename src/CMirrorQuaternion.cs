/*
 * Keeps a transform's local rotation mirrored about a chosen axis every frame, and offers
 * inspector commands that mirror, invert or remap it once. LateUpdate remembers the last rotation
 * it wrote. If nothing else changed the rotation, it returns early, or, when only the axis
 * changed, re-mirrors the stored unmirrored base. If something else changed it, that value becomes
 * the new base. With m_SwapWith set, the two transforms exchange mirrored rotations.
 */
using UnityEngine;

public class CMirrorQuaternion : MonoBehaviour
{
	public EAxis m_Axis;
	public Transform m_NewParent;
	public Transform m_SwapWith;

	Quaternion m_PrevRotation,m_BaseRotation;
	EAxis m_PrevAxis;

	public enum EAxis
	{
		e_None, e_X,e_Y,e_Z,
		e_RotX180, e_RotY180, e_RotZ180
	};

	void Start()
	{
		if (m_NewParent != null)
		{
			// Passing false keeps the local position and rotation values instead of preserving the
			// world pose.
			transform.SetParent (m_NewParent, false);
		}
	}

	void LateUpdate()
	{
		Quaternion rot = transform.localRotation;
		if (rot.Equals (m_PrevRotation) && m_PrevAxis == m_Axis)
		{
			return;
		}
		if (m_PrevAxis != m_Axis && rot.Equals (m_PrevRotation))
		{
			rot = m_BaseRotation;
		}
		else
		{
			m_BaseRotation = rot;
		}
		if (m_SwapWith != null)
		{
			rot = m_SwapWith.localRotation;
			m_SwapWith.localRotation = Mirror (m_BaseRotation);

		}
		rot = Mirror (rot);
		transform.localRotation = rot;
		m_PrevRotation = rot;
		m_PrevAxis = m_Axis;
	}

	Quaternion Mirror(Quaternion Rot)
	{
		switch (m_Axis)
		{
		case EAxis.e_X:
			// Reflecting across the plane normal to X keeps x and w and negates y and z; the Y and
			// Z cases follow the same pattern.
			return new Quaternion (Rot.x, -Rot.y, -Rot.z, Rot.w);

		case EAxis.e_Y:
			return new Quaternion (-Rot.x, Rot.y, -Rot.z, Rot.w);

		case EAxis.e_Z:
			return new Quaternion (-Rot.x, -Rot.y, Rot.z, Rot.w);

		// The half turn is multiplied on the left, so it is applied after Rot.
		case EAxis.e_RotX180:
			return Quaternion.Euler (180, 0, 0) * Rot;

		case EAxis.e_RotY180:
			return Quaternion.Euler (0, 180, 0) * Rot;

		case EAxis.e_RotZ180:
			return Quaternion.Euler (0, 0, 180) * Rot;
		}
		// e_None and any unlisted value return Rot unchanged.
		return Rot;
	}

	[ContextMenu("MirrorOnX")][EditorButton]
	public void MirrorOnX ()
	{
		MirrorLocalRotation (EAxis.e_X);
	}

	[ContextMenu ("MirrorOnY")][EditorButton]
	public void MirrorOnY()
	{
		MirrorLocalRotation (EAxis.e_Y);
	}

	[ContextMenu ("MirrorOnZ")][EditorButton]
	public void MirrorOnZ()
	{
		MirrorLocalRotation (EAxis.e_Z);
	}

	[ContextMenu("Mirror With Current Axis")][EditorButton]
	public void MirrorOnCurrent()
	{
		MirrorLocalRotation (m_Axis);
	}

	void MirrorLocalRotation(EAxis Axis)
	{
		m_Axis = Axis;
		transform.localRotation = Mirror (transform.localRotation);
	}

	[ContextMenu ("Invert Local Rotation")][EditorButton]
	public void Invert()
	{
		Quaternion rot = transform.localRotation;
		// Negating only w gives minus the conjugate, which for a unit quaternion is the same
		// rotation as its inverse.
		rot.w = -rot.w;
		transform.localRotation = rot;
	}

	[ContextMenu ("Fix woman's Bone_rocket")][EditorButton]
	public void FixWomanBoneRacket()
	{
		// X+90° puis Y-90°
		Vector3 pos = transform.localPosition;
		// This remap equals applying R1 * R2 below to the position: (x,y,z) becomes (-z,-x,y),
		// e.g. (1,2,3) becomes (-3,-1,2).
		transform.localPosition = new Vector3 (-pos.z, -pos.x, pos.y);

		Quaternion rot = transform.localRotation;
		Quaternion R1 = Quaternion.AngleAxis(90f, Vector3.right);
		Quaternion R2 = Quaternion.AngleAxis(-90f, Vector3.up);
		transform.localRotation = R1 * R2 * rot; 
	}
}
