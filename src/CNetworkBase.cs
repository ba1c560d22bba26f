/*
 * Drives one LiteNetLib NetManager held in static fields: Init configures it, Start binds a port,
 * and ReceiveMessagesAndEvents and SendMessages pump it. An instance serves as the library's event
 * listener and logger, turning its callbacks into the CNetworkRoot virtuals. Incoming data is
 * wrapped in slots of a fixed ring of 64 CPacket objects. A handler either keeps a slot and frees
 * it later, or lets the receive callback free it at once.
 */
using System.Net;
using System.Threading;

using UnityEngine;

// Available only for LiteNet
using LiteNetLib;

public class CNetworkBase : CNetworkRoot, INetEventListener, INetLogger
{
    public static NetManager m_NetServer;
	/// <summary>
	/// Set when a peer connects and cleared only when that same peer disconnects. In two-player
	/// mode, CSendingPacket sends to this peer alone.
	/// </summary>
	public static NetPeer m_MyPeer; // When there is only ONE opponent...
	public static string m_LastPeerAddress = string.Empty;
	/// <summary>
	/// A ring of reusable receive wrappers; m_PacketIndex is the running counter that picks the
	/// next slot.
	/// </summary>
	static CPacket[] m_Packet;
	static int m_PacketIndex = 0;

	public static void CloseSession()
	{
		if (IsRunning())
		{
			m_NetServer.DisconnectAll ();
			m_NetServer.Stop ();
		}
	}

	public static string GetOtherIp()
	{
		// With no current peer, returns the address saved at the last connection, prefixed with
		// "0-".
		return m_MyPeer != null ? "" + m_MyPeer.Address : "0-" + m_LastPeerAddress;
	}

	public void Init()
	{
		// Must run before the static methods, which use m_NetServer directly; only IsRunning and
		// CloseSession tolerate it being null.
		NetDebug.Logger = this;
		m_NetServer = new NetManager(this,null); // No background thread for now !
		m_NetServer.BroadcastReceiveEnabled = true;// Needed to send broadcast packets
		m_NetServer.UnconnectedMessagesEnabled = true;
		// With the unsynced events, receive and delivery callbacks can run on the library's thread
		// instead of inside PollEvents. For that reason, slot selection below uses Interlocked and
		// a per-slot lock.
		m_NetServer.UnsyncedReceiveEvent = true;
		m_NetServer.UnsyncedDeliveryEvent = true;
		// With AutoRecycle off, each received reader stays valid until CPacket.Free recycles it.
		m_NetServer.AutoRecycle = false;
		m_NetServer.UpdateTime = 100; // 100ms or 10 times a second
		// 100*4*30 = 12000 ms, so a silent peer is dropped after 12 seconds.
		m_NetServer.DisconnectTimeout = 100*4*30; // Default is 5000 (5s), but if you suspend LiteNetLib_Sample on Client Window, server disconnects itself
		m_Packet = CArray.New<CPacket> (64); // 64 should do
	}

	public static void Uninit()
	{
		m_NetServer = null;
		m_MyPeer = null;
	}

	public static bool Start(int Port, out int UsedPort)
	{
		// A running manager already bound to Port is reused; one on any other port is stopped and
		// restarted.
		if (m_NetServer.IsRunning)
		{
			if (m_NetServer.LocalPort == Port)
			{
				UsedPort = m_NetServer.LocalPort;
				return true;
			}
			m_NetServer.Stop ();
		}
		// Port 0 lets the operating system choose a free port, which UsedPort then reports; e.g.
		// asking for a taken 9050 yields some other number.
		bool Rc = m_NetServer.Start(Port) || m_NetServer.Start(0);	// Port taken (another player on this machine): any port
		UsedPort = m_NetServer.LocalPort;
		return Rc;
	}

    public static void ReceiveMessagesAndEvents()
    {
        m_NetServer.PollEvents();
    }

    public static void SendMessages()
    {
        m_NetServer.TriggerUpdate();
    }

	public static bool IsRunning()
	{
		return m_NetServer != null ? m_NetServer.IsRunning : false;
	}

    public void WriteNet(NetLogLevel level, string str, params object[] args)
    {
        Debug.LogFormat(str, args);
    }

	public static object ConnectTo(string Address)
	{
		IPEndPoint EndPoint = CreateIPEndPoint(Address);
		if (EndPoint == null)
		{
			return null;
		}
		// m_GameName is the key the remote side checks with AcceptIfKey. Returns the NetPeer as an
		// object, or null when the address can't be turned into an endpoint.
		return m_NetServer.Connect (EndPoint, m_GameName);
	}

