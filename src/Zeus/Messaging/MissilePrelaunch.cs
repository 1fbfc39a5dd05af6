/*
 * Writes and reads a FlatBuffers table tagged "ZMPL" that holds a combatant id, two inline
 * GridVector positions and a target id. After StartMissilePrelaunch, create each GridVector
 * immediately before its AddInitialPosition or AddTargetPosition call. EndMissilePrelaunch and
 * FinishMissilePrelaunchBuffer then close the buffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class MissilePrelaunch : Table {
  public static MissilePrelaunch GetRootAsMissilePrelaunch(ByteBuffer _bb) { return GetRootAsMissilePrelaunch(_bb, new MissilePrelaunch()); }
  public static MissilePrelaunch GetRootAsMissilePrelaunch(ByteBuffer _bb, MissilePrelaunch obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool MissilePrelaunchBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZMPL"); }
  public MissilePrelaunch __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int CombatantId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector InitialPosition { get { return GetInitialPosition(new GridVector()); } }
  /// <summary>
  /// Returns null when the initial position was not added. Passing obj avoids allocating a new
  /// GridVector on every read.
  /// </summary>
  public GridVector GetInitialPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector TargetPosition { get { return GetTargetPosition(new GridVector()); } }
  /// <summary>
  /// Slot 2 at vtable offset 8; it also returns null when absent.
  /// </summary>
  public GridVector GetTargetPosition(GridVector obj) { int o = __offset(8); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int TargetId { get { int o = __offset(10); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Four slots: 0 is CombatantId, 1 is InitialPosition, 2 is TargetPosition and 3 is TargetId.
  /// </summary>
  public static void StartMissilePrelaunch(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddCombatantId(FlatBufferBuilder builder, int combatantId) { builder.AddInt(0, combatantId, 0); }
  public static void AddInitialPosition(FlatBufferBuilder builder, Offset<GridVector> initialPositionOffset) { builder.AddStruct(1, initialPositionOffset.Value, 0); }
  /// <summary>
  /// If both structs are created first and then both added, each offset still names its own bytes.
  /// The rule in MessageConversion still requires each struct to be created right before its own
  /// Add.
  /// </summary>
  public static void AddTargetPosition(FlatBufferBuilder builder, Offset<GridVector> targetPositionOffset) { builder.AddStruct(2, targetPositionOffset.Value, 0); }
  public static void AddTargetId(FlatBufferBuilder builder, int targetId) { builder.AddInt(3, targetId, 0); }
  public static Offset<MissilePrelaunch> EndMissilePrelaunch(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MissilePrelaunch>(o);
  }
  public static void FinishMissilePrelaunchBuffer(FlatBufferBuilder builder, Offset<MissilePrelaunch> offset) { builder.Finish(offset.Value, "ZMPL"); }
};

}
