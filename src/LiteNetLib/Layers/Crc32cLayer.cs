/*
 * Packet layer that appends a CRC-32C checksum of the payload on send, and checks and strips it on
 * receive. It reserves ChecksumSize extra bytes per packet through the base class. A packet that
 * is too short or fails the check is dropped by setting length to 0.
 */
using System;
using System.Net;
using System.Text;
using LiteNetLib.Utils;

namespace LiteNetLib.Layers
{
    public sealed class Crc32cLayer : PacketLayerBase
    {
        public Crc32cLayer() : base(CRC32C.ChecksumSize)
        {
        }

        public override void ProcessInboundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length)
        {
            if (length < NetConstants.HeaderSize + CRC32C.ChecksumSize)
            {
                NetDebug.WriteError("[NM] DataReceived size: bad!");
                length = 0;
                return;
            }
            // The stored checksum is the trailing ChecksumSize bytes, compared against a fresh
            // checksum of everything before them.
            int checksumPoint = length - CRC32C.ChecksumSize;
            if (CRC32C.Compute(data, offset, checksumPoint) != BitConverter.ToUInt32(data, checksumPoint))
            {
                length = 0;
                return;
            }

            length -= CRC32C.ChecksumSize;
        }

        public override void ProcessOutBoundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length)
        {
            // Writes the checksum right after the payload, so the buffer needs ChecksumSize spare
            // bytes there.
            FastBitConverter.GetBytes(data, length, CRC32C.Compute(data, offset, length));
            length += CRC32C.ChecksumSize;
        }
    }
}
