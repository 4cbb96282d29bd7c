/*
 * Reads and writes a FlatBuffers table whose one sbyte field holds an EmptyMsg. A reader views the
 * table in place inside a ByteBuffer, and a writer builds it through a FlatBufferBuilder between
 * StartObject and EndObject.
 */
namespace com.obvovan.reversi.protocol
{
using FlatBuffers;

public struct EmptyReq : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static EmptyReq GetRootAsEmptyReq(ByteBuffer _bb) { return GetRootAsEmptyReq(_bb, new EmptyReq()); }
  /// <summary>
  /// The int stored at Position is the root table's offset from Position, so adding Position gives
  /// the table's absolute start.
  /// </summary>
  public static EmptyReq GetRootAsEmptyReq(ByteBuffer _bb, EmptyReq obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public EmptyReq __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public EmptyMsg Msg { get { int o = __p.__offset(4); return o != 0 ? (EmptyMsg)__p.bb.GetSbyte(o + __p.bb_pos) : EmptyMsg.Ping; } }

  public static Offset<EmptyReq> CreateEmptyReq(FlatBufferBuilder builder,
      EmptyMsg msg = EmptyMsg.Ping) {
    builder.StartObject(1);
    EmptyReq.AddMsg(builder, msg);
    return EmptyReq.EndEmptyReq(builder);
  }

  public static void StartEmptyReq(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// The builder skips a value equal to the default 0, and the reader then returns Ping.
  /// </summary>
  public static void AddMsg(FlatBufferBuilder builder, EmptyMsg msg) { builder.AddSbyte(0, (sbyte)msg, 0); }
  public static Offset<EmptyReq> EndEmptyReq(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<EmptyReq>(o);
  }
};


}
