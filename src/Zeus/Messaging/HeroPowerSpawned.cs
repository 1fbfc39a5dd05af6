/*
 * Writes and reads a FlatBuffers table tagged "ZHPS" with a Faction byte and two ints,
 * TargetedSpellCardDataId and Level. Build it with StartHeroPowerSpawned, then the three Adds,
 * then EndHeroPowerSpawned and FinishHeroPowerSpawnedBuffer. Read it with
 * GetRootAsHeroPowerSpawned.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class HeroPowerSpawned : Table {
  public static HeroPowerSpawned GetRootAsHeroPowerSpawned(ByteBuffer _bb) { return GetRootAsHeroPowerSpawned(_bb, new HeroPowerSpawned()); }
  public static HeroPowerSpawned GetRootAsHeroPowerSpawned(ByteBuffer _bb, HeroPowerSpawned obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool HeroPowerSpawnedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZHPS"); }
  public HeroPowerSpawned __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Slot 0 holds a one-byte value; when it is missing, the getter returns Unassigned.
  /// </summary>
  public Faction Faction { get { int o = __offset(4); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public int TargetedSpellCardDataId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Level { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartHeroPowerSpawned(FlatBufferBuilder builder) { builder.StartObject(3); }
  /// <summary>
  /// The enum is narrowed to sbyte, and a value of 0 (Unassigned) is not written.
  /// </summary>
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(0, (sbyte)faction, 0); }
  public static void AddTargetedSpellCardDataId(FlatBufferBuilder builder, int targetedSpellCardDataId) { builder.AddInt(1, targetedSpellCardDataId, 0); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(2, level, 0); }
  public static Offset<HeroPowerSpawned> EndHeroPowerSpawned(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HeroPowerSpawned>(o);
  }
  public static void FinishHeroPowerSpawnedBuffer(FlatBufferBuilder builder, Offset<HeroPowerSpawned> offset) { builder.Finish(offset.Value, "ZHPS"); }
};

}
