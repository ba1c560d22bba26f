/*
 * Holds a mutable, serializable 3D float vector. Operators return new instances. Add, Subtract,
 * Multiply, Divide, CopyFrom and Normalize change this instance and return it. Between two
 * vectors, * is the dot product and ^ the cross product. The indexer maps 0, 1, 2 to x, y, z.
 */
using UnityEngine;
using System;

[System.Serializable()]
public class CPositionF
{
	/// <summary>
	/// This is one shared static instance, so calling a mutating method on it changes the value
	/// every reader of m_Zero sees.
	/// </summary>
	public static CPositionF m_Zero = new CPositionF(0, 0, 0);
	
	public float x;
	public float y;
	public float z;
	
	public CPositionF()	{}
	public CPositionF (CPositionF p) { x = p.x; y = p.y; z = p.z; }
	public CPositionF (float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
	
	public override string ToString()
	{
		return x.ToString() + " ; " + y.ToString() + " ; " + z.ToString();
	}	
	
	public static int GetSize()
	{
		// Three float components of 4 bytes each give 12 bytes.
		return 3 * 4;
	}
	
	public void Clear()
	{
		x = y = z = 0;
	}
	
	public static bool operator ==(CPositionF ImpliedObject, CPositionF p)
	{
		// The object casts avoid recursing into this operator; two nulls are equal and a single
		// null is unequal.
		if ((object)ImpliedObject == null || (object)p == null) return (object)ImpliedObject == (object)p;
		// Components are compared with exact float equality, with no tolerance.
		return ImpliedObject.x == p.x && ImpliedObject.y == p.y && ImpliedObject.z == p.z;
	}
	
	 public override bool Equals(object obj) 
    {
        CPositionF d = obj as CPositionF;
        // A null or any non-CPositionF argument gives false.
        if ((object)d == null) return false;
        return this == d ;
    }

    public override int GetHashCode() 
    {
        return base.GetHashCode();
    }

	public static bool operator !=(CPositionF ImpliedObject, CPositionF p)
	{
		if ((object)ImpliedObject == null || (object)p == null) return (object)ImpliedObject != (object)p;
		return ImpliedObject.x != p.x || ImpliedObject.y != p.y || ImpliedObject.z != p.z;
	}
	
	public CPositionF CopyFrom(CPositionF p)
	{
		x = p.x; y = p.y; z = p.z;
		return this;
	}
	
	public CPositionF Add(CPositionF v)
	{
		x += v.x; y += v.y; z += v.z;
		return this;
	}
	public CPositionF Subtract(CPositionF v)
	{
		x -= v.x; y -= v.y; z -= v.z;
		return this;
	}
	public static CPositionF operator + (CPositionF ImpliedObject, CPositionF v)
	{
		return new CPositionF(ImpliedObject.x + v.x, ImpliedObject.y + v.y, ImpliedObject.z + v.z);
	}
	public static CPositionF operator - (CPositionF ImpliedObject, CPositionF v)
	{
		return new CPositionF(ImpliedObject.x - v.x, ImpliedObject.y - v.y, ImpliedObject.z - v.z);
	}
	public static CPositionF operator - (CPositionF ImpliedObject)
	{
		return new CPositionF(-ImpliedObject.x, -ImpliedObject.y, -ImpliedObject.z);
	}
	public CPositionF Multiply (float k)
	{
		x *= k; y *= k; z *= k;
		return this;
	}
	public CPositionF Divide(float k)
	{
		x /= k; y /= k; z /= k;
		return this;
	}
	public static CPositionF operator * (CPositionF ImpliedObject, float k)
	{
		return new CPositionF(ImpliedObject.x * k, ImpliedObject.y * k, ImpliedObject.z * k);
	}
	public static CPositionF operator / (CPositionF ImpliedObject, float k)
	{
		return new CPositionF(ImpliedObject.x / k, ImpliedObject.y / k, ImpliedObject.z / k);
	}
	public static float operator *(CPositionF ImpliedObject, CPositionF v)
	{
		return ImpliedObject.x * v.x + ImpliedObject.y * v.y + ImpliedObject.z * v.z;
	}
	public static CPositionF operator ^ (CPositionF ImpliedObject, CPositionF v)
	{
		// Cross product, for example (1,0,0) ^ (0,1,0) = (0*0-0*1, 0*1-1*0, 1*1-0*0) = (0,0,1).
		return new CPositionF(
			ImpliedObject.y * v.z - ImpliedObject.z * v.y,
			ImpliedObject.z * v.x - ImpliedObject.x * v.z,
			ImpliedObject.x * v.y - ImpliedObject.y * v.x);
	}
	
	public float Norme ()
	{
		return Mathf.Sqrt(x * x + y * y + z * z);
	}
	public float SquaredNorm ()
	{
		return x * x + y * y + z * z;
	}
	/// <summary>
	/// Returns the length measured before scaling; for example, (3,0,4) returns 5 and becomes
	/// (0.6,0,0.8).
	/// </summary>
	public float Normalize()
	{
		float Norme = Mathf.Sqrt(x * x + y * y + z * z);
		// A zero vector is left unchanged and 0 is returned, which avoids dividing by zero.
		if (Norme != 0) Multiply(1 / Norme);
		return Norme;
	}
	public float this[int Index]
	{
		get
		{
			switch(Index)
			{
				case 0: return x;
				case 1: return y;
				case 2: return z;
			}
			// Reached only for an index outside 0..2; the setter throws the same
			// InvalidOperationException.
			throw new System.InvalidOperationException("Index " + Index + "for CPositionF is out of range");
		}
		set
		{
			switch(Index)
			{
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new System.InvalidOperationException("Index " + Index + "for CPositionF is out of range");
			}
		}
	}
}
