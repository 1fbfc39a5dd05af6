/*
 * Writes and reads a FlatBuffers table tagged "ZHCH" with three ints: Id, CurrentHealth and
 * EffectFlags. CreateHealthChanged builds the whole table in one call. The Start/Add/End methods
 * do the same step by step, and FinishHealthChangedBuffer makes the table a buffer root.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class HealthChanged : Table {
  public static HealthChanged GetRootAsHealthChanged(ByteBuffer _bb) { return GetRootAsHealthChanged(_bb, new HealthChanged()); }
  public static HealthChanged GetRootAsHealthChanged(ByteBuffer _bb, HealthChanged obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool HealthChangedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZHCH"); }
  public HealthChanged __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// A health of 0 is not written and reads back as 0 when absent.
  /// </summary>
  public int CurrentHealth { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int EffectFlags { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Adds the fields in reverse slot order. Each Add names its slot, so the order only changes byte
  /// placement, not where a reader finds each value. No other table may be open when this is
  /// called.
  /// </summary>
  public static Offset<HealthChanged> CreateHealthChanged(FlatBufferBuilder builder,
      int id = 0,
      int currentHealth = 0,
      int effectFlags = 0) {
    builder.StartObject(3);
    HealthChanged.AddEffectFlags(builder, effectFlags);
    HealthChanged.AddCurrentHealth(builder, currentHealth);
    HealthChanged.AddId(builder, id);
    return HealthChanged.EndHealthChanged(builder);
  }

  public static void StartHealthChanged(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddCurrentHealth(FlatBufferBuilder builder, int currentHealth) { builder.AddInt(1, currentHealth, 0); }
  /// <summary>
  /// Slot 2 is at vtable offset 8, matching the EffectFlags getter.
  /// </summary>
  public static void AddEffectFlags(FlatBufferBuilder builder, int effectFlags) { builder.AddInt(2, effectFlags, 0); }
  public static Offset<HealthChanged> EndHealthChanged(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<HealthChanged>(o);
  }
  public static void FinishHealthChangedBuffer(FlatBufferBuilder builder, Offset<HealthChanged> offset) { builder.Finish(offset.Value, "ZHCH"); }
};

}
