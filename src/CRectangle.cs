/*
 * Axis-aligned rectangle stored as four edges xl, yu, xr, yd, with yu the lower y bound and yd the
 * upper. And and Or change this rectangle in place and return it for chaining, while the & and |
 * operators build a new one. Converting to bool tells whether neither axis has inverted edges.
 */
using System;
using UnityEngine;

// Just like Unity's Rect, but with useful operators
public class CRectangle
{
	public float xl;
	public float yu;
	public float xr;
	public float yd;

	public CRectangle ()
	{}

	/// <summary>
	/// Omitted edges default to 0, so new CRectangle(5) has xl 5 &gt; xr 0 and converts to false.
	/// </summary>
	public CRectangle (float _xl, float _yu = 0, float _xr = 0, float _yd = 0)
	{
		xl = _xl;
		yu = _yu;
		xr = _xr;
		yd = _yd;
	}

	public CRectangle (CRectangle Other)
	{
		CopyFrom (Other);
	}

	public void CopyFrom (CRectangle Other)
	{
		xl = Other.xl;
		yu = Other.yu;
		xr = Other.xr;
		yd = Other.yd;
	}

	public void Clear ()
	{
		xl = yu = xr = yd = 0;
	}

	public bool In (float x, float y)
	{
		// Half-open: with edges 0,0,10,10, the point (0,0) is inside and (10,5) is not.
		return x >= xl && x < xr && y >= yu && y < yd;
	}

	public CRectangle And (CRectangle Rect)
	{
		// Intersection: keeps the larger left and top edges and the smaller right and bottom
		// edges.
		if (xl < Rect.xl)
			xl = Rect.xl;
		if (xr > Rect.xr)
			xr = Rect.xr;
		if (yu < Rect.yu)
			yu = Rect.yu;
		if (yd > Rect.yd)
			yd = Rect.yd;
		return this;
	}

	public CRectangle Or (CRectangle Rect)
	{
		// Grows to the bounding box of both rectangles.
		if (xl > Rect.xl)
			xl = Rect.xl;
		if (xr < Rect.xr)
			xr = Rect.xr;
		if (yu > Rect.yu)
			yu = Rect.yu;
		if (yd < Rect.yd)
			yd = Rect.yd;
		return this;
	}

	public float this [int Index]
	{
		get
		{
			switch (Index)
			{
			case 0:
				return xl;
			case 1:
				return yu;
			case 2:
				return xr;
			case 3:
				return yd;
			default:
				// Indices 0..3 map to xl, yu, xr, yd; any other index throws.
				throw new InvalidOperationException ("Index " + Index + "for Rectangle is out of range");
			}
		}
		set
		{
			switch (Index)
			{
			case 0:
				xl = value;
				break;
			case 1:
				yu = value;
				break;
			case 2:
				xr = value;
				break;
			case 3:
				yd = value;
				break;
			default:
				throw new InvalidOperationException ("Index " + Index + "for Rectangle is out of range");
			}
		}
	}

	public static implicit operator bool (CRectangle ImpliedObject)
	{
		// A null operand throws here, because fields are read directly. Disjoint rectangles
		// intersect to inverted edges: (0,0,2,2) & (5,5,8,8) gives xl 5 and xr 2, which reads as
		// false.
		return ImpliedObject.xl <= ImpliedObject.xr && ImpliedObject.yu <= ImpliedObject.yd;
	}

	public float GetWidth ()
	{
		return xr - xl;
	}

	public float GetHeight ()
	{
		return yd - yu;
	}

	public void Move (float dx, float dy)
	{
		xl += dx;
		xr += dx;
		yu += dy;
		yd += dy;
	}

	public static CRectangle operator & (CRectangle r1, CRectangle r2)
	{
		// (0,0,10,10) & (5,5,20,20) gives (5,5,10,10), and neither operand changes.
		CRectangle r = new CRectangle ();

		if (r1.xl > r2.xl)
			r.xl = r1.xl;
		else
			r.xl = r2.xl;

		if (r1.xr < r2.xr)
			r.xr = r1.xr;
		else
			r.xr = r2.xr;

		if (r1.yu > r2.yu)
			r.yu = r1.yu;
		else
			r.yu = r2.yu;

		if (r1.yd < r2.yd)
			r.yd = r1.yd;
		else
			r.yd = r2.yd;
			
		return r;
	}

	public static CRectangle operator | (CRectangle r1, CRectangle r2)
	{
		// (0,0,10,10) | (5,5,20,20) gives (0,0,20,20) in a new rectangle.
		CRectangle r = new CRectangle ();

		if (r1.xl < r2.xl)
			r.xl = r1.xl;
		else
			r.xl = r2.xl;

		if (r1.xr > r2.xr)
			r.xr = r1.xr;
		else
			r.xr = r2.xr;

		if (r1.yu < r2.yu)
			r.yu = r1.yu;
		else
			r.yu = r2.yu;

		if (r1.yd > r2.yd)
			r.yd = r1.yd;
		else
			r.yd = r2.yd;
			
		return r;
	}

	/// <summary>
	/// Compares fields; a null operand equals only null. Equals casts to object before testing null
	/// to avoid recursing into this operator.
	/// </summary>
	public static bool operator == (CRectangle r1, CRectangle r2)
	{
		if ((object)r1 == null || (object)r2 == null) return (object)r1 == (object)r2;
		return r1.xl == r2.xl && r1.xr == r2.xr && r1.yu == r2.yu && r1.yd == r2.yd;
	}

	public static bool operator != (CRectangle r1, CRectangle r2)
	{
		return !(r1 == r2);
	}

	public override bool Equals (object obj)
	{
		CRectangle r = obj as CRectangle;
		if ((object)r == null)
			return false;

		return this == r;
	}

	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
}
