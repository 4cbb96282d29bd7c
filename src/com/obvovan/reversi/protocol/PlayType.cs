/*
 * Signed-byte protocol codes for a player action: Put 0 or Resign 1.
 */
using FlatBuffers;

namespace com.obvovan.reversi.protocol {

public enum PlayType : sbyte {
  Put = 0,
  Resign = 1
};

}  // namespace com.obvovan.reversi.protocol
