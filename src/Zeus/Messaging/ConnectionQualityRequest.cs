/*
 * FlatBuffers table carrying a single long, RequestTime. Build it with
 * CreateConnectionQualityRequest, or with Start, AddRequestTime and End, then
 * FinishConnectionQualityRequestBuffer. Read it back with GetRootAsConnectionQualityRequest.
 * ConnectionQualityResponse also has a long RequestTime field.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class ConnectionQualityRequest : Table {
  public static ConnectionQualityRequest GetRootAsConnectionQualityRequest(ByteBuffer _bb) { return GetRootAsConnectionQualityRequest(_bb, new ConnectionQualityRequest()); }
  /// <summary>
  /// Passing obj lets a caller reuse one instance across messages instead of allocating, as the
  /// one-argument overload does.
  /// </summary>
  public static ConnectionQualityRequest GetRootAsConnectionQualityRequest(ByteBuffer _bb, ConnectionQualityRequest obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool ConnectionQualityRequestBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCQR"); }
  public ConnectionQualityRequest __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// A RequestTime of 0 is not written and reads back as 0, the same as a missing field.
  /// </summary>
  public long RequestTime { get { int o = __offset(4); return o != 0 ? bb.GetLong(o + bb_pos) : (long)0; } }

  public static Offset<ConnectionQualityRequest> CreateConnectionQualityRequest(FlatBufferBuilder builder,
      long requestTime = 0) {
    builder.StartObject(1);
    ConnectionQualityRequest.AddRequestTime(builder, requestTime);
    return ConnectionQualityRequest.EndConnectionQualityRequest(builder);
  }

  public static void StartConnectionQualityRequest(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRequestTime(FlatBufferBuilder builder, long requestTime) { builder.AddLong(0, requestTime, 0); }
  public static Offset<ConnectionQualityRequest> EndConnectionQualityRequest(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ConnectionQualityRequest>(o);
  }
  public static void FinishConnectionQualityRequestBuffer(FlatBufferBuilder builder, Offset<ConnectionQualityRequest> offset) { builder.Finish(offset.Value, "ZCQR"); }
};

}
