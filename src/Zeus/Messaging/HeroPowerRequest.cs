/*
 * Writes and reads a FlatBuffers table tagged "ZHPR" that pairs a card id with an inline
 * GridVector target position. Call StartHeroPowerRequest and AddCardId. Then create the GridVector
 * and immediately call AddTargetPosition. EndHeroPowerRequest and FinishHeroPowerRequestBuffer
 * close it.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class HeroPowerRequest : Table {
  public static HeroPowerRequest GetRootAsHeroPowerRequest(ByteBuffer _bb) { return GetRootAsHeroPowerRequest(_bb, new HeroPowerRequest()); }
  public static HeroPowerRequest GetRootAsHeroPowerRequest(ByteBuffer _bb, HeroPowerRequest obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool HeroPowerRequestBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZHPR"); }
  public HeroPowerRequest __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int CardId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector TargetPosition { get { return GetTargetPosition(new GridVector()); } }
  /// <summary>
  /// Returns null when no target was added, so callers must handle a missing position.
  /// </summary>
  public GridVector GetTargetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }

  public static void StartHeroPowerRequest(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddCardId(FlatBufferBuilder builder, int cardId) { builder.AddInt(0, cardId, 0); }
  /// <summary>
  /// The struct offset must point at bytes written inside this open table, directly before this
  /// call.
  /// </summary>
  public static void AddTargetPosition(FlatBufferBuilder builder, Offset<GridVector> targetPositionOffset) { builder.AddStruct(1, targetPositionOffset.Value, 0); }
  public static Offset<HeroPowerRequest> EndHeroPowerRequest(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HeroPowerRequest>(o);
  }
  public static void FinishHeroPowerRequestBuffer(FlatBufferBuilder builder, Offset<HeroPowerRequest> offset) { builder.Finish(offset.Value, "ZHPR"); }
};

}
