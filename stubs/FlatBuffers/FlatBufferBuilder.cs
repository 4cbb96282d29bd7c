// Stand-in bridge for the FlatBuffers runtime: forwards to Google.FlatBuffers.
namespace FlatBuffers
{
    /// <summary>
    /// Builds a buffer back to front; a field equal to its default is not written.
    /// </summary>
    public class FlatBufferBuilder
    {
        private readonly Google.FlatBuffers.FlatBufferBuilder inner;

        public FlatBufferBuilder(int initialSize)
        {
            inner = new Google.FlatBuffers.FlatBufferBuilder(initialSize);
        }

        public StringOffset CreateString(string s) { return new StringOffset(inner.CreateString(s).Value); }

        public void StartObject(int numFields) { inner.StartTable(numFields); }

        public int EndObject() { return inner.EndTable(); }

        public void AddOffset(int slot, int offset, int defaultValue) { inner.AddOffset(slot, offset, defaultValue); }

        public void AddBool(int slot, bool value, bool defaultValue) { inner.AddBool(slot, value, defaultValue); }

        public void AddSbyte(int slot, sbyte value, sbyte defaultValue) { inner.AddSbyte(slot, value, defaultValue); }

        public void AddSbyte(sbyte value) { inner.AddSbyte(value); }

        public void AddByte(int slot, byte value, byte defaultValue) { inner.AddByte(slot, value, defaultValue); }

        public void AddUshort(int slot, ushort value, ushort defaultValue) { inner.AddUshort(slot, value, defaultValue); }

        public void AddInt(int slot, int value, int defaultValue) { inner.AddInt(slot, value, defaultValue); }

        public void StartVector(int elemSize, int count, int alignment) { inner.StartVector(elemSize, count, alignment); }

        public VectorOffset EndVector() { return new VectorOffset(inner.EndVector().Value); }

        public void Finish(int rootTable) { inner.Finish(rootTable); }

        /// <summary>
        /// Only the finished bytes, not the whole backing array.
        /// </summary>
        public byte[] SizedByteArray() { return inner.SizedByteArray(); }
    }
}
