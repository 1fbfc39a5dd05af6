/*
 * FlatBuffers table carrying a server time in ticks and a player id. Readers wrap a received
 * ByteBuffer with GetRootAsAssignPlayerResponse, and each property looks up its field through the
 * vtable, giving 0 when the field is absent. There is no Create helper, so writers call
 * StartAssignPlayerResponse, the Add calls and EndAssignPlayerResponse, then
 * FinishAssignPlayerResponseBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class AssignPlayerResponse : Table {
  public static AssignPlayerResponse GetRootAsAssignPlayerResponse(ByteBuffer _bb) { return GetRootAsAssignPlayerResponse(_bb, new AssignPlayerResponse()); }
  public static AssignPlayerResponse GetRootAsAssignPlayerResponse(ByteBuffer _bb, AssignPlayerResponse obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool AssignPlayerResponseBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZAPS"); }
  public AssignPlayerResponse __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Vtable offset 4 is field slot 0 and offset 6 is slot 1; __offset returns 0 for a field that
  /// was not written.
  /// </summary>
  public long ServerTimeTicks { get { int o = __offset(4); return o != 0 ? bb.GetLong(o + bb_pos) : (long)0; } }
  public int PlayerID { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartAssignPlayerResponse(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddServerTimeTicks(FlatBufferBuilder builder, long serverTimeTicks) { builder.AddLong(0, serverTimeTicks, 0); }
  public static void AddPlayerID(FlatBufferBuilder builder, int playerID) { builder.AddInt(1, playerID, 0); }
  public static Offset<AssignPlayerResponse> EndAssignPlayerResponse(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<AssignPlayerResponse>(o);
  }
  public static void FinishAssignPlayerResponseBuffer(FlatBufferBuilder builder, Offset<AssignPlayerResponse> offset) { builder.Finish(offset.Value, "ZAPS"); }
};

}
