/*
 * Pairs an EBoundedType with a GameObject. Save writes only the type, as one byte, so Load
 * restores the type and leaves the object null; Set copies both from another instance, or resets
 * to e_None on null.
 */
using UnityEngine;

public class CBoundObj
{
	public static CBoundObj		m_Default;
	public EBoundedType			m_Type;
	public GameObject			m_Obj;

	public CBoundObj()
	{
		m_Type = EBoundedType.e_None;
		m_Obj = null;
	}
	
	public void Save(CTooFile Fp)
	{
		Fp.WriteByte((byte) m_Type);
	}
	
	public bool Load(CTooFile Fp)
	{
		bool R = true;

		m_Type = (EBoundedType) Fp.ReadByte();
		m_Obj = null;

		return R;
	}

	public void Set(CBoundObj Obj)
	{
		if(Obj != null)
		{
			m_Type = Obj.m_Type;
			m_Obj = Obj.m_Obj;
		}
		else
		{
			m_Obj = null;
			m_Type = EBoundedType.e_None;
		}
	}
}
