/*
 * Extends a CPositionF point with a second vector t and two floats u and v. Clear and CopyFrom
 * handle the base x, y, z plus these extra fields.
 */
using UnityEngine;

public class CPoint3DR : CPositionF
{
	public float u, v;
	public CPositionF t = new CPositionF();
	
	public CPoint3DR () {}
	
	new public void Clear()
	{
		base.Clear();
		t.Clear();
		u = v = 0;
	}
	
	public CPoint3DR CopyFrom(CPoint3DR pt)
	{
		base.CopyFrom(pt);
		// Values are copied into this instance's own t, so the two points do not share a t object.
		t.CopyFrom(pt.t);
		u = pt.u;
		v = pt.v;
		return this;
	}
}
