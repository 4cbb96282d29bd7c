/*
 * Lets a FlatBuffers accessor be bound to an offset in a ByteBuffer and expose that buffer.
 */
namespace FlatBuffers
{
    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    }
};
