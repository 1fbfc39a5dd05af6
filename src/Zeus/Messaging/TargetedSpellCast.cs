/*
 * Describes a targeted spell launch as a nine-field FlatBuffers table: ids, faction, origin and
 * target positions, effect radius, a float charge duration, a projectile type and a time to
 * impact. The three GridVector fields are inline structs, so each must be created in the builder
 * right before its Add call; everything else is a scalar. Readers take the root with
 * GetRootAsTargetedSpellCast. Every getter returns its default (0, null, Faction.Unassigned or
 * Fireball) when the slot is absent.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TargetedSpellCast : Table {
  public static TargetedSpellCast GetRootAsTargetedSpellCast(ByteBuffer _bb) { return GetRootAsTargetedSpellCast(_bb, new TargetedSpellCast()); }
  public static TargetedSpellCast GetRootAsTargetedSpellCast(ByteBuffer _bb, TargetedSpellCast obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TargetedSpellCastBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTSC"); }
  public TargetedSpellCast __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int CardId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public Faction Faction { get { int o = __offset(8); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public GridVector OriginPosition { get { return GetOriginPosition(new GridVector()); } }
  /// <summary>
  /// Each GetX(GridVector obj) overload rebinds an object the caller already has. The property form
  /// allocates a new GridVector on every read.
  /// </summary>
  public GridVector GetOriginPosition(GridVector obj) { int o = __offset(10); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector TargetPosition { get { return GetTargetPosition(new GridVector()); } }
  public GridVector GetTargetPosition(GridVector obj) { int o = __offset(12); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector EffectRadius { get { return GetEffectRadius(new GridVector()); } }
  public GridVector GetEffectRadius(GridVector obj) { int o = __offset(14); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  /// <summary>
  /// Read as a 4-byte float. AddChargeDuration leaves out 0.0f, so an absent value reads back as
  /// 0.0f.
  /// </summary>
  public float ChargeDuration { get { int o = __offset(16); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }
  /// <summary>
  /// Fireball is 0, the same value AddProjectileType omits. Writing Fireball and writing nothing
  /// therefore read back the same.
  /// </summary>
  public SpellProjectileType ProjectileType { get { int o = __offset(18); return o != 0 ? (SpellProjectileType)bb.GetSbyte(o + bb_pos) : SpellProjectileType.Fireball; } }
  public int TimeToImpact { get { int o = __offset(20); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Field indexes 0 to 8 map to vtable offsets 4 to 20 in steps of 2. For example, TimeToImpact at
  /// index 8 is read at __offset(20).
  /// </summary>
  public static void StartTargetedSpellCast(FlatBufferBuilder builder) { builder.StartObject(9); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddCardId(FlatBufferBuilder builder, int cardId) { builder.AddInt(1, cardId, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(2, (sbyte)faction, 0); }
  public static void AddOriginPosition(FlatBufferBuilder builder, Offset<GridVector> originPositionOffset) { builder.AddStruct(3, originPositionOffset.Value, 0); }
  public static void AddTargetPosition(FlatBufferBuilder builder, Offset<GridVector> targetPositionOffset) { builder.AddStruct(4, targetPositionOffset.Value, 0); }
  public static void AddEffectRadius(FlatBufferBuilder builder, Offset<GridVector> effectRadiusOffset) { builder.AddStruct(5, effectRadiusOffset.Value, 0); }
  public static void AddChargeDuration(FlatBufferBuilder builder, float chargeDuration) { builder.AddFloat(6, chargeDuration, 0.0f); }
  public static void AddProjectileType(FlatBufferBuilder builder, SpellProjectileType projectileType) { builder.AddSbyte(7, (sbyte)projectileType, 0); }
  public static void AddTimeToImpact(FlatBufferBuilder builder, int timeToImpact) { builder.AddInt(8, timeToImpact, 0); }
  public static Offset<TargetedSpellCast> EndTargetedSpellCast(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TargetedSpellCast>(o);
  }
  public static void FinishTargetedSpellCastBuffer(FlatBufferBuilder builder, Offset<TargetedSpellCast> offset) { builder.Finish(offset.Value, "ZTSC"); }
};

}
