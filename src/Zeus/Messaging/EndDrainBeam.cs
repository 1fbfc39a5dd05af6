/*
 * Writes and reads a one-field FlatBuffers table holding an int Id, framed as a buffer tagged
 * "ZEDB". Build it with StartEndDrainBeam, AddId and EndEndDrainBeam, then call
 * FinishEndDrainBeamBuffer. Read it through GetRootAsEndDrainBeam, optionally after
 * EndDrainBeamBufferHasIdentifier confirms the tag.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class EndDrainBeam : Table {
  public static EndDrainBeam GetRootAsEndDrainBeam(ByteBuffer _bb) { return GetRootAsEndDrainBeam(_bb, new EndDrainBeam()); }
  /// <summary>
  /// Reusing a passed obj avoids an allocation per message, because __init only repoints the
  /// instance at new bytes.
  /// </summary>
  public static EndDrainBeam GetRootAsEndDrainBeam(ByteBuffer _bb, EndDrainBeam obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool EndDrainBeamBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZEDB"); }
  public EndDrainBeam __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// If the field is absent, for example because 0 was added and skipped as the default, this
  /// returns 0.
  /// </summary>
  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartEndDrainBeam(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<EndDrainBeam> EndEndDrainBeam(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<EndDrainBeam>(o);
  }
  public static void FinishEndDrainBeamBuffer(FlatBufferBuilder builder, Offset<EndDrainBeam> offset) { builder.Finish(offset.Value, "ZEDB"); }
};

}
