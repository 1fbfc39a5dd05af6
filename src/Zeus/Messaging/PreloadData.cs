/*
 * Carries match preload data as a FlatBuffers table: a hero id and hero level for each of two
 * players, two vectors of 8-byte CardData structs, and a rejoin flag. Each card vector is opened
 * with StartPlayer1CardsVector or StartPlayer2CardsVector and ended before StartPreloadData opens
 * the table, because the builder cannot nest them. Their offsets are then passed to
 * AddPlayer1Cards and AddPlayer2Cards. Readers take the root with GetRootAsPreloadData and walk
 * each vector by index up to its Length property.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class PreloadData : Table {
  public static PreloadData GetRootAsPreloadData(ByteBuffer _bb) { return GetRootAsPreloadData(_bb, new PreloadData()); }
  public static PreloadData GetRootAsPreloadData(ByteBuffer _bb, PreloadData obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool PreloadDataBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZPLD"); }
  public PreloadData __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Player1HeroId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Player2HeroId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public CardData GetPlayer1Cards(int j) { return GetPlayer1Cards(new CardData(), j); }
  /// <summary>
  /// Element j sits j × 8 bytes past the vector's first element, since each CardData takes 8 bytes;
  /// j = 3 reads from 24 bytes in. j is not checked here, so callers keep it below
  /// Player1CardsLength. Returns null when the vector was never added.
  /// </summary>
  public CardData GetPlayer1Cards(CardData obj, int j) { int o = __offset(8); return o != 0 ? obj.__init(__vector(o) + j * 8, bb) : null; }
  /// <summary>
  /// Returns 0 both for a vector that was never added and for an empty one.
  /// </summary>
  public int Player1CardsLength { get { int o = __offset(8); return o != 0 ? __vector_len(o) : 0; } }
  public CardData GetPlayer2Cards(int j) { return GetPlayer2Cards(new CardData(), j); }
  public CardData GetPlayer2Cards(CardData obj, int j) { int o = __offset(10); return o != 0 ? obj.__init(__vector(o) + j * 8, bb) : null; }
  public int Player2CardsLength { get { int o = __offset(10); return o != 0 ? __vector_len(o) : 0; } }
  /// <summary>
  /// Stored as one byte: any nonzero byte reads as true, and an absent field reads as false.
  /// </summary>
  public bool IsRejoining { get { int o = __offset(12); return o != 0 ? 0!=bb.Get(o + bb_pos) : (bool)false; } }
  public int Player1HeroLevel { get { int o = __offset(14); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Player2HeroLevel { get { int o = __offset(16); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static void StartPreloadData(FlatBufferBuilder builder) { builder.StartObject(7); }
  public static void AddPlayer1HeroId(FlatBufferBuilder builder, int player1HeroId) { builder.AddInt(0, player1HeroId, 0); }
  public static void AddPlayer2HeroId(FlatBufferBuilder builder, int player2HeroId) { builder.AddInt(1, player2HeroId, 0); }
  public static void AddPlayer1Cards(FlatBufferBuilder builder, VectorOffset player1CardsOffset) { builder.AddOffset(2, player1CardsOffset.Value, 0); }
  /// <summary>
  /// Element size 8 and alignment 4 match the CardData stride the getters use. FlatBuffers writes
  /// vectors back to front, so elements are added in reverse order before the vector is ended.
  /// </summary>
  public static void StartPlayer1CardsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  public static void AddPlayer2Cards(FlatBufferBuilder builder, VectorOffset player2CardsOffset) { builder.AddOffset(3, player2CardsOffset.Value, 0); }
  public static void StartPlayer2CardsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  public static void AddIsRejoining(FlatBufferBuilder builder, bool isRejoining) { builder.AddBool(4, isRejoining, false); }
  public static void AddPlayer1HeroLevel(FlatBufferBuilder builder, int player1HeroLevel) { builder.AddInt(5, player1HeroLevel, 0); }
  public static void AddPlayer2HeroLevel(FlatBufferBuilder builder, int player2HeroLevel) { builder.AddInt(6, player2HeroLevel, 0); }
  public static Offset<PreloadData> EndPreloadData(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PreloadData>(o);
  }
  public static void FinishPreloadDataBuffer(FlatBufferBuilder builder, Offset<PreloadData> offset) { builder.Finish(offset.Value, "ZPLD"); }
};

}
