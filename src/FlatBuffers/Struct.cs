/*
 * Pairs a ByteBuffer with a position, the two values a FlatBuffers struct accessor reads from.
 */
namespace FlatBuffers
{
    public struct Struct
    {
        public int bb_pos;
        public ByteBuffer bb;
    }
};
