/*
 * Reads and writes a FlatBuffers table, tagged "ZUPS", holding the two players' scores as ints.
 * Getters return 0 when a score is missing from the buffer. The Add methods use 0 as the default,
 * so a zero score is normally not written at all. Writers either call CreateUpdatePlayerScores, or
 * call the Start, Add and End methods in that order, then call FinishUpdatePlayerScoresBuffer to
 * write the root offset and identifier.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class UpdatePlayerScores : Table {
  public static UpdatePlayerScores GetRootAsUpdatePlayerScores(ByteBuffer _bb) { return GetRootAsUpdatePlayerScores(_bb, new UpdatePlayerScores()); }
  public static UpdatePlayerScores GetRootAsUpdatePlayerScores(ByteBuffer _bb, UpdatePlayerScores obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  /// <summary>
  /// __has_identifier compares the four bytes after the root offset with the identifier. Call it
  /// before GetRoot to turn away a buffer of another message type.
  /// </summary>
  public static bool UpdatePlayerScoresBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZUPS"); }
  public UpdatePlayerScores __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Player1Score { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Player2Score { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<UpdatePlayerScores> CreateUpdatePlayerScores(FlatBufferBuilder builder,
      int player1Score = 0,
      int player2Score = 0) {
    builder.StartObject(2);
    // Player 2 is added before player 1, but each score lands in its own slot, 1 and 0, so either
    // order reads the same.
    UpdatePlayerScores.AddPlayer2Score(builder, player2Score);
    UpdatePlayerScores.AddPlayer1Score(builder, player1Score);
    return UpdatePlayerScores.EndUpdatePlayerScores(builder);
  }

  public static void StartUpdatePlayerScores(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddPlayer1Score(FlatBufferBuilder builder, int player1Score) { builder.AddInt(0, player1Score, 0); }
  public static void AddPlayer2Score(FlatBufferBuilder builder, int player2Score) { builder.AddInt(1, player2Score, 0); }
  public static Offset<UpdatePlayerScores> EndUpdatePlayerScores(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerScores>(o);
  }
  public static void FinishUpdatePlayerScoresBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerScores> offset) { builder.Finish(offset.Value, "ZUPS"); }
};

}
