/*
 * Holds a 3D vector value type with CTooFloat components, mirroring CPositionF, and saves and
 * loads it as three CTooFile values in x, y, z order. Because it is a struct, Add, Subtract,
 * Multiply, Divide and CopyFrom change the variable they are called on and return a copy of it.
 * Called on a copy, such as a readonly field, they change only that copy. * between two points is
 * the dot product and ^ the cross product.
 */
using UnityEngine;
using System;

	public struct SPointTF
	{
		public CTooFloat x, y, z;
	
	
		public SPointTF(SPointTF p) { x = p.x; y = p.y; z = p.z; }
		public SPointTF(CTooFloat _x, CTooFloat _y, CTooFloat _z) { x = _x; y = _y; z = _z; }
	
		public override string ToString()
		{
			return "(" + x.ToString() + " ; " + y.ToString() + " ; " + z.ToString() + ")";
		}	
		
		public static int GetSize()
		{
			// One CTooFloat size for each of the three components.
			return CTooFloat.GetSize() * 3;
		}
		
		public void Save(CTooFile Fp)	{Fp.WriteTF(x); Fp.WriteTF(y); Fp.WriteTF(z);}
		/// <summary>
		/// Reads in the same x, y, z order that Save writes, so the two stay paired.
		/// </summary>
		public void Load(CTooFile Fp)	{x = Fp.ReadTF(); y = Fp.ReadTF(); z = Fp.ReadTF();}
		
		public void Clear()
		{
			// Sets all three components to the CTF.m_0 constant.
			x = y = z = CTF.m_0;
		}
	
		public static bool operator ==(SPointTF ImpliedObject, SPointTF p)
		{
			// A struct cannot be null, so this compares the three CTooFloat components directly.
			return ImpliedObject.x == p.x && ImpliedObject.y == p.y && ImpliedObject.z == p.z;
		}
		
		 public override bool Equals(object obj) 
	    {
	        // Boxed values of any other type give false.
	        if (!(obj is SPointTF)) return false;
	        return this == (SPointTF)obj;
	    }
	
	    public override int GetHashCode() 
	    {
	        return base.GetHashCode();
	    }
	
		public static bool operator !=(SPointTF ImpliedObject, SPointTF p)
		{
			return ImpliedObject.x != p.x || ImpliedObject.y != p.y || ImpliedObject.z != p.z;
		}
		
		public SPointTF CopyFrom(SPointTF p)
		{
			x = p.x; y = p.y; z = p.z;
			// Returns a copy of this after the update, not a reference to it.
			return this;
		}
		
		public SPointTF Add(SPointTF v)
		{
			x += v.x; y += v.y; z += v.z;
			return this;
		}
		
		public SPointTF Subtract(SPointTF v)
		{
			x -= v.x; y -= v.y; z -= v.z;
			return this;
		}
		
		public static SPointTF operator + (SPointTF ImpliedObject, SPointTF v)
		{
			return new SPointTF(ImpliedObject.x + v.x, ImpliedObject.y + v.y, ImpliedObject.z + v.z);
		}
		public static SPointTF operator - (SPointTF ImpliedObject, SPointTF v)
		{
			return new SPointTF(ImpliedObject.x - v.x, ImpliedObject.y - v.y, ImpliedObject.z - v.z);
		}
		public static SPointTF operator - (SPointTF ImpliedObject)
		{
			return new SPointTF(-ImpliedObject.x, -ImpliedObject.y, -ImpliedObject.z);
		}
		
		public SPointTF Multiply (CTooFloat k)
		{
			x *= k; y *= k; z *= k;
			return this;
		}
		
		public SPointTF Divide(CTooFloat k)
		{
			x /= k; y /= k; z /= k;
			return this;
		}
		
		public static SPointTF operator * (SPointTF ImpliedObject, CTooFloat k)
		{
			return new SPointTF(ImpliedObject.x * k, ImpliedObject.y * k, ImpliedObject.z * k);
		}
		
		public static SPointTF operator / (SPointTF ImpliedObject, CTooFloat k)
		{
			return new SPointTF(ImpliedObject.x / k, ImpliedObject.y / k, ImpliedObject.z / k);
		}
		
		public static CTooFloat operator *(SPointTF ImpliedObject, SPointTF v)
		{
			return ImpliedObject.x * v.x + ImpliedObject.y * v.y + ImpliedObject.z * v.z;
		}
		
		public static SPointTF operator ^ (SPointTF ImpliedObject, SPointTF v)
		{
			// Cross product; for example, unit x ^ unit y gives unit z.
			return new SPointTF(
				ImpliedObject.y * v.z - ImpliedObject.z * v.y,
				ImpliedObject.z * v.x - ImpliedObject.x * v.z,
				ImpliedObject.x * v.y - ImpliedObject.y * v.x);
		}
		
		public CTooFloat Norme ()
		{
			// The square root goes through CMath.Sqrt on the summed CTooFloat squares.
			return CMath.Sqrt(x * x + y * y + z * z);
		}
		
		public CTooFloat SquaredNorm ()
		{
			return x * x + y * y + z * z;
		}
		
		public CTooFloat Normalize()
		{
			CTooFloat Norme = CMath.Sqrt(x * x + y * y + z * z);
			// The zero test reads the m_f field; a zero vector is left unchanged and a zero length
			// is returned.
			if (Norme.m_f != 0) Multiply(1 / Norme);
			return Norme;
		}
		
		public CTooFloat this[int Index]
		{
			get
			{
				switch(Index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
				}
				// Reached only for an index outside 0..2; the setter throws the same exception.
				throw new System.InvalidOperationException("Index " + Index + "for CTooFloat is out of range");
			}
			set
			{
				switch(Index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new System.InvalidOperationException("Index " + Index + "for CTooFloat is out of range");
				}
			}
		}
    } 
