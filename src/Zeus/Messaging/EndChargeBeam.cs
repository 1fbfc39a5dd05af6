/*
 * Writes and reads a one-field FlatBuffers table holding an int Id, framed as a buffer tagged
 * "ZECB". A writer calls StartEndChargeBeam, AddId and EndEndChargeBeam in that order, then
 * FinishEndChargeBeamBuffer. A reader can check the tag and then call GetRootAsEndChargeBeam,
 * whose accessor reads Id directly from the shared ByteBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class EndChargeBeam : Table {
  public static EndChargeBeam GetRootAsEndChargeBeam(ByteBuffer _bb) { return GetRootAsEndChargeBeam(_bb, new EndChargeBeam()); }
  /// <summary>
  /// The table starts at Position plus the 32-bit offset stored at Position. For example, if
  /// Position is 0 and it holds 12, the table is at byte 12.
  /// </summary>
  public static EndChargeBeam GetRootAsEndChargeBeam(ByteBuffer _bb, EndChargeBeam obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool EndChargeBeamBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZECB"); }
  public EndChargeBeam __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// AddId leaves out a value equal to its default of 0, so a missing field and an Id of 0 both
  /// read back as 0.
  /// </summary>
  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartEndChargeBeam(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<EndChargeBeam> EndEndChargeBeam(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<EndChargeBeam>(o);
  }
  public static void FinishEndChargeBeamBuffer(FlatBufferBuilder builder, Offset<EndChargeBeam> offset) { builder.Finish(offset.Value, "ZECB"); }
};

}
