/*
 * Signals that a tower spawned troops, carrying only an id in a one-field FlatBuffers table
 * written with Start, AddId, End and Finish.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TowerSpawnedTroops : Table {
  public static TowerSpawnedTroops GetRootAsTowerSpawnedTroops(ByteBuffer _bb) { return GetRootAsTowerSpawnedTroops(_bb, new TowerSpawnedTroops()); }
  public static TowerSpawnedTroops GetRootAsTowerSpawnedTroops(ByteBuffer _bb, TowerSpawnedTroops obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TowerSpawnedTroopsBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTST"); }
  public TowerSpawnedTroops __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// An id of 0 is not stored and reads back as 0, the same as an absent field.
  /// </summary>
  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartTowerSpawnedTroops(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<TowerSpawnedTroops> EndTowerSpawnedTroops(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TowerSpawnedTroops>(o);
  }
  public static void FinishTowerSpawnedTroopsBuffer(FlatBufferBuilder builder, Offset<TowerSpawnedTroops> offset) { builder.Finish(offset.Value, "ZTST"); }
};

}
