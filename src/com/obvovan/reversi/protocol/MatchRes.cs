namespace com.obvovan.reversi.protocol
{

using System;
using FlatBuffers;

public struct MatchRes : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static MatchRes GetRootAsMatchRes(ByteBuffer _bb) { return GetRootAsMatchRes(_bb, new MatchRes()); }
  public static MatchRes GetRootAsMatchRes(ByteBuffer _bb, MatchRes obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public MatchRes __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public sbyte Board(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.GetSbyte(__p.__vector(o) + j * 1) : (sbyte)0; }
  public int BoardLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetBoardBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetBoardBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public Piece Turn { get { int o = __p.__offset(6); return o != 0 ? (Piece)__p.bb.GetSbyte(o + __p.bb_pos) : Piece.Black; } }
  public Player? Me { get { int o = __p.__offset(8); return o != 0 ? (Player?)(new Player()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Player? Opponent { get { int o = __p.__offset(10); return o != 0 ? (Player?)(new Player()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<MatchRes> CreateMatchRes(FlatBufferBuilder builder,
      VectorOffset boardOffset = default(VectorOffset),
      Piece turn = Piece.Black,
      Offset<Player> meOffset = default(Offset<Player>),
      Offset<Player> opponentOffset = default(Offset<Player>)) {
    builder.StartObject(4);
    MatchRes.AddOpponent(builder, opponentOffset);
    MatchRes.AddMe(builder, meOffset);
    MatchRes.AddBoard(builder, boardOffset);
    MatchRes.AddTurn(builder, turn);
    return MatchRes.EndMatchRes(builder);
  }

  public static void StartMatchRes(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddBoard(FlatBufferBuilder builder, VectorOffset boardOffset) { builder.AddOffset(0, boardOffset.Value, 0); }
  public static VectorOffset CreateBoardVector(FlatBufferBuilder builder, sbyte[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddSbyte(data[i]); return builder.EndVector(); }
  public static void StartBoardVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
  public static void AddTurn(FlatBufferBuilder builder, Piece turn) { builder.AddSbyte(1, (sbyte)turn, 0); }
  public static void AddMe(FlatBufferBuilder builder, Offset<Player> meOffset) { builder.AddOffset(2, meOffset.Value, 0); }
  public static void AddOpponent(FlatBufferBuilder builder, Offset<Player> opponentOffset) { builder.AddOffset(3, opponentOffset.Value, 0); }
  public static Offset<MatchRes> EndMatchRes(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MatchRes>(o);
  }
};


}
