/*
 * Helpers for the CTooFloat number type: shared constants, sine and cosine lookups, percent and
 * per-mille builders, and conversions between SPointTF and float points. LoadSin must run before
 * Sin or Cos, because it fills the tables those lookups read.
 */
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;

public class CTF
{
	public static readonly   CTooFloat m_0             = new CTooFloat(0);
	public static readonly   CTooFloat m_1             = new CTooFloat(1);
	/// <summary>
	/// To64p(1) is 2^32 = 4294967296, so the raw value here is (4294967296 + 50) / 100 = 42949673.
	/// The + 50 rounds to the nearest value instead of truncating.
	/// </summary>
	public static readonly   CTooFloat m_1percent      = new CTooFloat((To64p(1L) + 50L)/100L);
	public static readonly   CTooFloat m_Quarter       = Pc(25);
	public static readonly   CTooFloat m_Half          = Pc(50);
	public static readonly   CTooFloat m_Pi            = Pmo(3141593);
	public static readonly   CTooFloat m_e             = Pmo(2718282);
	public static readonly   CTooFloat m_Epsilon       = Pmo(1);

    /// <summary>
    /// The mask in Sin and Cos works only if I_2PI is a power of two.
    /// </summary>
    public static CTooFloat[] m_Sin   = new CTooFloat[CGeometry.I_2PI + CGeometry.I_HalfPI];
    public static CTooFloat[] m_Acos  = new CTooFloat[2001];

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat  Fi(int i)
	{	return new CTooFloat(i);
	}

	// 4096 is the equivalent to 360 degree,
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat  Sin(int Ang)
	{   return m_Sin[Ang & (CGeometry.I_2PI - 1)];
	}

	// Note: Cos(x) = Sin(x+0.25)
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat  Cos(int Ang)
	{	return m_Sin[Ang + CGeometry.I_HalfPI & (CGeometry.I_2PI - 1)];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat	Pc(int p)
	{	return CTooFloat.Percent(p);
	}
	/// <summary>
	/// Scales an existing value by the stored m_1percent, unlike the int overload, which goes
	/// through CTooFloat.Percent.
	/// </summary>
	public static CTooFloat	Pc(CTooFloat p)
	{	return p * m_1percent;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat	Pm(int m)
	{	return CTooFloat.Permil(m);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CTooFloat	Pmo(int m)
	{	return CTooFloat.PerMillion(m);
	}

	/// <summary>
	/// Reads raw longs in order, one per entry, filling each table front to back. The file must
	/// hold at least that many values.
	/// </summary>
	public static void LoadSin(string Name = "Data/Sin.Tab")
	{   CTooFile f = CTooFile.Open(Name, FileAccess.Read, true);
		if (f==null)
		{   Debug.LogErrorFormat("Error: Cannot find '{0}'", Name);
			CGameSys.m_pCurrent.Exit(EStatus.e_ExitError_MissingData);
		}
		for (int i = 0; i < m_Sin.Length;i++)
			m_Sin[i] = new CTooFloat(f.ReadLong());
		f.Close();

		// The second table's path is built from the first file's name, so both tables load from
		// the same place.
		Name = CTooFile.PutName(Name, "Acos.Tab" );
		f = CTooFile.Open(Name, FileAccess.Read, true);
		if (f == null)
		{   Debug.LogErrorFormat("Error: Cannot find '{0}'", Name);
			CGameSys.m_pCurrent.Exit(EStatus.e_ExitError_MissingData);
		}
		for (int i = 0; i < m_Acos.Length; i++)
			m_Acos[i] = new CTooFloat(f.ReadLong());
		f.Close();
	}
    
    /// <summary>
    /// Moves a whole number into the upper 32 bits, so 1 becomes 4294967296.
    /// </summary>
    public static long To64p(long a)
    {   return a << 32;
    }
 	
		
	public static CPositionF		GetPosF(ref SPointTF Pos)
	{	return new CPositionF
			(	Pos.x.GetFloatChecked(),
				Pos.y.GetFloatChecked(),
				Pos.z.GetFloatChecked()
			);
	}
		
	public static Vector3 			GetVec3(ref SPointTF Pos)
	{	return new Vector3
			(	Pos.x.GetFloatChecked(),
				Pos.y.GetFloatChecked(),
				Pos.z.GetFloatChecked()
			);
	}
		
	public static SPointTF			GetPosTF(ref CPositionF Pos)
	{	return new SPointTF
			(	CTooFloat.NewChecked(Pos.x),
				CTooFloat.NewChecked(Pos.y),
				CTooFloat.NewChecked(Pos.z)
			);
	}

	public static SPointTF			GetPosTF(ref Vector3 Pos)
	{	return new SPointTF
			(	CTooFloat.NewChecked(Pos.x),
				CTooFloat.NewChecked(Pos.y),
				CTooFloat.NewChecked(Pos.z)
			);
	}

	public static float			GetFloatChecked(CTooFloat Tf)
	{	return Tf.GetFloatChecked();
    }
}
