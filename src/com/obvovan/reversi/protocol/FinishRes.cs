namespace com.obvovan.reversi.protocol
{

using System;
using FlatBuffers;

public struct FinishRes : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static FinishRes GetRootAsFinishRes(ByteBuffer _bb) { return GetRootAsFinishRes(_bb, new FinishRes()); }
  public static FinishRes GetRootAsFinishRes(ByteBuffer _bb, FinishRes obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public FinishRes __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public FinishType Type { get { int o = __p.__offset(4); return o != 0 ? (FinishType)__p.bb.GetSbyte(o + __p.bb_pos) : FinishType.Normal; } }
  public FinishResult Result { get { int o = __p.__offset(6); return o != 0 ? (FinishResult)__p.bb.GetSbyte(o + __p.bb_pos) : FinishResult.Lose; } }
  public sbyte Board(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetSbyte(__p.__vector(o) + j * 1) : (sbyte)0; }
  public int BoardLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetBoardBytes() { return __p.__vector_as_span(8); }
#else
  public ArraySegment<byte>? GetBoardBytes() { return __p.__vector_as_arraysegment(8); }
#endif
  public int WeeklyPreELO { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int WeeklyELO { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int AllTimePreELO { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int AllTimeELO { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<FinishRes> CreateFinishRes(FlatBufferBuilder builder,
      FinishType type = FinishType.Normal,
      FinishResult result = FinishResult.Lose,
      VectorOffset boardOffset = default(VectorOffset),
      int weeklyPreELO = 0,
      int weeklyELO = 0,
      int allTimePreELO = 0,
      int allTimeELO = 0) {
    builder.StartObject(7);
    FinishRes.AddAllTimeELO(builder, allTimeELO);
    FinishRes.AddAllTimePreELO(builder, allTimePreELO);
    FinishRes.AddWeeklyELO(builder, weeklyELO);
    FinishRes.AddWeeklyPreELO(builder, weeklyPreELO);
    FinishRes.AddBoard(builder, boardOffset);
    FinishRes.AddResult(builder, result);
    FinishRes.AddType(builder, type);
    return FinishRes.EndFinishRes(builder);
  }

  public static void StartFinishRes(FlatBufferBuilder builder) { builder.StartObject(7); }
  public static void AddType(FlatBufferBuilder builder, FinishType type) { builder.AddSbyte(0, (sbyte)type, 0); }
  public static void AddResult(FlatBufferBuilder builder, FinishResult result) { builder.AddSbyte(1, (sbyte)result, 1); }
  public static void AddBoard(FlatBufferBuilder builder, VectorOffset boardOffset) { builder.AddOffset(2, boardOffset.Value, 0); }
  public static VectorOffset CreateBoardVector(FlatBufferBuilder builder, sbyte[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddSbyte(data[i]); return builder.EndVector(); }
  public static void StartBoardVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
  public static void AddWeeklyPreELO(FlatBufferBuilder builder, int weeklyPreELO) { builder.AddInt(3, weeklyPreELO, 0); }
  public static void AddWeeklyELO(FlatBufferBuilder builder, int weeklyELO) { builder.AddInt(4, weeklyELO, 0); }
  public static void AddAllTimePreELO(FlatBufferBuilder builder, int allTimePreELO) { builder.AddInt(5, allTimePreELO, 0); }
  public static void AddAllTimeELO(FlatBufferBuilder builder, int allTimeELO) { builder.AddInt(6, allTimeELO, 0); }
  public static Offset<FinishRes> EndFinishRes(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<FinishRes>(o);
  }
};


}
