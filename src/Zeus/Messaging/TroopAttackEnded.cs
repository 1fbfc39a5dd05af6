/*
 * Marks the end of a troop's attack with just the troop id, in a one-field FlatBuffers table.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TroopAttackEnded : Table {
  public static TroopAttackEnded GetRootAsTroopAttackEnded(ByteBuffer _bb) { return GetRootAsTroopAttackEnded(_bb, new TroopAttackEnded()); }
  public static TroopAttackEnded GetRootAsTroopAttackEnded(ByteBuffer _bb, TroopAttackEnded obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TroopAttackEndedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTAE"); }
  public TroopAttackEnded __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int TroopId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Wraps StartObject(1), AddTroopId and EndTroopAttackEnded. No other table or vector may be open
  /// when it is called, and the buffer still has to be finished afterwards.
  /// </summary>
  public static Offset<TroopAttackEnded> CreateTroopAttackEnded(FlatBufferBuilder builder,
      int troopId = 0) {
    builder.StartObject(1);
    TroopAttackEnded.AddTroopId(builder, troopId);
    return TroopAttackEnded.EndTroopAttackEnded(builder);
  }

  public static void StartTroopAttackEnded(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddTroopId(FlatBufferBuilder builder, int troopId) { builder.AddInt(0, troopId, 0); }
  public static Offset<TroopAttackEnded> EndTroopAttackEnded(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TroopAttackEnded>(o);
  }
  /// <summary>
  /// The identifier written here is what TroopAttackEndedBufferHasIdentifier compares against.
  /// </summary>
  public static void FinishTroopAttackEndedBuffer(FlatBufferBuilder builder, Offset<TroopAttackEnded> offset) { builder.Finish(offset.Value, "ZTAE"); }
};

}
