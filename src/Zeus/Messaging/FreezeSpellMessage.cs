/*
 * Writes and reads a FlatBuffers table, tagged "ZFSM", that carries a vector of victim ids, two
 * inline GridVector positions, a frozen-tick count and a radius. Building follows a strict order.
 * First the victim vector is created with CreateVictimIdsVector, because no vector can be built
 * while a table is open. Then StartFreezeSpellMessage runs, each GridVector is created immediately
 * before its AddOrigin or AddDestination call, and the scalar Adds follow. EndFreezeSpellMessage
 * and FinishFreezeSpellMessageBuffer close the buffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class FreezeSpellMessage : Table {
  public static FreezeSpellMessage GetRootAsFreezeSpellMessage(ByteBuffer _bb) { return GetRootAsFreezeSpellMessage(_bb, new FreezeSpellMessage()); }
  public static FreezeSpellMessage GetRootAsFreezeSpellMessage(ByteBuffer _bb, FreezeSpellMessage obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool FreezeSpellMessageBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZFSM"); }
  public FreezeSpellMessage __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Element j is read 4*j bytes past the vector's first element; for example, j = 2 reads 8 bytes
  /// in. Callers keep j within 0 to VictimIdsLength - 1.
  /// </summary>
  public int GetVictimIds(int j) { int o = __offset(4); return o != 0 ? bb.GetInt(__vector(o) + j * 4) : (int)0; }
  /// <summary>
  /// Returns 0 when no vector was added, so a loop bounded by it runs zero times.
  /// </summary>
  public int VictimIdsLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }
  public GridVector Origin { get { return GetOrigin(new GridVector()); } }
  /// <summary>
  /// Returns null when the struct was never added. Otherwise obj is pointed at the struct's inline
  /// bytes inside this table.
  /// </summary>
  public GridVector GetOrigin(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public GridVector Destination { get { return GetDestination(new GridVector()); } }
  public GridVector GetDestination(GridVector obj) { int o = __offset(8); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int TicksFrozen { get { int o = __offset(10); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public float Radius { get { int o = __offset(12); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }

  public static void StartFreezeSpellMessage(FlatBufferBuilder builder) { builder.StartObject(5); }
  public static void AddVictimIds(FlatBufferBuilder builder, VectorOffset victimIdsOffset) { builder.AddOffset(0, victimIdsOffset.Value, 0); }
  /// <summary>
  /// The builder fills the buffer from the end toward the front, so elements are pushed last-first.
  /// For {7, 8, 9}, the pushes go 9, 8, 7, and readers see 7, 8, 9.
  /// </summary>
  public static VectorOffset CreateVictimIdsVector(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
  /// <summary>
  /// The struct is stored inline at the current builder position, so CreateGridVector has to run
  /// just before this call, inside the open table.
  /// </summary>
  public static void AddOrigin(FlatBufferBuilder builder, Offset<GridVector> originOffset) { builder.AddStruct(1, originOffset.Value, 0); }
  public static void AddDestination(FlatBufferBuilder builder, Offset<GridVector> destinationOffset) { builder.AddStruct(2, destinationOffset.Value, 0); }
  public static void AddTicksFrozen(FlatBufferBuilder builder, int ticksFrozen) { builder.AddInt(3, ticksFrozen, 0); }
  /// <summary>
  /// A radius of 0.0f is not written and reads back as 0.0f.
  /// </summary>
  public static void AddRadius(FlatBufferBuilder builder, float radius) { builder.AddFloat(4, radius, 0.0f); }
  public static Offset<FreezeSpellMessage> EndFreezeSpellMessage(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<FreezeSpellMessage>(o);
  }
  public static void FinishFreezeSpellMessageBuffer(FlatBufferBuilder builder, Offset<FreezeSpellMessage> offset) { builder.Finish(offset.Value, "ZFSM"); }
};

}
