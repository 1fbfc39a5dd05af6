/*
 * Reads and writes a FlatBuffers table that holds one vector of TowerDestroyed tables, tagged with
 * the file identifier "ZUDT". Readers call GetRootAsUpdateDestroyedTowers on a buffer positioned
 * at its root offset, then fetch towers with GetTowers for indices below TowersLength. Each
 * accessor looks the field up in the vtable and returns null or zero when it is absent. Writers
 * build every TowerDestroyed first, pack their offsets with CreateTowersVector, then build this
 * table and call FinishUpdateDestroyedTowersBuffer, because a FlatBufferBuilder cannot build one
 * object while another is open.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class UpdateDestroyedTowers : Table {
  public static UpdateDestroyedTowers GetRootAsUpdateDestroyedTowers(ByteBuffer _bb) { return GetRootAsUpdateDestroyedTowers(_bb, new UpdateDestroyedTowers()); }
  /// <summary>
  /// The int at the buffer's position is an offset relative to that position, so adding the
  /// position gives the root table's absolute start.
  /// </summary>
  public static UpdateDestroyedTowers GetRootAsUpdateDestroyedTowers(ByteBuffer _bb, UpdateDestroyedTowers obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdateDestroyedTowersBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZUDT"); }
  public UpdateDestroyedTowers __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public TowerDestroyed GetTowers(int j) { return GetTowers(new TowerDestroyed(), j); }
  /// <summary>
  /// Vector elements are 4-byte offsets to tables, so element j sits at j * 4 and __indirect
  /// follows it; callers must keep j below TowersLength.
  /// </summary>
  public TowerDestroyed GetTowers(TowerDestroyed obj, int j) { int o = __offset(4); return o != 0 ? obj.__init(__indirect(__vector(o) + j * 4), bb) : null; }
  public int TowersLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }

  public static Offset<UpdateDestroyedTowers> CreateUpdateDestroyedTowers(FlatBufferBuilder builder,
      VectorOffset towersOffset = default(VectorOffset)) {
    builder.StartObject(1);
    UpdateDestroyedTowers.AddTowers(builder, towersOffset);
    return UpdateDestroyedTowers.EndUpdateDestroyedTowers(builder);
  }

  public static void StartUpdateDestroyedTowers(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddTowers(FlatBufferBuilder builder, VectorOffset towersOffset) { builder.AddOffset(0, towersOffset.Value, 0); }
  /// <summary>
  /// Elements are added from last to first because the builder writes back to front, which leaves
  /// data[0] first in the finished vector.
  /// </summary>
  public static VectorOffset CreateTowersVector(FlatBufferBuilder builder, Offset<TowerDestroyed>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static Offset<UpdateDestroyedTowers> EndUpdateDestroyedTowers(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdateDestroyedTowers>(o);
  }
  public static void FinishUpdateDestroyedTowersBuffer(FlatBufferBuilder builder, Offset<UpdateDestroyedTowers> offset) { builder.Finish(offset.Value, "ZUDT"); }
};

}
