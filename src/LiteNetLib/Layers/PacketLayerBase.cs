/*
 * Base for packet layers that rewrite a buffer on receive and on send. Buffer, offset and length
 * are passed by ref so a layer can resize or drop the packet. ExtraPacketSizeForLayer records the
 * bytes a layer adds.
 */
using System.Net;

namespace LiteNetLib.Layers
{
    public abstract class PacketLayerBase
    {
        public readonly int ExtraPacketSizeForLayer;

        public abstract void ProcessInboundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length);
        public abstract void ProcessOutBoundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length);

        protected PacketLayerBase(int extraPacketSizeForLayer)
        {
            ExtraPacketSizeForLayer = extraPacketSizeForLayer;
        }
    }
}
