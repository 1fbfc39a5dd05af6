/*
 * Encodes a ground effect to display as a seven-field FlatBuffers table: its id, card id, faction,
 * centre position, radius, effect type and duration. Position and Radius are inline GridVector
 * structs, each created immediately before its Add call while the table is open. Readers obtain
 * the table with GetRootAsShowGroundEffect. Each property falls back to a default when its field
 * was not written.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class ShowGroundEffect : Table {
  public static ShowGroundEffect GetRootAsShowGroundEffect(ByteBuffer _bb) { return GetRootAsShowGroundEffect(_bb, new ShowGroundEffect()); }
  public static ShowGroundEffect GetRootAsShowGroundEffect(ByteBuffer _bb, ShowGroundEffect obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool ShowGroundEffectBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZSGE"); }
  public ShowGroundEffect __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int CardId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public Faction Faction { get { int o = __offset(8); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  public GridVector GetPosition(GridVector obj) { int o = __offset(10); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector Radius { get { return GetRadius(new GridVector()); } }
  /// <summary>
  /// Radius uses the same GridVector struct as Position but in its own slot, index 4 at vtable
  /// offset 12. It is null when not written.
  /// </summary>
  public GridVector GetRadius(GridVector obj) { int o = __offset(12); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  /// <summary>
  /// An absent field reads as GroundEffectType.FireArrows. AddEffectName leaves out any value whose
  /// byte is 0.
  /// </summary>
  public GroundEffectType EffectName { get { int o = __offset(14); return o != 0 ? (GroundEffectType)bb.GetSbyte(o + bb_pos) : GroundEffectType.FireArrows; } }
  public int EffectDuration { get { int o = __offset(16); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Seven slots, indexes 0 to 6, one for each Add method below.
  /// </summary>
  public static void StartShowGroundEffect(FlatBufferBuilder builder) { builder.StartObject(7); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddCardId(FlatBufferBuilder builder, int cardId) { builder.AddInt(1, cardId, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(2, (sbyte)faction, 0); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(3, positionOffset.Value, 0); }
  public static void AddRadius(FlatBufferBuilder builder, Offset<GridVector> radiusOffset) { builder.AddStruct(4, radiusOffset.Value, 0); }
  public static void AddEffectName(FlatBufferBuilder builder, GroundEffectType effectName) { builder.AddSbyte(5, (sbyte)effectName, 0); }
  /// <summary>
  /// A duration of 0 is not stored and reads back as 0.
  /// </summary>
  public static void AddEffectDuration(FlatBufferBuilder builder, int effectDuration) { builder.AddInt(6, effectDuration, 0); }
  public static Offset<ShowGroundEffect> EndShowGroundEffect(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ShowGroundEffect>(o);
  }
  public static void FinishShowGroundEffectBuffer(FlatBufferBuilder builder, Offset<ShowGroundEffect> offset) { builder.Finish(offset.Value, "ZSGE"); }
};

}
