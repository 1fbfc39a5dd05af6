/*
 * FlatBuffers table for a spawned item: id, grid position, level, data id and health. Readers wrap
 * the buffer with GetRootAsBaseItemSpawned and read each field from it on access; absent int
 * fields read as 0, and an absent position reads as null. Writers call StartBaseItemSpawned, the
 * Add methods, EndBaseItemSpawned and then FinishBaseItemSpawnedBuffer, which stamps the
 * identifier that BaseItemSpawnedBufferHasIdentifier checks.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class BaseItemSpawned : Table {
  public static BaseItemSpawned GetRootAsBaseItemSpawned(ByteBuffer _bb) { return GetRootAsBaseItemSpawned(_bb, new BaseItemSpawned()); }
  public static BaseItemSpawned GetRootAsBaseItemSpawned(ByteBuffer _bb, BaseItemSpawned obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool BaseItemSpawnedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZBIS"); }
  public BaseItemSpawned __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// Allocates a new GridVector on each access; GetPosition lets a caller reuse one instance. The
  /// struct is stored inline, so obj is pointed at the field itself rather than at an offset
  /// target.
  /// </summary>
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int Level { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int DataId { get { int o = __offset(10); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Health { get { int o = __offset(12); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartBaseItemSpawned(FlatBufferBuilder builder) { builder.StartObject(5); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  /// <summary>
  /// AddStruct expects the GridVector to have been built just before this call, inside the open
  /// object, because structs are stored inline.
  /// </summary>
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(2, level, 0); }
  public static void AddDataId(FlatBufferBuilder builder, int dataId) { builder.AddInt(3, dataId, 0); }
  public static void AddHealth(FlatBufferBuilder builder, int health) { builder.AddInt(4, health, 0); }
  public static Offset<BaseItemSpawned> EndBaseItemSpawned(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BaseItemSpawned>(o);
  }
  public static void FinishBaseItemSpawnedBuffer(FlatBufferBuilder builder, Offset<BaseItemSpawned> offset) { builder.Finish(offset.Value, "ZBIS"); }
};

}
