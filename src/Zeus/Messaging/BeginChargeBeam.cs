/*
 * FlatBuffers table pairing an Id with a VictimID, marked with its own file identifier. Readers
 * call GetRootAsBeginChargeBeam on the received buffer and may pass an instance to reuse. Writers
 * call StartBeginChargeBeam, AddId, AddVictimID, EndBeginChargeBeam and
 * FinishBeginChargeBeamBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class BeginChargeBeam : Table {
  public static BeginChargeBeam GetRootAsBeginChargeBeam(ByteBuffer _bb) { return GetRootAsBeginChargeBeam(_bb, new BeginChargeBeam()); }
  public static BeginChargeBeam GetRootAsBeginChargeBeam(ByteBuffer _bb, BeginChargeBeam obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool BeginChargeBeamBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZBCB"); }
  public BeginChargeBeam __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int VictimID { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartBeginChargeBeam(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// A value equal to the default 0 is not written, so an id of 0 and a missing id read back the
  /// same way.
  /// </summary>
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddVictimID(FlatBufferBuilder builder, int victimID) { builder.AddInt(1, victimID, 0); }
  public static Offset<BeginChargeBeam> EndBeginChargeBeam(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BeginChargeBeam>(o);
  }
  public static void FinishBeginChargeBeamBuffer(FlatBufferBuilder builder, Offset<BeginChargeBeam> offset) { builder.Finish(offset.Value, "ZBCB"); }
};

}
