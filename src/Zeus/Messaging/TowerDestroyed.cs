/*
 * Describes a destroyed tower as an eight-field FlatBuffers table: faction, position, id, plot id,
 * data id, level, skin name and health. It is reached through __init, which takes a table offset
 * and buffer directly. EndTowerDestroyed returns the offset of the closed table. The position
 * struct is created right before AddPosition, and the skin string is created before the table is
 * opened.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class TowerDestroyed : Table {
  /// <summary>
  /// Every property reads relative to _i, so _i must be the table's absolute start within _bb.
  /// </summary>
  public TowerDestroyed __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public Faction Faction { get { int o = __offset(4); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int Id { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int PlotId { get { int o = __offset(10); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int DataId { get { int o = __offset(12); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Level { get { int o = __offset(14); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// Skin is stored out of line: the slot holds an offset to UTF-8 bytes, which __string decodes
  /// into a new string on every read. It is null when absent.
  /// </summary>
  public string Skin { get { int o = __offset(16); return o != 0 ? __string(o + bb_pos) : null; } }
  public int Health { get { int o = __offset(18); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartTowerDestroyed(FlatBufferBuilder builder) { builder.StartObject(8); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(0, (sbyte)faction, 0); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(2, id, 0); }
  public static void AddPlotId(FlatBufferBuilder builder, int plotId) { builder.AddInt(3, plotId, 0); }
  public static void AddDataId(FlatBufferBuilder builder, int dataId) { builder.AddInt(4, dataId, 0); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(5, level, 0); }
  /// <summary>
  /// Create the string with the builder before StartTowerDestroyed, because the builder cannot
  /// begin a string while a table is open.
  /// </summary>
  public static void AddSkin(FlatBufferBuilder builder, StringOffset skinOffset) { builder.AddOffset(6, skinOffset.Value, 0); }
  public static void AddHealth(FlatBufferBuilder builder, int health) { builder.AddInt(7, health, 0); }
  public static Offset<TowerDestroyed> EndTowerDestroyed(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TowerDestroyed>(o);
  }
};

}
