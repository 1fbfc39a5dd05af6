/*
 * Fixed 8-byte inline struct of two floats, X at offset 0 and Y at offset 4, with no vtable.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class GridVector : Struct {
  public GridVector __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public float X { get { return bb.GetFloat(bb_pos + 0); } }
  public float Y { get { return bb.GetFloat(bb_pos + 4); } }

  public static Offset<GridVector> CreateGridVector(FlatBufferBuilder builder, float X, float Y) {
    builder.Prep(4, 8);
    // The builder writes backward, so Y goes first and X ends up at the lower address.
    builder.PutFloat(Y);
    builder.PutFloat(X);
    return new Offset<GridVector>(builder.Offset);
  }
};

}
