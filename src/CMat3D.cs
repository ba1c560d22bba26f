/*
 * Builds and applies 3x3 float matrices, stored as jagged rows, that rotate CPositionF vectors.
 * Angles come either as float radians evaluated with Mathf, or as integer table units where 4096
 * is a full turn, read from CGeometry.Sinus. Identity, Rxyz, Rzxy and RotationAxis overwrite every
 * entry. CopyFrom, Add, Substract and Multiply change entries in place and return this for
 * chaining.
 */
using UnityEngine;

public class CMat3D
{
	/// <summary>
	/// The indexer returns these row arrays themselves, so m[i][j] = v writes straight into the
	/// matrix.
	/// </summary>
	public float[][] Matrix = new float[3][];
	
	public CMat3D()
	{
		for(int i = 0 ; i < 3; i ++) Matrix[i] = new float[3];
	}
	
	/// <summary>
	/// The angles are integer table units; xyz picks the Rxyz composition, otherwise Rzxy.
	/// </summary>
	public CMat3D(int ax, int ay, int az, bool xyz) : this()
	{
		if (xyz )Rxyz(ax, ay, az);
		else Rzxy (ax, ay, az);
	}
	
	public float[] this[int Index]
	{
		get	{return Matrix[Index];}
	}
	
	public CMat3D CopyFrom(CMat3D From)
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] = From[i][j];
		return this;
	}

	public CMat3D Multiply(CMat3D a)
	{
		// A temporary is needed because every result entry reads the original rows of this;
		// writing in place would mix old and new values.
		CMat3D _Mat = new CMat3D();
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++)
				_Mat[i][j] = Matrix[i][0] * a[0][j] + Matrix[i][1] * a[1][j] + Matrix[i][2] * a[2][j];
		CopyFrom (_Mat);
		return this;
	}
	
	public CMat3D Add(CMat3D a)
	{
		for (int i = 0; i < 3; i++)	
			for (int j = 0; j < 3; j++) Matrix[i][j] += a[i][j];
		return this;
	}
	
	public CMat3D Substract(CMat3D a)
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] -= a[i][j];
		return this;
	}
	
	public CMat3D Multiply(float v)
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] *= v;
		return this;
	}

	public CMat3D Add(float v)
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] += v;
		return this;
	}
	
	public CMat3D Substract(float v)
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] -= v;
		return this;
	}
	
	public CMat3D Identity()
	{
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) Matrix[i][j] = (i == j) ? 1 : 0;
		return this;
	}
	
	/// <summary>
	/// Masking with 4095 wraps any int, negatives included, into the table; for example -1 becomes
	/// 4095 and 4097 becomes 1.
	/// </summary>
	public float GetSin(int Ang) { return CGeometry.Sinus[Ang & (CGeometry.I_2PI - 1)]; }
	/// <summary>
	/// Cosine is read as the sine a quarter turn ahead; Ang 0 reads index 1024, which holds 1.
	/// </summary>
	public float GetCos(int Ang) { return CGeometry.Sinus[(Ang + CGeometry.I_HalfPI) & (CGeometry.I_2PI - 1) ]; }
	
	public void RotationAxis(CPositionF Axis, int Angle)
	{
		// Angle is negated before the lookup, so the matrix is built from sin(-Angle) and
		// cos(-Angle).
		RotationAxis(Axis, GetSin(-Angle), GetCos(-Angle));
	}
	
	/// <summary>
	/// Fills the axis-angle rotation formula; the result is a pure rotation only when Axis has unit
	/// length.
	/// </summary>
	public void RotationAxis(CPositionF Axis, float SinAng, float CosAng)
	{
		float CosTmp = 1 - CosAng;
		
		Matrix[0][0] = CosTmp * Axis.x * Axis.x + CosAng;
		Matrix[0][1] = CosTmp * Axis.x * Axis.y - SinAng * Axis.z;
		Matrix[0][2] = CosTmp * Axis.x * Axis.z + SinAng * Axis.y;
		
		Matrix[1][0] = CosTmp * Axis.x * Axis.y + SinAng * Axis.z;
		Matrix[1][1] = CosTmp * Axis.y * Axis.y + CosAng;
		Matrix[1][2] = CosTmp * Axis.y * Axis.z - SinAng * Axis.x;
		
		Matrix[2][0] = CosTmp * Axis.x * Axis.z - SinAng * Axis.y;
		Matrix[2][1] = CosTmp * Axis.y * Axis.z + SinAng * Axis.x;
		Matrix[2][2] = CosTmp * Axis.z * Axis.z + CosAng;
	}
	
	public CMat3D Rxyz(float a, float b, float c)
	{
		// Angles here are radians, unlike the int overload, which takes table units.
		float sinx = Mathf.Sin(a); float cosx = Mathf.Cos(a);
		float siny = Mathf.Sin(b); float cosy = Mathf.Cos(b);
		float sinz = Mathf.Sin(c); float cosz = Mathf.Cos(c);
		Matrix[0][0] = cosz * cosy; Matrix[0][1] = -cosy * sinz; Matrix[0][2] = siny;
		Matrix[1][0] = sinx * siny * cosz + sinz * cosx;
		Matrix[1][1] = -sinx * siny * sinz + cosx * cosz;
		Matrix[1][2] = -sinx * cosy;
		Matrix[2][0] = -cosx * siny * cosz + sinx * sinz;
		Matrix[2][1] = cosx * siny * sinz + sinx * cosz;
		Matrix[2][2] = cosx * cosy;
		return this;
	}
	
	public CMat3D Rxyz(int a, int b, int c)
	{
		// Each angle is wrapped into 0..4095 first; for example, 4096 + 512 becomes 512.
		a &= CGeometry.I_2PI - 1; b &= CGeometry.I_2PI - 1; c &= CGeometry.I_2PI - 1;
		float sinx = GetSin(a); float cosx = GetCos(a);
		float siny = GetSin(b); float cosy = GetCos(b);
		float sinz = GetSin(c); float cosz = GetCos(c);
		Matrix[0][0] = cosz * cosy; Matrix[0][1] = -cosy * sinz; Matrix[0][2] = siny;
		Matrix[1][0] = sinx * siny * cosz + sinz * cosx;
		Matrix[1][1] = -sinx * siny * sinz + cosx * cosz;
		Matrix[1][2] = -sinx * cosy;
		Matrix[2][0] = -cosx * siny * cosz + sinx * sinz;
		Matrix[2][1] = cosx * siny * sinz + sinx * cosz;
		Matrix[2][2] = cosx * cosy;
		return this;
	}
	
	/// <summary>
	/// Uses a different composition order from Rxyz; for example, entry [2][1] is simply -sinx.
	/// </summary>
	public CMat3D Rzxy(int a, int b, int c)
	{
		a &= CGeometry.I_2PI - 1; b &= CGeometry.I_2PI - 1; c &= CGeometry.I_2PI - 1;
		float sinx = GetSin(a); float cosx = GetCos(a);
		float siny = GetSin(b); float cosy = GetCos(b);
		float sinz = GetSin(c); float cosz = GetCos(c);
		Matrix[0][0] = cosy * cosz - sinx*siny*sinz;
		Matrix[0][1] = -cosx * sinz;
		Matrix[0][2] = -sinx*cosy*sinz - siny*cosz;
		
		Matrix[1][0] = cosy*sinz + sinx*siny*cosz; 
		Matrix[1][1] = cosx*cosz;
		Matrix[1][2] = sinx*cosy*cosz - siny*sinz;
		
		Matrix[2][0] = cosx*siny;
		Matrix[2][1] = -sinx;
		Matrix[2][2] = cosx*cosy;
		return this;
	}
	
	public CMat3D Rzxy(float a, float b, float c)
	{
		float sinx = Mathf.Sin(a); float cosx = Mathf.Cos(a);
		float siny = Mathf.Sin(b); float cosy = Mathf.Cos(b);
		float sinz = Mathf.Sin(c); float cosz = Mathf.Cos(c);
		Matrix[0][0] = cosy * cosz - sinx*siny*sinz;
		Matrix[0][1] = -cosx * sinz;
		Matrix[0][2] = -sinx*cosy*sinz - siny*cosz;
		
		Matrix[1][0] = cosy*sinz + sinx*siny*cosz; 
		Matrix[1][1] = cosx*cosz;
		Matrix[1][2] = sinx*cosy*cosz - siny*sinz;
		
		Matrix[2][0] = cosx*siny;
		Matrix[2][1] = -sinx;
		Matrix[2][2] = cosx*cosy;
		return this;
	}	
	
	/// <summary>
	/// Both operator orders compute m times v, treating v as a column, so swapping operands does
	/// not change the result.
	/// </summary>
	public static CPositionF operator * (CPositionF v, CMat3D m)
	{
		return new CPositionF
		{
			x = v.x * m[0][0] + v.y * m[0][1] + v.z * m[0][2],
			y = v.x * m[1][0] + v.y * m[1][1] + v.z * m[1][2],
			z = v.x * m[2][0] + v.y * m[2][1] + v.z * m[2][2]
		};
	}
	
	public static CPositionF operator * ( CMat3D m, CPositionF v)
	{
		return new CPositionF
		{
			x = v.x * m[0][0] + v.y * m[0][1] + v.z * m[0][2],
			y = v.x * m[1][0] + v.y * m[1][1] + v.z * m[1][2],
			z = v.x * m[2][0] + v.y * m[2][1] + v.z * m[2][2]
		};
	}	
}
