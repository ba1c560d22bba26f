using System;
using System.Net;
using System.Net.Sockets;

namespace LiteNetLib
{
    internal enum ConnectRequestResult
    {
        None,
        P2PLose,    //when peer connecting
        Reconnection,  //when peer was connected
        NewConnection  //when peer was disconnected
    }

    internal enum ConnectionRequestResult
    {
        None,           //connection in progress
        Accept,         //connection accepted
        Reject,         //will send reject packet
        RejectForce     //just discard connection request
    }

    /// <summary>
    /// [Flags] lets states combine with bitwise OR and makes ToString list each set bit.
    /// </summary>
    [Flags]
    public enum ConnectionState : byte
    {
        /// <summary>
        /// Bits start at 1 &lt;&lt; 1, so 0x01 is unused and no member is zero; a cleared value
        /// prints as 0.
        /// </summary>
        Outgoing            = (1 << 1),             //0x02  
        Connected           = (1 << 2),             //0x04
        ShutdownRequested   = (1 << 3),             //0x08
        Disconnected        = (1 << 4),             //0x10
        /// <summary>
        /// Leaves out Disconnected, so state &amp; Any is nonzero only while outgoing, connected or
        /// shutting down.
        /// </summary>
        Any = Outgoing | Connected | ShutdownRequested  //0x0E
    }

    /// <summary>
    /// Declared out of numeric order; the values are explicit, 0 to 4, and fit the byte base type.
    /// </summary>
    public enum DeliveryMethod : byte
    {
        Unreliable = 4,
        ReliableUnordered = 0,
        Sequenced = 1,
        ReliableOrdered = 2,
        ReliableSequenced = 3
    }

    public struct DisconnectInfo
    {
        public DisconnectReason Reason;
        public SocketError SocketErrorCode;
        public NetPacketReader AdditionalData;
    }

    internal enum DisconnectResult
    {
        None,       //no operation last disconnect
        Reject,     //reject last peer, but not disconnect itself
        Disconnect  //disconnect last peer and pass reason
    }

    public interface INatPunchListener
    {
        void OnNatIntroductionRequest(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string token);
        void OnNatIntroductionSuccess(IPEndPoint targetEndPoint, NatAddressType type, string token);
    }

    public interface IDeliveryEventListener
    {
        void OnMessageDelivered(NetPeer peer, object userData);
    }
}
