/*
 * Wraps a received LiteNetLib reader together with its sender, which is either a peer or a text
 * address, and exposes typed reads in the order the sender wrote them. A packet is in use while it
 * holds a reader; Free returns the reader to the library and empties the packet for reuse.
 */
using LiteNetLib;
using LiteNetLib.Utils;

public class CPacket : CChainElement
{
	public object m_Peer;
	public string m_FromAddress;
	public double m_ReceivedTimeMs;
	public NetPacketReader m_Reader;

	public CPacket ()
	{
	}

	public CPacket (object Peer, NetPacketReader Reader)
	{
		m_Peer = Peer;
		m_Reader = Reader;
	}

	public void Free()
	{
		// Call once per filled packet, because it recycles the reader before clearing it.
		m_Reader.Recycle();
		m_Peer = null;
		m_Reader = null;
		m_FromAddress = null;
	}

	public bool IsAvailable()
	{
		return m_Reader != null;
	}

	public int GetOffset()
	{
		return m_Reader.Position;
	}

	public void SetOffset(int Offset)
	{
		// Moves by the difference from the current position; e.g. at position 4, SetOffset(10)
		// skips 6 bytes.
		m_Reader.SkipBytes(Offset - m_Reader.Position);
	}

	public int GetSizeLeft()
	{
		return m_Reader.AvailableBytes;
	}

	public long GetLong()
	{
		return m_Reader.GetLong();
	}

	public int GetInt()
	{
		return m_Reader.GetInt();
	}

	public uint GetUInt()
	{
		return m_Reader.GetUInt();
	}

	public short GetShort()
	{
		return m_Reader.GetShort();
	}

	public ushort GetUshort()
	{
		return m_Reader.GetUShort();
	}

	public byte GetByte()
	{
		return m_Reader.GetByte();
	}

	public sbyte GetSbyte()
	{
		return m_Reader.GetSByte();
	}

	public bool GetBool()
	{
		return m_Reader.GetBool();
	}

	public string GetString()
	{
		return m_Reader.GetString();
	}

	public byte PeekByte()
	{
		return m_Reader.PeekByte();
	}

	public ushort PeekUshort()
	{
		return m_Reader.PeekUShort();
	}
}
