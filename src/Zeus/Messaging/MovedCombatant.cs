/*
 * Reads and writes a FlatBuffers table holding an id and two inline GridVector positions. It has
 * no root or finish helpers, so a reader reaches it only by calling __init with a position
 * supplied elsewhere. Build it with StartMovedCombatant, create each GridVector just before its
 * Add, and finish with EndMovedCombatant.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class MovedCombatant : Table {
  public MovedCombatant __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  /// <summary>
  /// Returns null when the position was not added.
  /// </summary>
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector TargetPosition { get { return GetTargetPosition(new GridVector()); } }
  public GridVector GetTargetPosition(GridVector obj) { int o = __offset(8); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }

  public static void StartMovedCombatant(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddTargetPosition(FlatBufferBuilder builder, Offset<GridVector> targetPositionOffset) { builder.AddStruct(2, targetPositionOffset.Value, 0); }
  /// <summary>
  /// The returned offset is meant to be stored by an enclosing structure, not finished as a root.
  /// </summary>
  public static Offset<MovedCombatant> EndMovedCombatant(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MovedCombatant>(o);
  }
};

}
