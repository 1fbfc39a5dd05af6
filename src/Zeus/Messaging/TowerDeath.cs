/*
 * Reports a tower's death with its tower id and plot id in a two-field FlatBuffers table. It can
 * be built field by field or in one CreateTowerDeath call.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TowerDeath : Table {
  public static TowerDeath GetRootAsTowerDeath(ByteBuffer _bb) { return GetRootAsTowerDeath(_bb, new TowerDeath()); }
  public static TowerDeath GetRootAsTowerDeath(ByteBuffer _bb, TowerDeath obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TowerDeathBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZTWD"); }
  public TowerDeath __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Tower id is slot 0 at vtable offset 4. A value of 0 is not stored and reads back as 0.
  /// </summary>
  public int TowerId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int PlotId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<TowerDeath> CreateTowerDeath(FlatBufferBuilder builder,
      int towerId = 0,
      int plotId = 0) {
    // Adding PlotId before TowerId does not change which slot each value lands in, because every
    // Add call names its slot index. With both arguments at their default of 0, neither field is
    // stored.
    builder.StartObject(2);
    TowerDeath.AddPlotId(builder, plotId);
    TowerDeath.AddTowerId(builder, towerId);
    return TowerDeath.EndTowerDeath(builder);
  }

  public static void StartTowerDeath(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddTowerId(FlatBufferBuilder builder, int towerId) { builder.AddInt(0, towerId, 0); }
  public static void AddPlotId(FlatBufferBuilder builder, int plotId) { builder.AddInt(1, plotId, 0); }
  public static Offset<TowerDeath> EndTowerDeath(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TowerDeath>(o);
  }
  public static void FinishTowerDeathBuffer(FlatBufferBuilder builder, Offset<TowerDeath> offset) { builder.Finish(offset.Value, "ZTWD"); }
};

}
