/*
 * Carries a board coordinate as two unsigned byte fields in a FlatBuffers table. The table is read
 * in place from a ByteBuffer and written by calling StartPlayReq, then AddX and AddY, then
 * EndPlayReq.
 */
namespace com.obvovan.reversi.protocol
{
using FlatBuffers;

public struct PlayReq : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayReq GetRootAsPlayReq(ByteBuffer _bb) { return GetRootAsPlayReq(_bb, new PlayReq()); }
  public static PlayReq GetRootAsPlayReq(ByteBuffer _bb, PlayReq obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayReq __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// When the field is absent, its vtable offset is 0 and X reads as 0, so an omitted zero
  /// coordinate still round-trips.
  /// </summary>
  public byte X { get { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
  public byte Y { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

  public static Offset<PlayReq> CreatePlayReq(FlatBufferBuilder builder,
      byte x = 0,
      byte y = 0) {
    builder.StartObject(2);
    // Each field has a fixed slot, so adding Y before X leaves the decoded values unchanged. For
    // CreatePlayReq(b, 3, 0), only X is stored.
    PlayReq.AddY(builder, y);
    PlayReq.AddX(builder, x);
    return PlayReq.EndPlayReq(builder);
  }

  public static void StartPlayReq(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddX(FlatBufferBuilder builder, byte x) { builder.AddByte(0, x, 0); }
  public static void AddY(FlatBufferBuilder builder, byte y) { builder.AddByte(1, y, 0); }
  public static Offset<PlayReq> EndPlayReq(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayReq>(o);
  }
};


}
