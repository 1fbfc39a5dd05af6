/*
 * Writes and reads a FlatBuffers table tagged "ZHPC" that reports the accumulated and maximum
 * spell charge for one Faction. CreateHeroPowerChargeUpdate builds it in one call. Start, the Adds
 * and End do the same in steps, and FinishHeroPowerChargeUpdateBuffer makes it a root.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class HeroPowerChargeUpdate : Table {
  public static HeroPowerChargeUpdate GetRootAsHeroPowerChargeUpdate(ByteBuffer _bb) { return GetRootAsHeroPowerChargeUpdate(_bb, new HeroPowerChargeUpdate()); }
  public static HeroPowerChargeUpdate GetRootAsHeroPowerChargeUpdate(ByteBuffer _bb, HeroPowerChargeUpdate obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool HeroPowerChargeUpdateBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZHPC"); }
  public HeroPowerChargeUpdate __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int SpellChargeAccumulated { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int MaxSpellCharge { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// The stored signed byte is cast back to Faction, and a missing field yields Unassigned.
  /// </summary>
  public Faction Faction { get { int o = __offset(8); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }

  /// <summary>
  /// The Faction byte is added before the two ints. The slot index in each Add decides where
  /// readers look, so only the padding layout depends on this order.
  /// </summary>
  public static Offset<HeroPowerChargeUpdate> CreateHeroPowerChargeUpdate(FlatBufferBuilder builder,
      int spellChargeAccumulated = 0,
      int maxSpellCharge = 0,
      Faction faction = Faction.Unassigned) {
    builder.StartObject(3);
    HeroPowerChargeUpdate.AddFaction(builder, faction);
    HeroPowerChargeUpdate.AddMaxSpellCharge(builder, maxSpellCharge);
    HeroPowerChargeUpdate.AddSpellChargeAccumulated(builder, spellChargeAccumulated);
    return HeroPowerChargeUpdate.EndHeroPowerChargeUpdate(builder);
  }

  public static void StartHeroPowerChargeUpdate(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddSpellChargeAccumulated(FlatBufferBuilder builder, int spellChargeAccumulated) { builder.AddInt(0, spellChargeAccumulated, 0); }
  public static void AddMaxSpellCharge(FlatBufferBuilder builder, int maxSpellCharge) { builder.AddInt(1, maxSpellCharge, 0); }
  /// <summary>
  /// Unassigned equals the default of 0, so it is left out and recovered on read.
  /// </summary>
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(2, (sbyte)faction, 0); }
  public static Offset<HeroPowerChargeUpdate> EndHeroPowerChargeUpdate(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HeroPowerChargeUpdate>(o);
  }
  public static void FinishHeroPowerChargeUpdateBuffer(FlatBufferBuilder builder, Offset<HeroPowerChargeUpdate> offset) { builder.Finish(offset.Value, "ZHPC"); }
};

}
