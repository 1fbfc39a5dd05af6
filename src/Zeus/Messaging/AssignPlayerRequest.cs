/*
 * Declares the FlatBuffers table for an assign-player request, with both a reader and a writer for
 * it. Reading starts from GetRootAsAssignPlayerRequest on a finished buffer. Each property then
 * looks up its field's slot in the table's vtable, and any field that was never written reads as 0
 * or null. Writing uses the builder in a fixed order: create the authkey string and the deck
 * vector first, then StartAssignPlayerRequest, then the Add calls, then EndAssignPlayerRequest and
 * FinishAssignPlayerRequestBuffer. CreateAssignPlayerRequest runs the middle three steps in one
 * call.
 */
using System;
using FlatBuffers;

namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class AssignPlayerRequest : Table {
  public static AssignPlayerRequest GetRootAsAssignPlayerRequest(ByteBuffer _bb) { return GetRootAsAssignPlayerRequest(_bb, new AssignPlayerRequest()); }
  /// <summary>
  /// The first four bytes at the buffer's Position hold a relative offset to the root table, so the
  /// table starts at that offset plus Position.
  /// </summary>
  public static AssignPlayerRequest GetRootAsAssignPlayerRequest(ByteBuffer _bb, AssignPlayerRequest obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  /// <summary>
  /// Compares the four bytes that follow the root offset with the identifier "ZAPR", the same
  /// identifier that FinishAssignPlayerRequestBuffer writes.
  /// </summary>
  public static bool AssignPlayerRequestBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZAPR"); }
  public AssignPlayerRequest __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// The vtable offset for field slot n is 4 + 2n. HeroID is slot 0, so it uses 4, and
  /// BackTowerLevel is slot 7, so it uses 18.
  /// </summary>
  public int HeroID { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public CardData GetDeck(int j) { return GetDeck(new CardData(), j); }
  /// <summary>
  /// Deck elements are 8-byte CardData structs stored inline, so element j begins j * 8 bytes into
  /// the vector. j is not range-checked, so callers must keep it below DeckLength.
  /// </summary>
  public CardData GetDeck(CardData obj, int j) { int o = __offset(6); return o != 0 ? obj.__init(__vector(o) + j * 8, bb) : null; }
  public int DeckLength { get { int o = __offset(6); return o != 0 ? __vector_len(o) : 0; } }
  /// <summary>
  /// Returns null when the string was never added. GetAuthkeyBytes returns the raw UTF-8 bytes
  /// without decoding them.
  /// </summary>
  public string Authkey { get { int o = __offset(8); return o != 0 ? __string(o + bb_pos) : null; } }
  public ArraySegment<byte>? GetAuthkeyBytes() { return __vector_as_arraysegment(8); }
  public int HeroLevel { get { int o = __offset(10); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int FrontTowerID { get { int o = __offset(12); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int FrontTowerLevel { get { int o = __offset(14); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int BackTowerID { get { int o = __offset(16); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int BackTowerLevel { get { int o = __offset(18); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<AssignPlayerRequest> CreateAssignPlayerRequest(FlatBufferBuilder builder,
      int heroID = 0,
      VectorOffset deckOffset = default(VectorOffset),
      StringOffset authkeyOffset = default(StringOffset),
      int heroLevel = 0,
      int frontTowerID = 0,
      int frontTowerLevel = 0,
      int backTowerID = 0,
      int backTowerLevel = 0) {
    // FlatBuffers cannot nest object construction, so the deck vector and the authkey string must
    // already be built before StartObject is called here.
    builder.StartObject(8);
    AssignPlayerRequest.AddBackTowerLevel(builder, backTowerLevel);
    AssignPlayerRequest.AddBackTowerID(builder, backTowerID);
    AssignPlayerRequest.AddFrontTowerLevel(builder, frontTowerLevel);
    AssignPlayerRequest.AddFrontTowerID(builder, frontTowerID);
    AssignPlayerRequest.AddHeroLevel(builder, heroLevel);
    AssignPlayerRequest.AddAuthkey(builder, authkeyOffset);
    AssignPlayerRequest.AddDeck(builder, deckOffset);
    AssignPlayerRequest.AddHeroID(builder, heroID);
    return AssignPlayerRequest.EndAssignPlayerRequest(builder);
  }

  public static void StartAssignPlayerRequest(FlatBufferBuilder builder) { builder.StartObject(8); }
  /// <summary>
  /// The third argument is the default value. An int equal to 0 is normally left out of the buffer,
  /// and the reader returns 0 for it anyway.
  /// </summary>
  public static void AddHeroID(FlatBufferBuilder builder, int heroID) { builder.AddInt(0, heroID, 0); }
  public static void AddDeck(FlatBufferBuilder builder, VectorOffset deckOffset) { builder.AddOffset(1, deckOffset.Value, 0); }
  /// <summary>
  /// Each element is 8 bytes with 4-byte alignment. The CardData structs must then be written in
  /// reverse order before calling EndVector.
  /// </summary>
  public static void StartDeckVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  public static void AddAuthkey(FlatBufferBuilder builder, StringOffset authkeyOffset) { builder.AddOffset(2, authkeyOffset.Value, 0); }
  public static void AddHeroLevel(FlatBufferBuilder builder, int heroLevel) { builder.AddInt(3, heroLevel, 0); }
  public static void AddFrontTowerID(FlatBufferBuilder builder, int frontTowerID) { builder.AddInt(4, frontTowerID, 0); }
  public static void AddFrontTowerLevel(FlatBufferBuilder builder, int frontTowerLevel) { builder.AddInt(5, frontTowerLevel, 0); }
  public static void AddBackTowerID(FlatBufferBuilder builder, int backTowerID) { builder.AddInt(6, backTowerID, 0); }
  public static void AddBackTowerLevel(FlatBufferBuilder builder, int backTowerLevel) { builder.AddInt(7, backTowerLevel, 0); }
  public static Offset<AssignPlayerRequest> EndAssignPlayerRequest(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<AssignPlayerRequest>(o);
  }
  /// <summary>
  /// Writes the root offset and the "ZAPR" identifier. The buffer can be read only after this call.
  /// </summary>
  public static void FinishAssignPlayerRequestBuffer(FlatBufferBuilder builder, Offset<AssignPlayerRequest> offset) { builder.Finish(offset.Value, "ZAPR"); }
};

}
