/*
 * Packet layer that XORs every payload byte with a repeating key, the same operation in both
 * directions. Applying it twice with one key restores the data, and the packet size never changes.
 * While no key is set, packets pass through untouched.
 */
using System;
using System.Net;
using System.Text;

namespace LiteNetLib.Layers
{
    public class XorEncryptLayer : PacketLayerBase
    {
        private byte[] _byteKey;

        public XorEncryptLayer() : base(0)
        {
        }

        public XorEncryptLayer(byte[] key) : this()
        {
            SetKey(key);
        }

        public XorEncryptLayer(string key) : this()
        {
            SetKey(key);
        }

        public void SetKey(string key)
        {
            _byteKey = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>
        /// Reuses the key buffer when the new key has the same length, and copies the bytes in, so
        /// later changes to the caller's array do not reach this layer.
        /// </summary>
        public void SetKey(byte[] key)
        {
            if (_byteKey == null || _byteKey.Length != key.Length)
                _byteKey = new byte[key.Length];
            Buffer.BlockCopy(key, 0, _byteKey, 0, key.Length);
        }

        public override void ProcessInboundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length)
        {
            if (_byteKey == null)
                return;
            for (int i = 0, j = offset; i < length; i++, j++)
            {
                // The key index restarts at the payload start, not at offset: with a 3 byte key,
                // payload bytes 0, 3 and 6 use key byte 0.
                data[j] ^= _byteKey[i % _byteKey.Length];
            }
        }

        public override void ProcessOutBoundPacket(IPEndPoint endPoint, ref byte[] data, ref int offset, ref int length)
        {
            if (_byteKey == null)
                return;
            for (int i = 0, j = offset; i < length; i++, j++)
            {
                data[j] ^= _byteKey[i % _byteKey.Length];
            }
        }
    }
}
