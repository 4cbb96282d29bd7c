/*
 * Holds the fixed byte length, four, of a FlatBuffers file identifier.
 */
namespace FlatBuffers
{
    public static class FlatBufferConstants
    {
        public const int FileIdentifierLength = 4;
    }
};
