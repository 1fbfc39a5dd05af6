/*
 * Describes a countdown clock shown on the grid as a four-field FlatBuffers table: a tick count, a
 * grid position, a cost and the owning faction. Writing runs StartShowCountdownClock, the Add
 * calls, EndShowCountdownClock and FinishShowCountdownClockBuffer. Reading starts from
 * GetRootAsShowCountdownClock.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class ShowCountdownClock : Table {
  public static ShowCountdownClock GetRootAsShowCountdownClock(ByteBuffer _bb) { return GetRootAsShowCountdownClock(_bb, new ShowCountdownClock()); }
  public static ShowCountdownClock GetRootAsShowCountdownClock(ByteBuffer _bb, ShowCountdownClock obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool ShowCountdownClockBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZSCC"); }
  public ShowCountdownClock __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Ticks { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  /// <summary>
  /// Position is a struct stored inline in the table, so the returned object reads directly from
  /// the table's bytes. It is null if no position was written.
  /// </summary>
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int ElixerCost { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// Faction is stored as one signed byte; an absent field reads as Faction.Unassigned.
  /// </summary>
  public Faction Faction { get { int o = __offset(10); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }

  public static void StartShowCountdownClock(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddTicks(FlatBufferBuilder builder, int ticks) { builder.AddInt(0, ticks, 0); }
  /// <summary>
  /// A struct lives inline in its table, so the GridVector must be written into the builder
  /// immediately before this call, while the table is open.
  /// </summary>
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddElixerCost(FlatBufferBuilder builder, int elixerCost) { builder.AddInt(2, elixerCost, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(3, (sbyte)faction, 0); }
  public static Offset<ShowCountdownClock> EndShowCountdownClock(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ShowCountdownClock>(o);
  }
  public static void FinishShowCountdownClockBuffer(FlatBufferBuilder builder, Offset<ShowCountdownClock> offset) { builder.Finish(offset.Value, "ZSCC"); }
};

}
