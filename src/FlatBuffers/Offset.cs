namespace FlatBuffers
{
    /// <summary>
    /// Immutable offset type. Offsets are used to track data within a buffer.
    /// </summary>
    /// <typeparam name="T">T is a type-safety stub to prevent type errors with other
    /// offset types. It will most likely be the type of what the offset indexes.</typeparam>
    public struct Offset<T> where T : struct
    {
        /// <summary>
        /// Value is the location of the offset inside of a buffer.
        /// </summary>
        public int Value;

        /// <summary>
        /// Create a new offset.
        /// </summary>
        /// <param name="value">The location of the data inside of a buffer.</param>
        public Offset(int value) { Value = value; }
    }

    /// <summary>
    /// StringOffset wraps an offset for serialized strings in a FlatBuffer's data.
    /// </summary>
    public struct StringOffset
    {
        /// <summary>
        /// Value is the location of the offset inside of a buffer.
        /// </summary>
        public int Value;

        /// <summary>
        /// Create a new string offset.
        /// </summary>
        /// <param name="value">The location of the data inside of a buffer.</param>
        public StringOffset(int value) { Value = value; }
    }

    /// <summary>
    /// VectorOffset wraps an offset FlatBuffer's data.
    /// </summary>
    public struct VectorOffset
    {
        /// <summary>
        /// Value is the location of the offset inside of a buffer.
        /// </summary>
        public int Value;

        /// <summary>
        /// Create a new vector offset.
        /// </summary>
        /// <param name="value">The location of the data inside of a buffer.</param>
        public VectorOffset(int value) { Value = value; }
    }
}
