/*
 * Reads and writes a FlatBuffers table, tagged "ZUPH", carrying a faction with its health and
 * damage values. Each getter looks its field up in the vtable and returns a default when the field
 * is missing: Faction.Unassigned for the faction and 0 for both ints. The Add methods pass 0 as
 * the default. Unless the builder forces defaults, it leaves those values out, so a zero health
 * and an absent health read back the same.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class UpdatePlayerHealth : Table {
  public static UpdatePlayerHealth GetRootAsUpdatePlayerHealth(ByteBuffer _bb) { return GetRootAsUpdatePlayerHealth(_bb, new UpdatePlayerHealth()); }
  public static UpdatePlayerHealth GetRootAsUpdatePlayerHealth(ByteBuffer _bb, UpdatePlayerHealth obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdatePlayerHealthBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZUPH"); }
  public UpdatePlayerHealth __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// The faction is stored as one signed byte and cast back to the enum, so its values must fit in
  /// -128..127.
  /// </summary>
  public Faction Faction { get { int o = __offset(4); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public int Health { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Damage { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<UpdatePlayerHealth> CreateUpdatePlayerHealth(FlatBufferBuilder builder,
      Faction faction = Faction.Unassigned,
      int health = 0,
      int damage = 0) {
    // Damage and health are added before the one-byte faction, which lets the builder pack them
    // with less alignment padding. The slot indices, not this order, decide where readers find
    // each field.
    builder.StartObject(3);
    UpdatePlayerHealth.AddDamage(builder, damage);
    UpdatePlayerHealth.AddHealth(builder, health);
    UpdatePlayerHealth.AddFaction(builder, faction);
    return UpdatePlayerHealth.EndUpdatePlayerHealth(builder);
  }

  public static void StartUpdatePlayerHealth(FlatBufferBuilder builder) { builder.StartObject(3); }
  /// <summary>
  /// Slot 0 maps to vtable offset 4, slot 1 to 6 and slot 2 to 8, matching the getters above.
  /// </summary>
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(0, (sbyte)faction, 0); }
  public static void AddHealth(FlatBufferBuilder builder, int health) { builder.AddInt(1, health, 0); }
  public static void AddDamage(FlatBufferBuilder builder, int damage) { builder.AddInt(2, damage, 0); }
  public static Offset<UpdatePlayerHealth> EndUpdatePlayerHealth(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerHealth>(o);
  }
  public static void FinishUpdatePlayerHealthBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerHealth> offset) { builder.Finish(offset.Value, "ZUPH"); }
};

}
