/*
 * FlatBuffers table with a single field, the Id of a combatant that died. Readers call
 * GetRootAsCombatantDeath and may reuse an instance. Writers call StartCombatantDeath, AddId,
 * EndCombatantDeath and FinishCombatantDeathBuffer, whose identifier
 * CombatantDeathBufferHasIdentifier checks.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class CombatantDeath : Table {
  public static CombatantDeath GetRootAsCombatantDeath(ByteBuffer _bb) { return GetRootAsCombatantDeath(_bb, new CombatantDeath()); }
  public static CombatantDeath GetRootAsCombatantDeath(ByteBuffer _bb, CombatantDeath obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool CombatantDeathBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCDE"); }
  public CombatantDeath __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// AddId does not write an Id of 0, so on reading it cannot be told apart from a missing field;
  /// both give 0.
  /// </summary>
  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartCombatantDeath(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<CombatantDeath> EndCombatantDeath(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<CombatantDeath>(o);
  }
  public static void FinishCombatantDeathBuffer(FlatBufferBuilder builder, Offset<CombatantDeath> offset) { builder.Finish(offset.Value, "ZCDE"); }
};

}
