/*
 * FlatBuffers table holding a vector of MovedCombatant tables. Readers get CombatantsLength and
 * index entries with GetCombatants. Writers first build each MovedCombatant and collect their
 * offsets with CreateCombatantsVector. They then pass that vector to CreateCombatantsMoved, or to
 * AddCombatants between Start and End, and finish the buffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class CombatantsMoved : Table {
  public static CombatantsMoved GetRootAsCombatantsMoved(ByteBuffer _bb) { return GetRootAsCombatantsMoved(_bb, new CombatantsMoved()); }
  public static CombatantsMoved GetRootAsCombatantsMoved(ByteBuffer _bb, CombatantsMoved obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool CombatantsMovedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZCMV"); }
  public CombatantsMoved __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public MovedCombatant GetCombatants(int j) { return GetCombatants(new MovedCombatant(), j); }
  /// <summary>
  /// Each vector element is a 4-byte offset, so element j sits j * 4 bytes past the vector start,
  /// and __indirect follows it to the table. With no vector field, this returns null.
  /// </summary>
  public MovedCombatant GetCombatants(MovedCombatant obj, int j) { int o = __offset(4); return o != 0 ? obj.__init(__indirect(__vector(o) + j * 4), bb) : null; }
  public int CombatantsLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }

  public static Offset<CombatantsMoved> CreateCombatantsMoved(FlatBufferBuilder builder,
      VectorOffset combatantsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    CombatantsMoved.AddCombatants(builder, combatantsOffset);
    return CombatantsMoved.EndCombatantsMoved(builder);
  }

  public static void StartCombatantsMoved(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddCombatants(FlatBufferBuilder builder, VectorOffset combatantsOffset) { builder.AddOffset(0, combatantsOffset.Value, 0); }
  /// <summary>
  /// The builder fills from the back, so offsets are added last to first to leave element 0 first
  /// in the buffer.
  /// </summary>
  public static VectorOffset CreateCombatantsVector(FlatBufferBuilder builder, Offset<MovedCombatant>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static Offset<CombatantsMoved> EndCombatantsMoved(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<CombatantsMoved>(o);
  }
  public static void FinishCombatantsMovedBuffer(FlatBufferBuilder builder, Offset<CombatantsMoved> offset) { builder.Finish(offset.Value, "ZCMV"); }
};

}
