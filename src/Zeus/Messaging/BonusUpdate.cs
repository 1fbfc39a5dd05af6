/*
 * FlatBuffers table that sets a bonus of one BonusType to a float Value for the entity with the
 * given Id. Read it with GetRootAsBonusUpdate. Build it with StartBonusUpdate, the three Add
 * calls, EndBonusUpdate and FinishBonusUpdateBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class BonusUpdate : Table {
  public static BonusUpdate GetRootAsBonusUpdate(ByteBuffer _bb) { return GetRootAsBonusUpdate(_bb, new BonusUpdate()); }
  public static BonusUpdate GetRootAsBonusUpdate(ByteBuffer _bb, BonusUpdate obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool BonusUpdateBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZBON"); }
  public BonusUpdate __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// The type travels as an sbyte and is cast back to BonusType as it is; a missing field reads as
  /// Damage, the member with value 0.
  /// </summary>
  public BonusType BonusType { get { int o = __offset(6); return o != 0 ? (BonusType)bb.GetSbyte(o + bb_pos) : BonusType.Damage; } }
  public float Value { get { int o = __offset(8); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }

  public static void StartBonusUpdate(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static void AddBonusType(FlatBufferBuilder builder, BonusType bonusType) { builder.AddSbyte(1, (sbyte)bonusType, 0); }
  /// <summary>
  /// A Value of exactly 0.0f is left out of the buffer and reads back as 0 through the default.
  /// </summary>
  public static void AddValue(FlatBufferBuilder builder, float value) { builder.AddFloat(2, value, 0.0f); }
  public static Offset<BonusUpdate> EndBonusUpdate(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<BonusUpdate>(o);
  }
  public static void FinishBonusUpdateBuffer(FlatBufferBuilder builder, Offset<BonusUpdate> offset) { builder.Finish(offset.Value, "ZBON"); }
};

}
