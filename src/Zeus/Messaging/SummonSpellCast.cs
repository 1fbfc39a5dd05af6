/*
 * Encodes a summon spell being cast as a four-field FlatBuffers table: its id, faction, a tick
 * count and a grid position. Writers open the table with StartSummonSpellCast, add fields, and
 * close it with EndSummonSpellCast. They then seal the buffer with FinishSummonSpellCastBuffer,
 * which also writes the identifier that SummonSpellCastBufferHasIdentifier checks.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class SummonSpellCast : Table {
  public static SummonSpellCast GetRootAsSummonSpellCast(ByteBuffer _bb) { return GetRootAsSummonSpellCast(_bb, new SummonSpellCast()); }
  public static SummonSpellCast GetRootAsSummonSpellCast(ByteBuffer _bb, SummonSpellCast obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool SummonSpellCastBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZSSC"); }
  public SummonSpellCast __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public Faction Faction { get { int o = __offset(6); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  /// <summary>
  /// Ticks sits at vtable offset 8, field index 2. A value of 0 is never written, and an absent
  /// field reads as 0.
  /// </summary>
  public int Ticks { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  public GridVector GetPosition(GridVector obj) { int o = __offset(10); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }

  public static void StartSummonSpellCast(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(1, (sbyte)faction, 0); }
  public static void AddTicks(FlatBufferBuilder builder, int ticks) { builder.AddInt(2, ticks, 0); }
  /// <summary>
  /// The GridVector offset must point at a struct written just before this call, inside the open
  /// table.
  /// </summary>
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(3, positionOffset.Value, 0); }
  public static Offset<SummonSpellCast> EndSummonSpellCast(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<SummonSpellCast>(o);
  }
  public static void FinishSummonSpellCastBuffer(FlatBufferBuilder builder, Offset<SummonSpellCast> offset) { builder.Finish(offset.Value, "ZSSC"); }
};

}
