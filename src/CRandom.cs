/*
 * Pseudo-random generator built from three 32-bit state words, each advanced by its own shift, xor
 * and mask step and then combined by xor. The shift and mask settings are static and shared by all
 * instances. SetSeed computes them and the constructor does not, so Get's sequence depends on
 * SetSeed having run. Save/Load, Send/Receive and CopyFrom carry the full state, including the
 * SaveSeed snapshot and the draw counter.
 */
using UnityEngine;

public class CRandom
{
	// ===========================================================================
	public static int	m_q1 = 13;
	public static int	m_q2 = 2;
	public static int	m_q3 = 3;

	// ===========================================================================
	public static int	m_p1 = 12;
	public static int	m_p2 = 4;
	public static int	m_p3 = 17;

	// ===========================================================================
	public static uint m_mask1;
	public static uint m_mask2;
	public static uint m_mask3;

	public static int m_shft1;
	public static int m_shft2;
	public static int m_shft3;

	// ===========================================================================
	public uint m_s1;
	public uint m_s2;
	public uint m_s3;

	public uint m_bs1;
	public uint m_bs2;
	public uint m_bs3;

	/// <summary>
	/// Counts draws: Get and GetInt32 each add one, so GetGaussianNumber adds two. RestoreSeed does
	/// not rewind it.
	/// </summary>
	public int m_Call;

	// ===========================================================================
	public CRandom ()
	{
		m_s1 = 390451501;
		m_s2 = 613566701;
		m_s3 = 858993401;

		m_Call = 0;
	}

	// ===========================================================================
	public int Save (CTooFile Fp)
	{
    // Field order must match Load, Receive and Send.
    Fp.WriteUInt (m_s1);
    Fp.WriteUInt (m_s2);
    Fp.WriteUInt (m_s3);

		Fp.WriteUInt (m_bs1);
    Fp.WriteUInt (m_bs2);
    Fp.WriteUInt (m_bs3);

		Fp.WriteInt (m_Call);

		return 0;
	}

	// ===========================================================================
	public void Load (CTooFile Fp, int Version)
	{
    m_s1 = Fp.ReadUInt ();
    m_s2 = Fp.ReadUInt ();
    m_s3 = Fp.ReadUInt ();

		m_bs1 = Fp.ReadUInt ();
    m_bs2 = Fp.ReadUInt ();
    m_bs3 = Fp.ReadUInt ();

		m_Call = Fp.ReadInt ();
	}

	// ===========================================================================
	public void Receive (CPacket Packet)
	{
		m_s1 = Packet.GetUInt ();
		m_s2 = Packet.GetUInt ();
		m_s3 = Packet.GetUInt ();

		m_bs1 = Packet.GetUInt ();
		m_bs2 = Packet.GetUInt ();
		m_bs3 = Packet.GetUInt ();

		m_Call = Packet.GetInt ();
	}

	public void Send (CSendingPacket Fp)
	{
    Fp.AddUint (m_s1);
    Fp.AddUint (m_s2);
    Fp.AddUint (m_s3);

    Fp.AddUint (m_bs1);
    Fp.AddUint (m_bs2);
    Fp.AddUint (m_bs3);

    Fp.AddInt (m_Call);
	}

	public void CopyFrom (CRandom Other)
	{
		m_s1 = Other.m_s1;
		m_s2 = Other.m_s2;
		m_s3 = Other.m_s3;

		m_bs1 = Other.m_bs1;
		m_bs2 = Other.m_bs2;
		m_bs3 = Other.m_bs3;

		m_Call = Other.m_Call;
	}

	// ===========================================================================
	public float Get ()
	{
		m_Call++;

		uint n = ( (m_s1 << m_q1) ^ m_s1 ) >> m_shft1;
    m_s1 = (m_s1 & m_mask1) << m_p1  ^  n;

    n = ( (m_s2 << m_q2) ^ m_s2 ) >> m_shft2;
    m_s2 = (m_s2 & m_mask2) << m_p2  ^  n;

    n = ( (m_s3 << m_q3) ^ m_s3 ) >> m_shft3;
    m_s3 = (m_s3 & m_mask3) << m_p3  ^  n;

    // The xor is shifted down to 22 bits (0..4194303) and divided by 2^22, giving [0, 1) in steps
    // of 2^-22.
    return  ( (float)( ( m_s1 ^ m_s2 ^ m_s3 ) >> 10 ) / 4194304.0f );
	}

