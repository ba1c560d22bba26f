/*
 * Edge-based rectangle like CRectangle, but holding CTooFloat values and relying on CTooFloat's
 * comparison, +, - and int cast operators. And and Or modify this rectangle in place and return
 * it, while & and | return new rectangles. The bool conversion is true while neither axis has its
 * edges inverted.
 */
using System;

// Same as CRectangle, working on CTooFloat values
public class CRectangleTF
{
	public CTooFloat xl;
	public CTooFloat yu;
	public CTooFloat xr;
	public CTooFloat yd;

	public CRectangleTF ()
	{}

	/// <summary>
	/// Edges are taken as xl, yu, xr, yd, the same order the indexer uses.
	/// </summary>
	public CRectangleTF (CTooFloat _xl, CTooFloat _yu, CTooFloat _xr, CTooFloat _yd)
	{
		xl = _xl;
		yu = _yu;
		xr = _xr;
		yd = _yd;
	}

	public CRectangleTF (CRectangleTF Other)
	{
		CopyFrom (Other);
	}

	public void CopyFrom (CRectangleTF Other)
	{
		xl = Other.xl;
		yu = Other.yu;
		xr = Other.xr;
		yd = Other.yd;
	}

	public void Clear ()
	{
		// 0 is cast to CTooFloat once, and the chained assignment passes that value to all four
		// edges.
		xl = yu = xr = yd = (CTooFloat)0;
	}

	public bool In (CTooFloat x, CTooFloat y)
	{
		// Right and bottom edges are excluded, so a point exactly on xr or yd counts as outside.
		return x >= xl && x < xr && y >= yu && y < yd;
	}

	public CRectangleTF And (CRectangleTF Rect)
	{
		// Clips to the overlap; if the rectangles are disjoint, the edges end up inverted and the
		// bool conversion returns false.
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

	public CRectangleTF Or (CRectangleTF Rect)
	{
		// Grows to cover Rect as well.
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

	public CTooFloat this [int Index]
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
				// Only 0..3 are valid, in xl, yu, xr, yd order.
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

	public static implicit operator bool (CRectangleTF ImpliedObject)
	{
		// Zero width or height still converts to true, since equal edges pass <=; a null reference
		// throws.
		return ImpliedObject.xl <= ImpliedObject.xr && ImpliedObject.yu <= ImpliedObject.yd;
	}

	public CTooFloat GetWidth ()
	{
		return xr - xl;
	}

	public CTooFloat GetHeight ()
	{
		return yd - yu;
	}

	public void Move (CTooFloat dx, CTooFloat dy)
	{
		// Both edges of an axis move by the same amount.
		xl += dx;
		xr += dx;
		yu += dy;
		yd += dy;
	}

	public static CRectangleTF operator & (CRectangleTF r1, CRectangleTF r2)
	{
		// Puts the larger of the two left and top edges and the smaller of the right and bottom
		// edges into a fresh rectangle; neither operand changes.
		CRectangleTF r = new CRectangleTF ();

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

	public static CRectangleTF operator | (CRectangleTF r1, CRectangleTF r2)
	{
		// Smallest rectangle covering both operands, built fresh so neither operand changes.
		CRectangleTF r = new CRectangleTF ();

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
	/// Compares fields; a null operand equals only null.
	/// </summary>
	public static bool operator == (CRectangleTF r1, CRectangleTF r2)
	{
		if ((object)r1 == null || (object)r2 == null) return (object)r1 == (object)r2;
		return r1.xl == r2.xl && r1.xr == r2.xr && r1.yu == r2.yu && r1.yd == r2.yd;
	}

	public static bool operator != (CRectangleTF r1, CRectangleTF r2)
	{
		return !(r1 == r2);
	}

	public override bool Equals (object obj)
	{
		CRectangleTF r = obj as CRectangleTF;
		if ((object)r == null)
			return false;

		return this == r;
	}

	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
}
