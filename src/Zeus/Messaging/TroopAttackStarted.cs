/*
 * Marks a troop starting an attack, pairing the attacker's troop id with the victim's id in a
 * two-field FlatBuffers table.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TroopAttackStarted : Table {
  public static TroopAttackStarted GetRootAsTroopAttackStarted(ByteBuffer _bb) { return GetRootAsTroopAttackStarted(_bb, new TroopAttackStarted()); }
  public static TroopAttackStarted GetRootAsTroopAttackStarted(ByteBuffer _bb, TroopAttackStarted obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TroopAttackStartedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTAS"); }
  public TroopAttackStarted __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int TroopId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// VictimId is slot 6, field index 1. A victim id of 0 reads as 0 whether it was written or not.
  /// </summary>
  public int VictimId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<TroopAttackStarted> CreateTroopAttackStarted(FlatBufferBuilder builder,
      int troopId = 0,
      int victimId = 0) {
    // The victim is added before the troop. This order is free, because each Add call names its
    // slot, so TroopId stays at index 0 and VictimId at index 1.
    builder.StartObject(2);
    TroopAttackStarted.AddVictimId(builder, victimId);
    TroopAttackStarted.AddTroopId(builder, troopId);
    return TroopAttackStarted.EndTroopAttackStarted(builder);
  }

  public static void StartTroopAttackStarted(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddTroopId(FlatBufferBuilder builder, int troopId) { builder.AddInt(0, troopId, 0); }
  public static void AddVictimId(FlatBufferBuilder builder, int victimId) { builder.AddInt(1, victimId, 0); }
  public static Offset<TroopAttackStarted> EndTroopAttackStarted(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TroopAttackStarted>(o);
  }
  public static void FinishTroopAttackStartedBuffer(FlatBufferBuilder builder, Offset<TroopAttackStarted> offset) { builder.Finish(offset.Value, "ZTAS"); }
};

}
