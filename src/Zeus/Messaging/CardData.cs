/*
 * FlatBuffers struct of two ints, Id and Level, stored inline in eight bytes with no vtable.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class CardData : Struct {
  public CardData __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { return bb.GetInt(bb_pos + 0); } }
  public int Level { get { return bb.GetInt(bb_pos + 4); } }

  public static Offset<CardData> CreateCardData(FlatBufferBuilder builder, int Id, int Level) {
    builder.Prep(4, 8);
    // The builder writes backwards, so Level goes in first and ends up at offset 4, and Id lands
    // at offset 0.
    builder.PutInt(Level);
    builder.PutInt(Id);
    return new Offset<CardData>(builder.Offset);
  }
};

}
