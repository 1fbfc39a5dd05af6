/*
 * FlatBuffers table for a drawn card: a card id, a level and a faction. Build it with
 * CreateDrawCard, or with StartDrawCard, the Add calls and EndDrawCard, then FinishDrawCardBuffer.
 * Read it with GetRootAsDrawCard.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class DrawCard : Table {
  public static DrawCard GetRootAsDrawCard(ByteBuffer _bb) { return GetRootAsDrawCard(_bb, new DrawCard()); }
  public static DrawCard GetRootAsDrawCard(ByteBuffer _bb, DrawCard obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool DrawCardBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZDRC"); }
  public DrawCard __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int CardId { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Level { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// The faction is one signed byte cast back to Faction; when absent, it reads as
  /// Faction.Unassigned.
  /// </summary>
  public Faction Faction { get { int o = __offset(8); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }

  public static Offset<DrawCard> CreateDrawCard(FlatBufferBuilder builder,
      int cardId = 0,
      int level = 0,
      Faction faction = Faction.Unassigned) {
    builder.StartObject(3);
    // Faction is added first here and the two ints after, but slot numbers 0, 1 and 2 still map
    // CardId, Level and Faction to vtable offsets 4, 6 and 8.
    DrawCard.AddFaction(builder, faction);
    DrawCard.AddLevel(builder, level);
    DrawCard.AddCardId(builder, cardId);
    return DrawCard.EndDrawCard(builder);
  }

  public static void StartDrawCard(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddCardId(FlatBufferBuilder builder, int cardId) { builder.AddInt(0, cardId, 0); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(1, level, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(2, (sbyte)faction, 0); }
  public static Offset<DrawCard> EndDrawCard(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<DrawCard>(o);
  }
  public static void FinishDrawCardBuffer(FlatBufferBuilder builder, Offset<DrawCard> offset) { builder.Finish(offset.Value, "ZDRC"); }
};

}
