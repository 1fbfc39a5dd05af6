/*
 * Reads and writes a PlotSpawned message as a FlatBuffers table holding a grid position, a plot id
 * and an obstacle data id. Writers call StartPlotSpawned, the Add methods, EndPlotSpawned and then
 * FinishPlotSpawnedBuffer. Readers call GetRootAsPlotSpawned on the finished bytes, after checking
 * the identifier if they need to. Each property finds its field through the table's vtable.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class PlotSpawned : Table {
  public static PlotSpawned GetRootAsPlotSpawned(ByteBuffer _bb) { return GetRootAsPlotSpawned(_bb, new PlotSpawned()); }
  /// <summary>
  /// The root offset stored at the buffer's current position is relative to that position, so
  /// adding Position gives the table's start. For example, position 0 holding 12 puts the table at
  /// byte 12.
  /// </summary>
  public static PlotSpawned GetRootAsPlotSpawned(ByteBuffer _bb, PlotSpawned obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool PlotSpawnedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZPLS"); }
  public PlotSpawned __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public GridVector Position { get { return GetPosition(new GridVector()); } }
  public GridVector GetPosition(GridVector obj) { int o = __offset(4); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  /// <summary>
  /// Vtable offset 6 is field index 1, since the offset is 4 + 2 × index. A plot id of 0 is never
  /// written by AddPlotId, so 0 and "not sent" both read back as 0.
  /// </summary>
  public int PlotId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int ObstacleDataId { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartPlotSpawned(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(0, positionOffset.Value, 0); }
  public static void AddPlotId(FlatBufferBuilder builder, int plotId) { builder.AddInt(1, plotId, 0); }
  public static void AddObstacleDataId(FlatBufferBuilder builder, int obstacleDataId) { builder.AddInt(2, obstacleDataId, 0); }
  public static Offset<PlotSpawned> EndPlotSpawned(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlotSpawned>(o);
  }
  public static void FinishPlotSpawnedBuffer(FlatBufferBuilder builder, Offset<PlotSpawned> offset) { builder.Finish(offset.Value, "ZPLS"); }
};

}
