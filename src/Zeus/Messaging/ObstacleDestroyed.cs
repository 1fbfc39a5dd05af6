/*
 * Writes and reads a FlatBuffers table tagged "ZOBD" holding one int Id. CreateObstacleDestroyed
 * builds it in one call, or the Start/Add/End sequence can be used instead.
 * FinishObstacleDestroyedBuffer makes it a root, and GetRootAsObstacleDestroyed reads it back.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class ObstacleDestroyed : Table {
  public static ObstacleDestroyed GetRootAsObstacleDestroyed(ByteBuffer _bb) { return GetRootAsObstacleDestroyed(_bb, new ObstacleDestroyed()); }
  public static ObstacleDestroyed GetRootAsObstacleDestroyed(ByteBuffer _bb, ObstacleDestroyed obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool ObstacleDestroyedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZOBD"); }
  public ObstacleDestroyed __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// An Id of 0 is not written, so a missing field and 0 read back the same.
  /// </summary>
  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Wraps StartObject(1), AddId and EndObstacleDestroyed; no other table may be open while it
  /// runs.
  /// </summary>
  public static Offset<ObstacleDestroyed> CreateObstacleDestroyed(FlatBufferBuilder builder,
      int id = 0) {
    builder.StartObject(1);
    ObstacleDestroyed.AddId(builder, id);
    return ObstacleDestroyed.EndObstacleDestroyed(builder);
  }

  public static void StartObstacleDestroyed(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<ObstacleDestroyed> EndObstacleDestroyed(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ObstacleDestroyed>(o);
  }
  public static void FinishObstacleDestroyedBuffer(FlatBufferBuilder builder, Offset<ObstacleDestroyed> offset) { builder.Finish(offset.Value, "ZOBD"); }
};

}