	public static EConnection CheckConnection(object PeerObj)
	{
		NetPeer Peer = PeerObj as LiteNetLib.NetPeer;
		if (Peer == null)
		{
			return EConnection.e_Disconnected;
		}
		switch (Peer.ConnectionState)
		{
		// Any state not listed falls through, via default, to e_Disconnected.
		default:
		case LiteNetLib.ConnectionState.ShutdownRequested:
		case LiteNetLib.ConnectionState.Disconnected: return EConnection.e_Disconnected;
		case LiteNetLib.ConnectionState.Outgoing: return EConnection.e_Connecting;
		case LiteNetLib.ConnectionState.Connected: return EConnection.e_Connected;
		}
	}

	// Called when we connect to a server
	public void OnPeerConnected(NetPeer Peer)
	{
		Debug.Log("[SERVER] We have new peer " + Peer);
		m_MyPeer = Peer;
		PeerConnected(Peer.ToString(), Peer);
		m_LastPeerAddress = "" + m_MyPeer.Address; // Backup so it can be used after session closing.
	}

	// Called when someone connects to us
    public void OnConnectionRequest(ConnectionRequest Request)
    {
		// Accepted only when the address is not banned, there is room for another peer, and the
		// request's key equals m_GameName.
		if (CanAcceptConnection(Request.RemoteEndPoint.ToString()))
		{
			Request.AcceptIfKey(m_GameName);
		}
    }

    public void OnPeerDisconnected(NetPeer Peer, DisconnectInfo disconnectInfo)
    {
        Debug.Log("[SERVER] peer disconnected " + Peer + ", info: " + disconnectInfo.Reason);
		if (Peer == m_MyPeer)
			m_MyPeer = null;
		PeerDisconnected(Peer.ToString(), Peer);
    }

    public void OnNetworkError(IPEndPoint endPoint, System.Net.Sockets.SocketError socketErrorCode)
    {
        Debug.Log("[SERVER] error " + socketErrorCode);
    }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }

	public static bool GetConnectionInfo(object PeerObj, out long NbPeerPacketSent, out long NbPeerPacketLost)
	{
		NetPeer peer = PeerObj as LiteNetLib.NetPeer;
		if (peer != null)
		{
			NbPeerPacketSent = peer.Statistics.PacketsSent;
			NbPeerPacketLost = peer.Statistics.PacketLoss;
		}
		else
		{
			NbPeerPacketSent = NbPeerPacketLost = 0;
			Debug.LogWarningFormat ("Warning: '{0}' isn't a NetPeer !\n", PeerObj);
		}
		// Returns true even when PeerObj is not a NetPeer, with both counts set to 0.
		return true;
	}

    public void OnNetworkReceiveUnconnected(IPEndPoint RemoteEndPoint, NetPacketReader Reader, UnconnectedMessageType MessageType)
    {
		// Interlocked.Increment gives each callback its own counter value; e.g. value 65 selects
		// slot 1. The lock stops two callbacks from filling the same slot at once.
		int PacketIndex = System.Threading.Interlocked.Increment (ref m_PacketIndex);
		CPacket Packet = m_Packet[(PacketIndex % m_Packet.Length)];

		lock (Packet)
		{
			// A slot still holding a reader has not been freed since 64 receives ago, and in that
			// case the new message is not processed.
			CAssert.Check (Packet.m_Reader == null, "Free Packet Overrun !");
			if (Packet.m_Reader == null)
			{
				Packet.m_FromAddress = RemoteEndPoint.ToString ();
				Packet.m_Reader = Reader;
				// A true result means the handler keeps the packet and must call Free itself;
				// false frees it here.
				if (!ProcessFreeMessage(Packet))
				{
					Packet.Free ();
				}
			}
		}
    }

    public void OnNetworkReceive(NetPeer Peer, NetPacketReader Reader, byte Channel, DeliveryMethod deliveryMethod)
    {
		int PacketIndex = System.Threading.Interlocked.Increment (ref m_PacketIndex);
		CPacket Packet = m_Packet[(PacketIndex % m_Packet.Length)];

		lock (Packet)
		{
			CAssert.Check (Packet.m_Reader == null, "Packet Overrun !");
			if (Packet.m_Reader == null)
			{
				Packet.m_Peer = Peer;
				Packet.m_Reader = Reader;
				if (!ProcessMessage(Packet))
				{
					Packet.Free ();
				}
			}
		}
    }

    public void OnMessageDelivered(NetPeer Peer, object UserData)
    {
        MessageDelivered(Peer, UserData);
    }
		
	public static int GetNonSequentialMessageSendingPendingCount(object PeerObj)
	{
		// LiteNetLib 2.1.5 gives no count of a peer's unreliable queue (only of its reliable ones);
		// nothing calls this.
		return 0;
	}
};
