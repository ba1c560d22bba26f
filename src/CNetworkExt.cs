/*
 * Extensions call the packet's Start, then write either a ushort message header or a one-byte free
 * message id.
 */
using UnityEngine;

public static class CNetworkExt {
    public static void Start(this CSendingPacket Packet, CNetworkSys.EId Id, int Count = -1) {
        Packet.Start();
        // The header is built from Id and Count (default -1) and converted to ushort before
        // writing.
        Packet.AddUshort((ushort)new CNetworkSys.SMessageHeader(Id, Count));
    }
    public static void Start(this CSendingPacket Packet, CNetworkRoot.EFreeMessage Id) {
        Packet.Start();
        Packet.AddByte((byte)Id);
    }
}
