/*
 * Signed-byte protocol codes for messages named Ping (0) and Resign (1).
 */
using FlatBuffers;

namespace com.obvovan.reversi.protocol {

public enum EmptyMsg : sbyte {
  Ping = 0,
  Resign = 1
};

}  // namespace com.obvovan.reversi.protocol
