/*
 * Writes and reads a FlatBuffers table tagged "ZPHA" holding a Name string and a Faction. Create
 * the name with the builder's CreateString before StartPlayHeroAnimation. Then add the name and
 * faction, and call EndPlayHeroAnimation and FinishPlayHeroAnimationBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class PlayHeroAnimation : Table {
  public static PlayHeroAnimation GetRootAsPlayHeroAnimation(ByteBuffer _bb) { return GetRootAsPlayHeroAnimation(_bb, new PlayHeroAnimation()); }
  public static PlayHeroAnimation GetRootAsPlayHeroAnimation(ByteBuffer _bb, PlayHeroAnimation obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool PlayHeroAnimationBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZPHA"); }
  public PlayHeroAnimation __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Returns null when no name was added; otherwise each access decodes the stored UTF-8 bytes into
  /// a new string.
  /// </summary>
  public string Name { get { int o = __offset(4); return o != 0 ? __string(o + bb_pos) : null; } }
  public Faction Faction { get { int o = __offset(6); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }

  public static void StartPlayHeroAnimation(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// Stores only a reference to a string that is already in the buffer, so that string must exist
  /// before the table opens.
  /// </summary>
  public static void AddName(FlatBufferBuilder builder, StringOffset nameOffset) { builder.AddOffset(0, nameOffset.Value, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(1, (sbyte)faction, 0); }
  public static Offset<PlayHeroAnimation> EndPlayHeroAnimation(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayHeroAnimation>(o);
  }
  public static void FinishPlayHeroAnimationBuffer(FlatBufferBuilder builder, Offset<PlayHeroAnimation> offset) { builder.Finish(offset.Value, "ZPHA"); }
};

}