	// ===========================================================================
	public uint GetInt32 ()
	{
		m_Call++;

		uint n = ( (m_s1 << m_q1) ^ m_s1 ) >> m_shft1;
    m_s1 = (m_s1 & m_mask1) << m_p1  ^  n;

    n = ( (m_s2 << m_q2) ^ m_s2 ) >> m_shft2;
    m_s2 = (m_s2 & m_mask2) << m_p2  ^  n;

    n = ( (m_s3 << m_q3) ^ m_s3 ) >> m_shft3;
    m_s3 = (m_s3 & m_mask3) << m_p3  ^  n;
	
    // Same state step as Get, but returns all 32 bits of the xor.
    return  m_s1 ^ m_s2 ^ m_s3;
	}

	// ===========================================================================
	public int Get (int NumMax)
	{
		// For small positive NumMax this floors into 0..NumMax-1: NumMax 6 gives 0..5, because the
		// largest draw is just under 1.
		return Mathf.FloorToInt (Get () * NumMax);
	}

	// ===========================================================================
	// Average is 0 if not specified
	// ===========================================================================
	public float GetGaussianNumber (float MaxDelta, float AvrDelta, float Average = 0.0f)
	{
		// Power = log2(MaxDelta/AvrDelta), so a draw of 0.5 gives magnitude AvrDelta: with
		// MaxDelta 10 and AvrDelta 2.5, Power is 2 and 10*0.5^2 = 2.5. When AvrDelta < MaxDelta,
		// magnitudes fall in [0, MaxDelta); a second draw picks the sign.
		float Power = Mathf.Log (AvrDelta / MaxDelta) / Mathf.Log (0.5f);

		float f = Get ();
		float Temp = MaxDelta * Mathf.Pow (f, Power);
		if (Get () < 0.5f)
			Temp = -Temp;
		
		return Average + Temp;
	}

	// ===========================================================================
	public void SetSeed (uint a = 390451501, uint b = 613566701, uint c = 858993401)
	{
		uint ActualMask = 0xffffffff;

		int MaskTemp = 31;
		int ShiftTemp = 29;

		// With the default p values the shifts come out as 19, 25 and 11 and the masks as
		// 0xFFFFFFFE, 0xFFFFFFF8 and 0xFFFFFFF0. Because these are static, seeding any instance
		// resets them for all.
		m_shft1 = MaskTemp - m_p1;
		m_shft2 = ShiftTemp - m_p2;
		m_shft3 = 28 - m_p3;

 		m_mask1 = ActualMask << (32 - MaskTemp);
 		m_mask2 = ActualMask << (32 - ShiftTemp);
 		m_mask3 = ActualMask << (32 - 28);

		// Each seed must exceed 2^shift, and smaller seeds grow by doubling plus one. A seed of 0
		// for the first word becomes 1048575, the first such value above 524288.
		while (a <= (1 << m_shft1))
			a = a * 2 + 1;
		while (b <= (1 << m_shft2))
			b = b * 2 + 1;
		while (c <= (1 << m_shft3))
			c = c * 2 + 1;

		CAssert.Check (a > (1 << m_shft1), "");
		m_s1 = a;

		CAssert.Check (b > (1 << m_shft2), "");
		m_s2 = b;

		CAssert.Check (c > (1 << m_shft3), "");
		m_s3 = c;
	}

	// ===========================================================================
	public void RestoreSeed ()
	{
		// Rewinds to the last SaveSeed snapshot so the same sequence can be drawn again while the
		// static settings are unchanged.
		m_s1 = m_bs1;
		m_s2 = m_bs2;
		m_s3 = m_bs3;
	}

	// ===========================================================================
	public void SaveSeed ()
	{
		m_bs1 = m_s1;
		m_bs2 = m_s2;
		m_bs3 = m_s3;
	}
}
