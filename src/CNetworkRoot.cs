/*
 * Holds the settings and hooks shared by the networking layer: the player limit, the connection
 * key, the preferred IP family, a ban list, and the virtual callbacks that CNetworkBase invokes on
 * network events. The base callbacks either do nothing or log an error, so a subclass overrides
 * the ones it needs. CreateIPEndPoint turns "address:port" text into an endpoint for connecting
 * and for unconnected sends.
 */
using System.Net;
using UnityEngine;

using LiteNetLib;

public class SUrlParam
{
	public string Code; // Parameter Name
	public int Value; // Value if integer
	public string String; // String value. SetParameter('name', String) if null
	public EUrlParam Mode;
};

public class CNetworkRoot
{
	public static int	m_NwMaxPlayer = 2;		// Default is two players (to support older versions)
	public static int m_NbPeer;
	public static string	m_GameName = "TE4";
	/// <summary>
	/// Chooses which address family CreateIPEndPoint prefers when a host name resolves to several
	/// addresses.
	/// </summary>
	public static bool		m_LocalIPv6;
	public static CChainList m_Banned;

	public class CBanned : CChainElement
	{
		public string m_Address;
		public CBanned (string Address)
		{
			m_Address = Address;
		}
	};

	public enum EConnection { e_Disconnected, e_Connecting, e_Connected };

	public static bool IsBannedAddress(string Address)
	{
		if (m_Banned == null)
			return false;
		CBanned Ban = m_Banned.m_First as CBanned;
		while (Ban != null)
		{
			if (Address.StartsWith(Ban.m_Address + ":"))
				return true;
			Ban = Ban.m_Next as CBanned;
		}
		return false;
	}

	public virtual bool ProcessFreeMessage(CPacket Message)
	{
		Debug.LogError ("Unimplemented !\n");
		return false;
	}

	public enum EFreeMessage { e_HostQuery, e_HostInfo, e_PushThroughFor, e_AskMyHostInfo, e_ConnectionTest, e_PokingServer	};
	public void SendFreeMessage(string ToAddress, EFreeMessage Message, int Info=0, object Obj=null)
	{
		Debug.LogError ("Unimplemented !\n");
	}

	public bool CanAcceptConnection(string Address)
	{
		// With the default m_NwMaxPlayer of 2, requests are refused once m_NbPeer reaches 1.
		if (IsBannedAddress (Address) || m_NbPeer >= m_NwMaxPlayer-1)
			return false;
		return true;
	}

	public virtual void PeerConnected(string Address, object NetObj)
	{
	}

	public virtual void PeerDisconnected(string Address, object NetObj)
	{
	}

	public virtual void MessageDelivered(object Peer, object UserData)
	{
	}

		
	public virtual bool ProcessMessage(CPacket Packet)
	{
		Debug.LogError ("Unimplemented !\n");
		return false;
	}

	// "127.0.0.1:9050";
	// "[::1]:9050";
	// "[0000:0000:0000:0000:0000:0000:0000:0001]:9050"
	// "[::]:9050"
	public static IPEndPoint CreateIPEndPoint(string EndPoint)
	{
		// The colon count picks the parse: one colon means IPv4 or a host name, more means IPv6;
		// e.g. "[::1]:9050" has three.
		int Count = CToo.CountChar (EndPoint, ':', 0, -1);
		if (Count < 1) // At least one ':' separator
		{
			Debug.LogWarningFormat ("Invalid endpoint format : {0}\n", EndPoint);
			return null;
		}
		// The port follows the last colon, so an IPv6 address keeps its own colons in AddressStr.
		int iPos = EndPoint.LastIndexOf(':');
		string AddressStr = EndPoint.Substring(0, iPos);
		int PortNumber = CToo.ParseInt (EndPoint.Substring(iPos+1), 0);

		IPAddress Address;
		if (Count > 1)
		{
			if (!IPAddress.TryParse (AddressStr, out Address))
			{
				Debug.LogWarningFormat ("Invalid ipv6-adress : {0} (joined to '{1}'\n", EndPoint, AddressStr);
				return null;
			}
		}
		else
		{
			// Try direct IPv4 Parsing
			if (AddressStr == "0")
			{
				// An address of "0" yields IPAddress.Any with the port, without parsing or lookup.
				return new IPEndPoint(IPAddress.Any, PortNumber); // Special pass-through
			}
			if (!IPAddress.TryParse (AddressStr, out Address))
			{
				// Try domain name resolution (host name with port)
				IPAddress[] DnsAdress;
				// Lookup failures become an empty result, so the method ends with a warning and
				// null instead of throwing.
				try { DnsAdress = Dns.GetHostAddresses (AddressStr); }
				catch (System.Net.Sockets.SocketException) { DnsAdress = new IPAddress[0]; }
				catch (System.ArgumentException) { DnsAdress = new IPAddress[0]; }
				for (int i = 0; i < DnsAdress.Length; i++)
				{
					// Takes the first address whose family matches m_LocalIPv6, and otherwise the
					// first address returned.
					if ((DnsAdress [i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) == m_LocalIPv6)
					{
						return new IPEndPoint (DnsAdress[i], PortNumber);
					}
				}
				if (DnsAdress.Length > 0)
				{
					return new IPEndPoint(DnsAdress[0], PortNumber);
				}
				Debug.LogWarningFormat ("Invalid ipv4-adress : {0}\n", AddressStr);
				return null;
			}
		}
		return new IPEndPoint(Address, PortNumber);
	}
}
