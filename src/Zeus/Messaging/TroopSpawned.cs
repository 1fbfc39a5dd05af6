/*
 * Announces a spawned troop as a seven-field FlatBuffers table: data id, faction, id, position,
 * level, health and a source id. Writers call StartTroopSpawned, create the GridVector right
 * before AddPosition, and add the scalars. They then end the table and finish the buffer with the
 * identifier. Readers check the identifier if needed and call GetRootAsTroopSpawned.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TroopSpawned : Table {
  public static TroopSpawned GetRootAsTroopSpawned(ByteBuffer _bb) { return GetRootAsTroopSpawned(_bb, new TroopSpawned()); }
  /// <summary>
  /// Passing an existing obj rebinds it to this buffer instead of allocating a new one.
  /// </summary>
  public static TroopSpawned GetRootAsTroopSpawned(ByteBuffer _bb, TroopSpawned obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TroopSpawnedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTRS"); }
  public TroopSpawned __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int DataId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public Faction Faction { get { int o = __offset(6); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public int Id { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  /// <summary>
  /// Position is field index 3 at vtable offset 10, read in place from the table, or null when
  /// absent.
  /// </summary>
  public GridVector GetPosition(GridVector obj) { int o = __offset(10); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int Level { get { int o = __offset(12); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Health { get { int o = __offset(14); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// A source id of 0 is not stored, so a troop with source 0 and one sent without a source read
  /// back the same.
  /// </summary>
  public int SourceId { get { int o = __offset(16); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartTroopSpawned(FlatBufferBuilder builder) { builder.StartObject(7); }
  public static void AddDataId(FlatBufferBuilder builder, int dataId) { builder.AddInt(0, dataId, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(1, (sbyte)faction, 0); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(2, id, 0); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(3, positionOffset.Value, 0); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(4, level, 0); }
  public static void AddHealth(FlatBufferBuilder builder, int health) { builder.AddInt(5, health, 0); }
  public static void AddSourceId(FlatBufferBuilder builder, int sourceId) { builder.AddInt(6, sourceId, 0); }
  public static Offset<TroopSpawned> EndTroopSpawned(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TroopSpawned>(o);
  }
  public static void FinishTroopSpawnedBuffer(FlatBufferBuilder builder, Offset<TroopSpawned> offset) { builder.Finish(offset.Value, "ZTRS"); }
};

}
