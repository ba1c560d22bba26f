/*
 * Builds an outgoing message in a NetDataWriter and sends it through the shared NetManager or peer
 * of CNetworkBase. Call Start to clear the writer, then the Add methods in the order the receiver
 * will read them with CPacket, then one Send method. Connected sends go to the single peer in
 * two-player mode, to a given peer, or to everyone. Send(string) sends an unconnected or broadcast
 * message instead.
 */
using UnityEngine;

using LiteNetLib;
using LiteNetLib.Utils;

public class CSendingPacket
{
	public NetDataWriter m_DataWriter;

	public CSendingPacket(int Capacity=0)
	{
		// Capacity 0 uses the default writer; otherwise the writer starts at that size and can
		// grow.
		if (Capacity == 0)
			m_DataWriter = new NetDataWriter ();
		else
			m_DataWriter = new LiteNetLib.Utils.NetDataWriter (true, Capacity);

	}

	public static void CheckStarted()
	{
	}

	public void Send(ESendMethod Method, object Peer=null, bool RightNow=false)
	{
		CheckStarted ();
		// In two-player mode the Peer argument is ignored, and nothing is sent while m_MyPeer is
		// null.
		if (CNetworkRoot.m_NwMaxPlayer == 2)
		{
			// There is only ONE peer to send the message to
			if (CNetworkBase.m_MyPeer != null)
			{
				// ESendMethod values are cast directly, so they must line up with DeliveryMethod's
				// values.
				CNetworkBase.m_MyPeer.Send(m_DataWriter, (DeliveryMethod) Method);
			}
		}
		else if (Peer == null)
		{
			// Send to all peers
			CNetworkBase.m_NetServer.SendToAll(m_DataWriter, (DeliveryMethod) Method);
		}
		else
		{
			// Send to specific peer
			(Peer as NetPeer).Send(m_DataWriter, (DeliveryMethod) Method);
		}
		// RightNow flushes queued packets at once instead of waiting for the next update.
		if (RightNow)
		{
			CNetworkBase.m_NetServer.TriggerUpdate();
		}
	}

	public void SendWithDeliveryEvent(ESendMethod Method, object UserData, object Peer=null, bool RightNow=false)
	{
		CheckStarted ();
		if (CNetworkRoot.m_NwMaxPlayer == 2 && CNetworkBase.m_MyPeer != null)
		{
			// Sent on channel 0; MessageDelivered later receives UserData.
			CNetworkBase.m_MyPeer.SendWithDeliveryEvent (m_DataWriter, 0, (DeliveryMethod)Method, UserData);
		}
		else if (Peer == null)
		{
			// Send to all peers
			Debug.LogError ("Not Implemented !");
		}
		else
		{
			// Send to specific peer
			(Peer as NetPeer).SendWithDeliveryEvent (m_DataWriter, 0, (DeliveryMethod)Method, UserData);
		}
		if (RightNow)
		{
			CNetworkBase.m_NetServer.TriggerUpdate();
		}
	}

	public bool Send(string ToAddress, bool RightNow=true)
	{
		CheckStarted ();
		bool Rc = false;
		// "0:port" means broadcast, with the port parsed from index 2; e.g. "0:9050" broadcasts to
		// port 9050.
		if (ToAddress.StartsWith("0:"))
		{
			int Port = CToo.ParseInt (ToAddress, 2);
			Rc = CNetworkBase.m_NetServer.SendBroadcast(m_DataWriter, Port);
		}
		else
		{
			System.Net.IPEndPoint EndPoint = CNetworkRoot.CreateIPEndPoint (ToAddress);
			if (EndPoint != null)
			{
				Rc = CNetworkBase.m_NetServer.SendUnconnectedMessage (m_DataWriter, EndPoint);
			}
		}
		if (!Rc)
		{
			Debug.LogWarningFormat ("Warning: couldn't send message to '{0}'\n", ToAddress);
		}
		return Rc;
	}

	public void Start()
	{
		// Without this reset, the Add calls append to the previous message's bytes.
		m_DataWriter.Reset();
	}

	public void AddBool(bool Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddSbyte(sbyte Value)
	{
		m_DataWriter.Put (Value);
	}


	public void AddByte(byte Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddShort(short Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddUshort(ushort Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddInt(int Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddUint(uint Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddLong(long Value)
	{
		m_DataWriter.Put (Value);
	}

	public void AddString(string Value)
	{
		m_DataWriter.Put (Value);
	}

}
