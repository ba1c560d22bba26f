/*
 * Builds 3x3 rotation matrices like CMat3D, but each entry is a CTooFloat and the vectors are
 * SPointTF. Sines and cosines come from CTF.Sin and CTF.Cos, which take integer angles. Identity,
 * Rxyz, Rzxy and RotationAxis overwrite all nine entries. CopyFrom, Add, Substract and Multiply
 * update entries in place and return this for chaining.
 */
using UnityEngine;
using System;

	public class CMatTF
	{
		/// <summary>
		/// A new CMatTF holds only default entries until Identity, a rotation builder or CopyFrom
		/// fills them.
		/// </summary>
		public CTooFloat[][] Matrix = new CTooFloat[3][];
		
		public CMatTF()
		{
			for(int i = 0 ; i < 3; i ++) Matrix[i] = new CTooFloat[3];
		}
		
		public CMatTF(int ax, int ay, int az, bool xyz) : this()
		{
			// xyz picks the Rxyz composition, otherwise Rzxy.
			if (xyz )Rxyz(ax, ay, az);
			else Rzxy (ax, ay, az);
		}
		
		public CTooFloat[] this[int Index]
		{
			get	{return Matrix[Index];}
		}
		
		public CMatTF CopyFrom(CMatTF From)
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] = From[i][j];
			return this;
		}
	
		public CMatTF Multiply(CMatTF a)
		{
			// Results go into a temporary first, because each entry reads the original rows of
			// this.
			CMatTF _Mat = new CMatTF();
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					_Mat[i][j] = Matrix[i][0] * a[0][j] + Matrix[i][1] * a[1][j] + Matrix[i][2] * a[2][j];
			CopyFrom (_Mat);
			return this;
		}
		
		public CMatTF Add(CMatTF a)
		{
			for (int i = 0; i < 3; i++)	
				for (int j = 0; j < 3; j++) Matrix[i][j] += a[i][j];
			return this;
		}
		
		public CMatTF Substract(CMatTF a)
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] -= a[i][j];
			return this;
		}
		
		public CMatTF Multiply(CTooFloat v)
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] *= v;
			return this;
		}
	
		public CMatTF Add(CTooFloat v)
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] += v;
			return this;
		}
		
		public CMatTF Substract(CTooFloat v)
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] -= v;
			return this;
		}
		
		public CMatTF Identity()
		{
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) Matrix[i][j] = (i == j) ? CTF.m_1 : CTF.m_0;
			return this;
		}
	
		public void RotationAxis(SPointTF Axis, int Angle)
		{
			// Angle is negated before the lookup, matching CMat3D.RotationAxis.
			RotationAxis(Axis, CTF.Sin(-Angle), CTF.Cos(-Angle));
		}
	
		/// <summary>
		/// The axis-angle formula yields a pure rotation only when Axis has unit length.
		/// </summary>
		public void RotationAxis(SPointTF Axis, CTooFloat SinAng, CTooFloat CosAng)
		{
			CTooFloat CosTmp = CTF.m_1 - CosAng;
	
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
		
		/// <summary>
		/// Unlike CMat3D.Rxyz(int...), the angles are not masked here; they go straight to CTF.Sin
		/// and CTF.Cos.
		/// </summary>
		public CMatTF Rxyz(int a, int b, int c)
		{
			CTooFloat sinx = CTF.Sin(a); CTooFloat cosx = CTF.Cos(a);
			CTooFloat siny = CTF.Sin(b); CTooFloat cosy = CTF.Cos(b);
			CTooFloat sinz = CTF.Sin(c); CTooFloat cosz = CTF.Cos(c);
			Matrix[0][0] = cosz * cosy; Matrix[0][1] = -cosy * sinz; Matrix[0][2] = siny;
			Matrix[1][0] = sinx * siny * cosz + sinz * cosx;
			Matrix[1][1] = -sinx * siny * sinz + cosx * cosz;
			Matrix[1][2] = -sinx * cosy;
			Matrix[2][0] = -cosx * siny * cosz + sinx * sinz;
			Matrix[2][1] = cosx * siny * sinz + sinx * cosz;
			Matrix[2][2] = cosx * cosy;
			return this;
		}
		
		public CMatTF Rzxy(int a, int b, int c)
		{
			CTooFloat sinx = CTF.Sin(a); CTooFloat cosx = CTF.Cos(a);
			CTooFloat siny = CTF.Sin(b); CTooFloat cosy = CTF.Cos(b);
			CTooFloat sinz = CTF.Sin(c); CTooFloat cosz = CTF.Cos(c);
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
		/// Both operator orders compute m times v with v as a column, so the operand order does not
		/// matter.
		/// </summary>
		public static SPointTF operator * (SPointTF v, CMatTF m)
		{
			return new SPointTF
			{
				x = v.x * m[0][0] + v.y * m[0][1] + v.z * m[0][2],
				y = v.x * m[1][0] + v.y * m[1][1] + v.z * m[1][2],
				z = v.x * m[2][0] + v.y * m[2][1] + v.z * m[2][2]
			};
		}
		
		public static SPointTF operator * ( CMatTF m, SPointTF v)
		{
			return new SPointTF
			{
				x = v.x * m[0][0] + v.y * m[0][1] + v.z * m[0][2],
				y = v.x * m[1][0] + v.y * m[1][1] + v.z * m[1][2],
				z = v.x * m[2][0] + v.y * m[2][1] + v.z * m[2][2]
			};
		}
	}
