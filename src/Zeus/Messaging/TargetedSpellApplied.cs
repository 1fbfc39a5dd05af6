/*
 * Signals that a targeted spell took effect, carrying only its spell id in a one-field FlatBuffers
 * table.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TargetedSpellApplied : Table {
  public static TargetedSpellApplied GetRootAsTargetedSpellApplied(ByteBuffer _bb) { return GetRootAsTargetedSpellApplied(_bb, new TargetedSpellApplied()); }
  public static TargetedSpellApplied GetRootAsTargetedSpellApplied(ByteBuffer _bb, TargetedSpellApplied obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  /// <summary>
  /// Compares the four identifier bytes that follow the root offset with the string
  /// FinishTargetedSpellAppliedBuffer writes. This lets a reader tell message kinds apart before
  /// calling GetRootAsTargetedSpellApplied.
  /// </summary>
  public static bool TargetedSpellAppliedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTSA"); }
  public TargetedSpellApplied __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int SpellId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Builds the whole table in one call, the same as Start, AddSpellId and End. The result still
  /// has to go through FinishTargetedSpellAppliedBuffer to become a root. With the default spellId
  /// of 0, the field is omitted and SpellId reads 0.
  /// </summary>
  public static Offset<TargetedSpellApplied> CreateTargetedSpellApplied(FlatBufferBuilder builder,
      int spellId = 0) {
    builder.StartObject(1);
    TargetedSpellApplied.AddSpellId(builder, spellId);
    return TargetedSpellApplied.EndTargetedSpellApplied(builder);
  }

  public static void StartTargetedSpellApplied(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddSpellId(FlatBufferBuilder builder, int spellId) { builder.AddInt(0, spellId, 0); }
  public static Offset<TargetedSpellApplied> EndTargetedSpellApplied(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TargetedSpellApplied>(o);
  }
  public static void FinishTargetedSpellAppliedBuffer(FlatBufferBuilder builder, Offset<TargetedSpellApplied> offset) { builder.Finish(offset.Value, "ZTSA"); }
};

}
