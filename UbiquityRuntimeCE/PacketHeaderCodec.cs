/*
 * Converts a PacketHeader to and from a fixed 40-byte layout: Id at byte 0, Kind at byte 4, a
 * 16-byte Key at byte 8 and a 16-byte Iv at byte 24. Integers use the machine's byte order through
 * BitConverter. The static methods and the nested constructor and WriteTo apply the same layout,
 * and Timestamp is not part of it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
internal static partial class PacketHeaderCodec
{
    #region


    public static PacketHeader Parse(byte[] buffer)
    {
        PacketHeader result;
        byte[] data = buffer;
        result = ParseAt(data, 0);
        return result;
    }

    /// <summary>
    /// The buffer must hold at least offset + 40 bytes, otherwise Buffer.BlockCopy throws; the Key
    /// and Iv are always fresh 16-byte copies.
    /// </summary>
    public static PacketHeader ParseAt(byte[] buffer, int offset)
    {
        PacketHeader result;
        PacketHeader header;
        int position;
        byte[] word;
        header = new PacketHeader();
        header.Key = new byte[16];
        header.Iv = new byte[16];
        position = 0;
        word = new byte[4];
        Buffer.BlockCopy(buffer, position + offset, word, 0, 4);
        header.Id = BitConverter.ToInt32(word, 0);
        position += 4;
        Buffer.BlockCopy(buffer, position + offset, word, 0, 4);
        header.Kind = (PacketKind)BitConverter.ToInt32(word, 0);
        position += 4;
        Buffer.BlockCopy(buffer, position + offset, header.Key, 0, 16);
        position += 16;
        Buffer.BlockCopy(buffer, position + offset, header.Iv, 0, 16);
        result = header;
        return result;
    }


    public static byte[] Serialize(PacketHeader header)
    {
        byte[] data;
        byte[] idBytes, kindBytes;
        // A null Key or Iv leaves its 16 bytes zero; a non-null array shorter than 16 bytes makes
        // BlockCopy throw.
        data = new byte[40];
        idBytes = BitConverter.GetBytes(header.Id);
        kindBytes = BitConverter.GetBytes((int)header.Kind);
        Buffer.BlockCopy(idBytes, 0, data, 0, 4);
        Buffer.BlockCopy(kindBytes, 0, data, 4, 4);
        if (header.Key != null)
        {
            Buffer.BlockCopy(header.Key, 0, data, 8, 16);
        }
        if (header.Iv != null)
        {
            Buffer.BlockCopy(header.Iv, 0, data, 24, 16);
        }
        return data;
    }
    #endregion
    #region
    internal sealed partial class PacketHeader
    {
        #region
        public int Id;
        public PacketKind Kind;
        /// <summary>
        /// Marshaled as inline 16-byte arrays, matching the serialized layout.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Key;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Iv;
        /// <summary>
        /// Not read or written by any codec method.
        /// </summary>
        public DateTime Timestamp;
        #endregion
        #region
        /// <summary>
        /// Reads the same layout as ParseAt, except that position starts at offset itself.
        /// </summary>
        internal PacketHeader(byte[] buffer, int offset)
        {
            this.Key = new byte[16];
            this.Iv = new byte[16];
            int position;
            byte[] word;
            position = offset;
            word = new byte[4];
            Buffer.BlockCopy(buffer, position, word, 0, 4);
            this.Id = BitConverter.ToInt32(word, 0);
            position += 4;
            Buffer.BlockCopy(buffer, position, word, 0, 4);
            this.Kind = (PacketKind)BitConverter.ToInt32(word, 0);
            position += 4;
            Buffer.BlockCopy(buffer, position, this.Key, 0, 16);
            position += 16;
            Buffer.BlockCopy(buffer, position, this.Iv, 0, 16);
        }

        internal void WriteTo(byte[] buffer, int offset)
        {
            int position;
            byte[] idBytes, kindBytes;
            position = offset;
            idBytes = BitConverter.GetBytes(this.Id);
            kindBytes = BitConverter.GetBytes((int)this.Kind);
            Buffer.BlockCopy(idBytes, 0, buffer, position, 4);
            position += 4;
            Buffer.BlockCopy(kindBytes, 0, buffer, position, 4);
            position += 4;
            // position moves past the key only when a Key is written, so with a null Key the Iv is
            // written at offset + 8 instead of offset + 24.
            if (this.Key != null)
            {
                Buffer.BlockCopy(this.Key, 0, buffer, position, 16);
                position += 16;
            }
            if (this.Iv != null)
            {
                Buffer.BlockCopy(this.Iv, 0, buffer, position, 16);
            }
        }
        #endregion
    }
    #endregion
}
