// Stand-in bridge for the FlatBuffers runtime: forwards to Google.FlatBuffers.
using System;

namespace FlatBuffers
{
    /// <summary>
    /// A table inside a buffer: bb_pos is where the table starts in bb.
    /// </summary>
    public struct Table
    {
        public int bb_pos;
        public ByteBuffer bb;

        private Google.FlatBuffers.Table Inner
        {
            get { return new Google.FlatBuffers.Table(bb_pos, bb.Inner); }
        }

        public int __offset(int vtableOffset) { return Inner.__offset(vtableOffset); }

        public int __indirect(int offset) { return Inner.__indirect(offset); }

        public string __string(int offset) { return Inner.__string(offset); }

        public int __vector_len(int offset) { return Inner.__vector_len(offset); }

        public int __vector(int offset) { return Inner.__vector(offset); }

        public ArraySegment<byte>? __vector_as_arraysegment(int offset) { return Inner.__vector_as_arraysegment(offset); }
    }
}
