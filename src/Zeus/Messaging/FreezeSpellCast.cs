/*
 * Writes and reads a FlatBuffers table with two ints, Caster and Ticks, framed as a buffer tagged
 * "ZFSC". Call StartFreezeSpellCast, then AddCaster and AddTicks in either order, then
 * EndFreezeSpellCast and FinishFreezeSpellCastBuffer. Readers locate the root with
 * GetRootAsFreezeSpellCast.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class FreezeSpellCast : Table {
  public static FreezeSpellCast GetRootAsFreezeSpellCast(ByteBuffer _bb) { return GetRootAsFreezeSpellCast(_bb, new FreezeSpellCast()); }
  public static FreezeSpellCast GetRootAsFreezeSpellCast(ByteBuffer _bb, FreezeSpellCast obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool FreezeSpellCastBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZFSC"); }
  public FreezeSpellCast __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Caster { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// Vtable offset 6 is slot 1. Each slot takes 2 bytes after the 4-byte vtable header, so slot n
  /// sits at 4 + 2n.
  /// </summary>
  public int Ticks { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// StartObject(2) reserves the two slots that AddCaster (slot 0) and AddTicks (slot 1) fill.
  /// </summary>
  public static void StartFreezeSpellCast(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddCaster(FlatBufferBuilder builder, int caster) { builder.AddInt(0, caster, 0); }
  public static void AddTicks(FlatBufferBuilder builder, int ticks) { builder.AddInt(1, ticks, 0); }
  public static Offset<FreezeSpellCast> EndFreezeSpellCast(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<FreezeSpellCast>(o);
  }
  public static void FinishFreezeSpellCastBuffer(FlatBufferBuilder builder, Offset<FreezeSpellCast> offset) { builder.Finish(offset.Value, "ZFSC"); }
};

}
