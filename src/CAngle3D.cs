/*
 * Stores three float angle components in a mutable reference type with component-wise equality and
 * arithmetic. Operators build and return a new CAngle3D and leave both operands untouched. The
 * named methods CopyFrom, Add, Substract, Divide and Multiply change this instance and return it,
 * so calls can be chained.
 */
using UnityEngine;

public class CAngle3D
{
	public float rx, ry, rz;

	public CAngle3D() {}
	public CAngle3D(CAngle3D Ang) {rx = Ang.rx; ry = Ang.ry; rz = Ang.rz; }
	public CAngle3D(float x, float y, float z) {rx = x; ry = y; rz = z;}
	
	public CAngle3D CopyFrom(CAngle3D a)
	{
		rx = a.rx; ry = a.ry; rz = a.rz;
		return this;
	}
	
	public static bool operator ==(CAngle3D ImpliedObject, CAngle3D a)
	{
		// Both sides are cast to object so this test does not call the overloaded operator again;
		// two nulls count as equal, and a single null as unequal.
		if ((object)ImpliedObject == null || (object)a == null) return (object)ImpliedObject == (object)a;
		// Components are compared with exact float equality, so values that differ only by
		// rounding are unequal.
		return ImpliedObject.rx == a.rx && ImpliedObject.ry == a.ry && ImpliedObject.rz == a.rz;
	}
	
	public static bool operator !=(CAngle3D ImpliedObject, CAngle3D a)
	{
		// Same null handling as ==, so a != b is always the negation of a == b.
		if ((object)ImpliedObject == null || (object)a == null) return (object)ImpliedObject != (object)a;
		return ImpliedObject.rx != a.rx || ImpliedObject.ry != a.ry || ImpliedObject.rz != a.rz;
	}
	
	 public override bool Equals(object obj) 
    {
        CAngle3D d = obj as CAngle3D;
        // A null or any non-CAngle3D argument gives false before the component comparison runs.
        if ((object)d == null) return false;
        return this == d ;
    }

    public override int GetHashCode() 
    {
        return base.GetHashCode();
    }
	
	public static CAngle3D operator - (CAngle3D ImpliedObject) {return new CAngle3D(-ImpliedObject.rx, - ImpliedObject.ry, -ImpliedObject.rz);}
	public static CAngle3D operator + (CAngle3D ImpliedObject, CAngle3D a) {return new CAngle3D(ImpliedObject.rx + a.rx, ImpliedObject.ry + a.ry, ImpliedObject.rz + a.rz);}
	/// <summary>
	/// Unlike +, Add writes into this instance, so every other reference to it sees the new values.
	/// </summary>
	public CAngle3D Add(CAngle3D a)	{rx += a.rx; ry += a.ry; rz += a.rz; return this;}
	public static CAngle3D operator - (CAngle3D ImpliedObject, CAngle3D a) {return new CAngle3D(ImpliedObject.rx - a.rx, ImpliedObject.ry - a.ry, ImpliedObject.rz - a.rz);}
	public CAngle3D Substract(CAngle3D a)	{rx -= a.rx; ry -= a.ry; rz -= a.rz; return this;}
	/// <summary>
	/// A zero divisor raises no exception; under IEEE float rules each component becomes an
	/// infinity or NaN.
	/// </summary>
	public static CAngle3D operator / (CAngle3D ImpliedObject, float r) {return new CAngle3D(ImpliedObject.rx / r, ImpliedObject.ry / r, ImpliedObject.rz / r);}
	public CAngle3D Divide(float r)	{rx /= r; ry /= r; rz /= r; return this;}
	public static CAngle3D operator * (CAngle3D ImpliedObject,float r){return new CAngle3D(ImpliedObject.rx * r, ImpliedObject.ry * r, ImpliedObject.rz * r);}
	public CAngle3D Multiply(float r)	{rx *= r; ry *= r; rz *= r; return this;}
}
