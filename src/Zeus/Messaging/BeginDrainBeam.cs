/*
 * FlatBuffers table with the same two int fields as the charge beam message, an Id and a VictimID,
 * but its own file identifier. BeginDrainBeamBufferHasIdentifier can tell the two apart before a
 * root is read. Build it with StartBeginDrainBeam, the two Add calls, EndBeginDrainBeam and
 * FinishBeginDrainBeamBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class BeginDrainBeam : Table {
  public static BeginDrainBeam GetRootAsBeginDrainBeam(ByteBuffer _bb) { return GetRootAsBeginDrainBeam(_bb, new BeginDrainBeam()); }
  /// <summary>
  /// The int at the buffer's current position is the root table's offset from that position, so the
  /// table starts at their sum.
  /// </summary>
  public static BeginDrainBeam GetRootAsBeginDrainBeam(ByteBuffer _bb, BeginDrainBeam obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool BeginDrainBeamBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZBDB"); }
  public BeginDrainBeam __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int VictimID { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartBeginDrainBeam(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddVictimID(FlatBufferBuilder builder, int victimID) { builder.AddInt(1, victimID, 0); }
  public static Offset<BeginDrainBeam> EndBeginDrainBeam(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BeginDrainBeam>(o);
  }
  public static void FinishBeginDrainBeamBuffer(FlatBufferBuilder builder, Offset<BeginDrainBeam> offset) { builder.Finish(offset.Value, "ZBDB"); }
};

}
