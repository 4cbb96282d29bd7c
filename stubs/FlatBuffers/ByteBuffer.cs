// Stand-in bridge for the FlatBuffers runtime: forwards to Google.FlatBuffers.
namespace FlatBuffers
{
    /// <summary>
    /// A received or built buffer; reads are little-endian, at absolute positions.
    /// </summary>
    public class ByteBuffer
    {
        internal readonly Google.FlatBuffers.ByteBuffer Inner;

        public ByteBuffer(byte[] buffer)
        {
            Inner = new Google.FlatBuffers.ByteBuffer(buffer);
        }

        public int Position
        {
            get { return Inner.Position; }
        }

        public byte Get(int index) { return Inner.Get(index); }

        public sbyte GetSbyte(int index) { return Inner.GetSbyte(index); }

        public ushort GetUshort(int index) { return Inner.GetUshort(index); }

        public int GetInt(int index) { return Inner.GetInt(index); }
    }
}
