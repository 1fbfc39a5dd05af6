/*
 * Reads and writes a FlatBuffers table, tagged "ZUPD", with a vector of CardData structs as the
 * hand and one CardData struct as the next card. Unlike tables, structs are stored inline: hand
 * elements take 8 bytes each in the vector, and the next card lives inside this table's own field
 * data. There is no single Create method, so writers call StartUpdatePlayerDeck, the Add methods,
 * EndUpdatePlayerDeck, and then FinishUpdatePlayerDeckBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class UpdatePlayerDeck : Table {
  public static UpdatePlayerDeck GetRootAsUpdatePlayerDeck(ByteBuffer _bb) { return GetRootAsUpdatePlayerDeck(_bb, new UpdatePlayerDeck()); }
  public static UpdatePlayerDeck GetRootAsUpdatePlayerDeck(ByteBuffer _bb, UpdatePlayerDeck obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdatePlayerDeckBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZUPD"); }
  public UpdatePlayerDeck __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public CardData GetHand(int j) { return GetHand(new CardData(), j); }
  /// <summary>
  /// Element j is found with a stride of 8 and no indirection, because the structs sit inline in
  /// the vector.
  /// </summary>
  public CardData GetHand(CardData obj, int j) { int o = __offset(4); return o != 0 ? obj.__init(__vector(o) + j * 8, bb) : null; }
  public int HandLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }
  public CardData Next { get { return GetNext(new CardData()); } }
  public CardData GetNext(CardData obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }

  public static void StartUpdatePlayerDeck(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddHand(FlatBufferBuilder builder, VectorOffset handOffset) { builder.AddOffset(0, handOffset.Value, 0); }
  /// <summary>
  /// Only opens the vector. Before StartUpdatePlayerDeck, the caller must write numElems CardData
  /// structs in reverse order and call builder.EndVector.
  /// </summary>
  public static void StartHandVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  /// <summary>
  /// AddStruct needs the struct to be written by the builder just before this call, while the table
  /// is open.
  /// </summary>
  public static void AddNext(FlatBufferBuilder builder, Offset<CardData> nextOffset) { builder.AddStruct(1, nextOffset.Value, 0); }
  public static Offset<UpdatePlayerDeck> EndUpdatePlayerDeck(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerDeck>(o);
  }
  public static void FinishUpdatePlayerDeckBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerDeck> offset) { builder.Finish(offset.Value, "ZUPD"); }
};

}
