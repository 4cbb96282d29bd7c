/*
 * Signed-byte protocol codes for how a game ended: Normal 0 or Resign 1.
 */
using FlatBuffers;

namespace com.obvovan.reversi.protocol {

public enum FinishType : sbyte {
  Normal = 0,
  Resign = 1
};

}  // namespace com.obvovan.reversi.protocol
