/*
 * Reads and writes little-endian shorts, bytes, bools, scaled vectors and quaternions in a byte
 * array, at either a fixed position or a position that advances by itself. Every position goes
 * through GetOffset, which adds the static base offset and, in streaming mode, a running cursor.
 * The offset fields are static, so all buffers share one cursor: set it with SetBaseOffset or
 * SetStreamingOffset before a streamed sequence. The Index overloads always use fixed positions
 * and leave the cursor alone.
 */
using System;
using UnityEngine;

// ============================================================================
// Various methods of storing values inside a buffer.
// ^^^^^^^^^^^^^^^^^
// - Access can be streaming or random, with relative or absolute positioning.
// - Relative positioning starts at CByteBuffer::m_BaseOffset
// - Base offset can be set, and then reset to zero.
// ============================================================================
public class CByteBuffer
{
	// ===========================================================================
	public static int m_BaseOffset;
	/// <summary>
	/// Bytes already used by the current streamed sequence; each repeated streaming call adds it to
	/// the position.
	/// </summary>
	public static int m_StreamingOffset;
	/// <summary>
	/// Absolute position that began the current streamed sequence; a streaming call at a different
	/// position starts a new sequence there.
	/// </summary>
	public static int m_PreviousOffset;

	// ===========================================================================
	public byte[] m_Buffer;

	// ===========================================================================
	private const float	es_QuaternionSaveScale = 32767.0f;
	/// <summary>
	/// Maps a component in [-1, 1] onto the short range: 0.5 saves as 16383 (truncated from
	/// 16383.5) and loads back as about 0.49998.
	/// </summary>
	private const float	es_QuaternionLoadScale = 1.0f / es_QuaternionSaveScale;

	// ===========================================================================
	public CByteBuffer (int Size)
	{
		m_Buffer = new byte [Size];
	}

	// ===========================================================================
	public CByteBuffer (byte[] Buffer)
	{
		// The array reference is kept as is, so writes show up in the caller's array.
		m_Buffer = Buffer;
	}

	// ============================================================================
	// Base Offsetting
	// ============================================================================
	public static void SetBaseOffset (int Offset)
	{
		// Setting m_PreviousOffset to the base means the next streaming call with Offset 0 matches
		// and starts at the base itself.
		m_BaseOffset = m_PreviousOffset = Offset;
		m_StreamingOffset = 0;
	}

	// ============================================================================
	public static void SetStreamingOffset (int Offset)
	{
		// The next streaming call with Offset 0 lands at base + Offset: with base 10,
		// SetStreamingOffset(6) and then GetShort() reads bytes 16 and 17.
		m_PreviousOffset = m_BaseOffset;
		m_StreamingOffset = Offset;
	}

	// ============================================================================
	public static int GetOffset (int Offset, bool Streaming, int NextSize = 0)
	{
		// With base 10 and a fresh cursor, GetShort(0) reads at 10 and the next GetShort(0) at 12.
		// A new position such as GetShort(4) resets the cursor and reads at 14, and its repeats
		// continue from 16. Non-streaming calls only add the base.
		Offset += m_BaseOffset;
		if (Streaming)
		{
			if (Offset != m_PreviousOffset)
			{
				m_StreamingOffset = 0;
				m_PreviousOffset = Offset;
			}
			else
				Offset += m_StreamingOffset;

			// The cursor advances after the position is chosen, so the value starts at the
			// returned position and NextSize bytes are reserved for it.
			m_StreamingOffset += NextSize;
		}

		return Offset;
	}

	// ============================================================================
	// Access at Offset (bytes) in the buffer
	// ============================================================================
	public short GetShort (int Offset = 0, bool Streaming = true)
	{
		Offset = GetOffset (Offset, Streaming, 2);

		// Low byte first; the cast to short wraps sums of 0x8000 and above, so bytes FF FF give
		// -1.
		return (short)(m_Buffer [Offset] + (m_Buffer [Offset + 1] << 8));
	}

	// ============================================================================
	public short GetShort (int Offset, int Index)
	{
		return GetShort (Offset + (Index * 2), false);
	}

	// ============================================================================
	public void SetShort (int Value, int Offset = 0, bool Streaming = true)
	{
		Offset = GetOffset (Offset, Streaming, 2);

		// Only the low 16 bits of Value are stored.
		m_Buffer [Offset] = (byte)Value;
		m_Buffer [Offset + 1] = (byte)(Value >> 8);
	}

