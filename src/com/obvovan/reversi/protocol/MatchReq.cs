namespace com.obvovan.reversi.protocol
{

using System;
using FlatBuffers;

public struct MatchReq : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static MatchReq GetRootAsMatchReq(ByteBuffer _bb) { return GetRootAsMatchReq(_bb, new MatchReq()); }
  public static MatchReq GetRootAsMatchReq(ByteBuffer _bb, MatchReq obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public MatchReq __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Uid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetUidBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetUidBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public string Token { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetTokenBytes() { return __p.__vector_as_span(6); }
#else
  public ArraySegment<byte>? GetTokenBytes() { return __p.__vector_as_arraysegment(6); }
#endif
  public string Timezone { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetTimezoneBytes() { return __p.__vector_as_span(8); }
#else
  public ArraySegment<byte>? GetTimezoneBytes() { return __p.__vector_as_arraysegment(8); }
#endif

  public static Offset<MatchReq> CreateMatchReq(FlatBufferBuilder builder,
      StringOffset uidOffset = default(StringOffset),
      StringOffset tokenOffset = default(StringOffset),
      StringOffset timezoneOffset = default(StringOffset)) {
    builder.StartObject(3);
    MatchReq.AddTimezone(builder, timezoneOffset);
    MatchReq.AddToken(builder, tokenOffset);
    MatchReq.AddUid(builder, uidOffset);
    return MatchReq.EndMatchReq(builder);
  }

  public static void StartMatchReq(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddUid(FlatBufferBuilder builder, StringOffset uidOffset) { builder.AddOffset(0, uidOffset.Value, 0); }
  public static void AddToken(FlatBufferBuilder builder, StringOffset tokenOffset) { builder.AddOffset(1, tokenOffset.Value, 0); }
  public static void AddTimezone(FlatBufferBuilder builder, StringOffset timezoneOffset) { builder.AddOffset(2, timezoneOffset.Value, 0); }
  public static Offset<MatchReq> EndMatchReq(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MatchReq>(o);
  }
};


}
