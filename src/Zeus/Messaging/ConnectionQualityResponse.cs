/*
 * FlatBuffers table with two longs, RequestTime and ServerTime. It can be built in one step with
 * CreateConnectionQualityResponse, or piece by piece with Start, the two Add calls and End, then
 * finished with FinishConnectionQualityResponseBuffer. Readers can check
 * ConnectionQualityResponseBufferHasIdentifier before calling GetRootAsConnectionQualityResponse.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class ConnectionQualityResponse : Table {
  public static ConnectionQualityResponse GetRootAsConnectionQualityResponse(ByteBuffer _bb) { return GetRootAsConnectionQualityResponse(_bb, new ConnectionQualityResponse()); }
  public static ConnectionQualityResponse GetRootAsConnectionQualityResponse(ByteBuffer _bb, ConnectionQualityResponse obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool ConnectionQualityResponseBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCQS"); }
  public ConnectionQualityResponse __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public long RequestTime { get { int o = __offset(4); return o != 0 ? bb.GetLong(o + bb_pos) : (long)0; } }
  /// <summary>
  /// Read from field slot 1 through vtable offset 6; both longs read as 0 when absent.
  /// </summary>
  public long ServerTime { get { int o = __offset(6); return o != 0 ? bb.GetLong(o + bb_pos) : (long)0; } }

  public static Offset<ConnectionQualityResponse> CreateConnectionQualityResponse(FlatBufferBuilder builder,
      long requestTime = 0,
      long serverTime = 0) {
    builder.StartObject(2);
    // ServerTime is added before RequestTime, the reverse of their slot order. Slots 0 and 1
    // decide where readers find the fields, so the add order only changes the layout.
    ConnectionQualityResponse.AddServerTime(builder, serverTime);
    ConnectionQualityResponse.AddRequestTime(builder, requestTime);
    return ConnectionQualityResponse.EndConnectionQualityResponse(builder);
  }

  public static void StartConnectionQualityResponse(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddRequestTime(FlatBufferBuilder builder, long requestTime) { builder.AddLong(0, requestTime, 0); }
  public static void AddServerTime(FlatBufferBuilder builder, long serverTime) { builder.AddLong(1, serverTime, 0); }
  public static Offset<ConnectionQualityResponse> EndConnectionQualityResponse(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ConnectionQualityResponse>(o);
  }
  public static void FinishConnectionQualityResponseBuffer(FlatBufferBuilder builder, Offset<ConnectionQualityResponse> offset) { builder.Finish(offset.Value, "ZCQS"); }
};

}
