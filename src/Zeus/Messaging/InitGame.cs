/*
 * Writes and reads a FlatBuffers table tagged "ZING" with a single int, RemainingSeconds. Build it
 * either with CreateInitGame or with the Start/Add/End sequence, then FinishInitGameBuffer.
 * Readers use GetRootAsInitGame.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class InitGame : Table {
  public static InitGame GetRootAsInitGame(ByteBuffer _bb) { return GetRootAsInitGame(_bb, new InitGame()); }
  public static InitGame GetRootAsInitGame(ByteBuffer _bb, InitGame obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool InitGameBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZING"); }
  public InitGame __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int RemainingSeconds { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// Opens, fills and closes the table in one call and returns its offset, which is then ready for
  /// FinishInitGameBuffer.
  /// </summary>
  public static Offset<InitGame> CreateInitGame(FlatBufferBuilder builder,
      int remainingSeconds = 0) {
    builder.StartObject(1);
    InitGame.AddRemainingSeconds(builder, remainingSeconds);
    return InitGame.EndInitGame(builder);
  }

  public static void StartInitGame(FlatBufferBuilder builder) { builder.StartObject(1); }
  /// <summary>
  /// Zero seconds is skipped as the default and reads back as 0.
  /// </summary>
  public static void AddRemainingSeconds(FlatBufferBuilder builder, int remainingSeconds) { builder.AddInt(0, remainingSeconds, 0); }
  public static Offset<InitGame> EndInitGame(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<InitGame>(o);
  }
  public static void FinishInitGameBuffer(FlatBufferBuilder builder, Offset<InitGame> offset) { builder.Finish(offset.Value, "ZING"); }
};

}
