/*
 * Writes and reads a FlatBuffers table tagged "ZPLC" carrying a card id, an inline GridVector
 * position and an associated id. Call StartPlayCard and AddCardId. Create the GridVector, then
 * call AddPosition immediately. Add AssociatedId, then call EndPlayCard and FinishPlayCardBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class PlayCard : Table {
  public static PlayCard GetRootAsPlayCard(ByteBuffer _bb) { return GetRootAsPlayCard(_bb, new PlayCard()); }
  public static PlayCard GetRootAsPlayCard(ByteBuffer _bb, PlayCard obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool PlayCardBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZPLC"); }
  public PlayCard __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int CardId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  /// <summary>
  /// Returns null when no position was written, so a card played without a position comes back as
  /// null here.
  /// </summary>
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int AssociatedId { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartPlayCard(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddCardId(FlatBufferBuilder builder, int cardId) { builder.AddInt(0, cardId, 0); }
  /// <summary>
  /// The struct's bytes must be written inside this open table, directly before this call.
  /// </summary>
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddAssociatedId(FlatBufferBuilder builder, int associatedId) { builder.AddInt(2, associatedId, 0); }
  public static Offset<PlayCard> EndPlayCard(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayCard>(o);
  }
  public static void FinishPlayCardBuffer(FlatBufferBuilder builder, Offset<PlayCard> offset) { builder.Finish(offset.Value, "ZPLC"); }
};

}
