/*
 * FlatBuffers table saying whether the combatant with a given Id is attacking. Read it via
 * GetRootAsCombatantAttack. Build it with StartCombatantAttack, AddId, AddIsAttacking,
 * EndCombatantAttack and FinishCombatantAttackBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class CombatantAttack : Table {
  public static CombatantAttack GetRootAsCombatantAttack(ByteBuffer _bb) { return GetRootAsCombatantAttack(_bb, new CombatantAttack()); }
  public static CombatantAttack GetRootAsCombatantAttack(ByteBuffer _bb, CombatantAttack obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool CombatantAttackBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCAT"); }
  public CombatantAttack __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// The flag is one byte in which any nonzero value means true; an absent field reads as false.
  /// </summary>
  public bool IsAttacking { get { int o = __offset(6); return o != 0 ? 0!=bb.Get(o + bb_pos) : (bool)false; } }

  public static void StartCombatantAttack(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  /// <summary>
  /// false equals the default and is not written, so a message with IsAttacking false carries only
  /// its Id field.
  /// </summary>
  public static void AddIsAttacking(FlatBufferBuilder builder, bool isAttacking) { builder.AddBool(1, isAttacking, false); }
  public static Offset<CombatantAttack> EndCombatantAttack(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<CombatantAttack>(o);
  }
  public static void FinishCombatantAttackBuffer(FlatBufferBuilder builder, Offset<CombatantAttack> offset) { builder.Finish(offset.Value, "ZCAT"); }
};

}
