/*
 * Signed-byte protocol codes for the two piece colours: Black 0, White 1.
 */
using FlatBuffers;

namespace com.obvovan.reversi.protocol {

public enum Piece : sbyte {
  Black = 0,
  White = 1
};

}  // namespace com.obvovan.reversi.protocol
