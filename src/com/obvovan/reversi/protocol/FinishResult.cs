/*
 * Signed-byte protocol codes for a game outcome: Win 0, Lose 1, Draw 2.
 */
using FlatBuffers;

namespace com.obvovan.reversi.protocol {

public enum FinishResult : sbyte {
  Win = 0,
  Lose = 1,
  Draw = 2
};

}  // namespace com.obvovan.reversi.protocol