	// ============================================================================
	public void SetShort (int Value, int Offset, int Index)
	{
		SetShort (Value, Offset + (Index * 2), false);
	}

	// ============================================================================
	public void SetVec3 (Vector3 v, float Scale, int Offset = 0, bool Streaming = true)
	{
		v *= Scale;
		// Scaled components are truncated toward zero. Every call passes the same Offset, so the
		// three shorts sit side by side only in streaming mode; with Streaming false they all go
		// to the same position.
		SetShort ((int)(short)v.x, Offset, Streaming);
		SetShort ((int)(short)v.y, Offset, Streaming);
		SetShort ((int)(short)v.z, Offset, Streaming);
	}

	// ============================================================================
	public Vector3 GetVec3 (float InvScale, int Offset = 0, bool Streaming = true)
	{
		// C# evaluates arguments left to right, so x, y and z are read in the order SetVec3 wrote
		// them. Pass the reciprocal of the save Scale to get back the original size.
		return new Vector3 (GetShort (Offset, Streaming), GetShort (Offset, Streaming), GetShort (Offset, Streaming)) * InvScale;
	}

	// ============================================================================
	public void SetQuaternion (Quaternion q, int Offset = 0, bool Streaming = true)
	{
		SetShort ((int)(short)(q.x * es_QuaternionSaveScale), Offset, Streaming);
		SetShort ((int)(short)(q.y * es_QuaternionSaveScale), Offset, Streaming);
		SetShort ((int)(short)(q.z * es_QuaternionSaveScale), Offset, Streaming);
		SetShort ((int)(short)(q.w * es_QuaternionSaveScale), Offset, Streaming);
	}

	// ============================================================================
	public Quaternion GetQuaternion (int Offset = 0, bool Streaming = true)
	{
		return new Quaternion (GetShort (Offset, Streaming) * es_QuaternionLoadScale, GetShort (Offset, Streaming) * es_QuaternionLoadScale, GetShort (Offset, Streaming) * es_QuaternionLoadScale, GetShort (Offset, Streaming) * es_QuaternionLoadScale);
	}

	// ============================================================================
	public byte GetByte (int Offset = 0, bool Streaming = true)
	{
		Offset = GetOffset (Offset, Streaming, 1);

		return m_Buffer [Offset];
	}

	// ============================================================================
	public byte GetByte (int Offset, int Index)
	{
		return GetByte (Offset + Index, false);
	}

	// ============================================================================
	public void SetByte (int Value, int Offset = 0, bool Streaming = true)
	{
		Offset = GetOffset (Offset, Streaming, 1);

		// Stores the low 8 bits, so -1 and 255 both become 0xFF.
		m_Buffer [Offset] = (byte)Value;
	}

	// ============================================================================
	public void SetByte (int Value, int Offset, int Index)
	{
		SetByte (Value, Offset + Index, false);
	}

	// ============================================================================
	public sbyte GetSByte (int Offset = 0, bool Streaming = true)
	{
		// Reads the byte as signed: 0xFF comes back as -1, so SetSByte(-1) round-trips.
		return (sbyte)GetByte (Offset, Streaming);
	}

	// ============================================================================
	public sbyte GetSByte (int Offset, int Index)
	{
		return (sbyte)GetByte (Offset + Index, false);
	}

	// ============================================================================
	public void SetSByte (int Value, int Offset = 0, bool Streaming = true)
	{
		SetByte (Value, Offset, Streaming);
	}

	// ============================================================================
	public void SetSByte (int Value, int Offset, int Index)
	{
		SetByte (Value, Offset + Index, false);
	}

	// ============================================================================
	public void SetBool (bool Value, int Offset = 0, bool Streaming = true)
	{
		SetByte (Value ? 1 : 0, Offset, Streaming);
	}

	// ============================================================================
	public void SetBool (bool Value, int Offset, int Index)
	{
		SetByte (Value ? 1 : 0, Offset + Index, false);
	}

	// ============================================================================
	public bool GetBool (int Offset = 0, bool Streaming = true)
	{
		// Any nonzero byte reads as true, not only the 1 that SetBool writes.
		return GetByte (Offset, Streaming) == 0 ? false : true;
	}

	// ============================================================================
	public bool GetBool (int Offset, int Index)
	{
		return GetBool (Offset + Index, false);
	}
}
