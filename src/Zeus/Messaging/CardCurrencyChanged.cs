/*
 * FlatBuffers table reporting a faction's current card currency as a float. It can be built in one
 * call with CreateCardCurrencyChanged, or step by step with StartCardCurrencyChanged, the Add
 * calls and EndCardCurrencyChanged. Either way, FinishCardCurrencyChangedBuffer follows when the
 * table is the buffer's root. Readers use GetRootAsCardCurrencyChanged.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class CardCurrencyChanged : Table {
  public static CardCurrencyChanged GetRootAsCardCurrencyChanged(ByteBuffer _bb) { return GetRootAsCardCurrencyChanged(_bb, new CardCurrencyChanged()); }
  public static CardCurrencyChanged GetRootAsCardCurrencyChanged(ByteBuffer _bb, CardCurrencyChanged obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool CardCurrencyChangedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCCC"); }
  public CardCurrencyChanged __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// A missing faction field reads as Faction.Unassigned; a stored sbyte is cast to Faction as it
  /// is.
  /// </summary>
  public Faction Faction { get { int o = __offset(4); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public float CurrentCurrency { get { int o = __offset(6); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }

  public static Offset<CardCurrencyChanged> CreateCardCurrencyChanged(FlatBufferBuilder builder,
      Faction faction = Faction.Unassigned,
      float currentCurrency = 0.0f) {
    builder.StartObject(2);
    // Adds the 4-byte float before the 1-byte faction. Readers find each field by its slot number,
    // not by this order, which only affects the layout the builder produces.
    CardCurrencyChanged.AddCurrentCurrency(builder, currentCurrency);
    CardCurrencyChanged.AddFaction(builder, faction);
    return CardCurrencyChanged.EndCardCurrencyChanged(builder);
  }

  public static void StartCardCurrencyChanged(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(0, (sbyte)faction, 0); }
  public static void AddCurrentCurrency(FlatBufferBuilder builder, float currentCurrency) { builder.AddFloat(1, currentCurrency, 0.0f); }
  public static Offset<CardCurrencyChanged> EndCardCurrencyChanged(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<CardCurrencyChanged>(o);
  }
  public static void FinishCardCurrencyChangedBuffer(FlatBufferBuilder builder, Offset<CardCurrencyChanged> offset) { builder.Finish(offset.Value, "ZCCC"); }
};

}
