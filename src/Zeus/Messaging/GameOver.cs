/*
 * Writes and reads a FlatBuffers table tagged "ZGOV" that reports a match outcome and whether it
 * ended by timeout. Build it with StartGameOver, then AddResult and AddWasTimeOut, then
 * EndGameOver and FinishGameOverBuffer. Readers use GetRootAsGameOver.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class GameOver : Table {
  public static GameOver GetRootAsGameOver(ByteBuffer _bb) { return GetRootAsGameOver(_bb, new GameOver()); }
  public static GameOver GetRootAsGameOver(ByteBuffer _bb, GameOver obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool GameOverBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZGOV"); }
  public GameOver __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Faction1Wins has the value 0, so a missing Result field reads back as Faction1Wins.
  /// </summary>
  public GameOverResult Result { get { int o = __offset(4); return o != 0 ? (GameOverResult)bb.GetSbyte(o + bb_pos) : GameOverResult.Faction1Wins; } }
  /// <summary>
  /// The bool is stored as one byte, and any nonzero byte reads as true.
  /// </summary>
  public bool WasTimeOut { get { int o = __offset(6); return o != 0 ? 0!=bb.Get(o + bb_pos) : (bool)false; } }

  public static void StartGameOver(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// Because the default is 0, a Faction1Wins result is left out of the buffer and recovered
  /// through the reader's default.
  /// </summary>
  public static void AddResult(FlatBufferBuilder builder, GameOverResult result) { builder.AddSbyte(0, (sbyte)result, 0); }
  public static void AddWasTimeOut(FlatBufferBuilder builder, bool wasTimeOut) { builder.AddBool(1, wasTimeOut, false); }
  public static Offset<GameOver> EndGameOver(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<GameOver>(o);
  }
  public static void FinishGameOverBuffer(FlatBufferBuilder builder, Offset<GameOver> offset) { builder.Finish(offset.Value, "ZGOV"); }
};

}
