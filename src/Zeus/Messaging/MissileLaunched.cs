/*
 * Writes and reads a FlatBuffers table tagged "ZMLA" that describes a missile: a ViewPrefab
 * string, combatant and target ids, a Faction, and launch and impact times as floats. Create the
 * string first, because no string can be written while a table is open. Then call
 * StartMissileLaunched, the Adds, EndMissileLaunched and FinishMissileLaunchedBuffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class MissileLaunched : Table {
  public static MissileLaunched GetRootAsMissileLaunched(ByteBuffer _bb) { return GetRootAsMissileLaunched(_bb, new MissileLaunched()); }
  public static MissileLaunched GetRootAsMissileLaunched(ByteBuffer _bb, MissileLaunched obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool MissileLaunchedBufferHasIdentifier(ByteBuffer _bb) { return __has_identifier(_bb, "ZMLA"); }
  public MissileLaunched __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Returns null when no string was added; otherwise it decodes the stored UTF-8 bytes into a new
  /// string on each access.
  /// </summary>
  public string ViewPrefab { get { int o = __offset(4); return o != 0 ? __string(o + bb_pos) : null; } }
  public int CombatantId { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public Faction Faction { get { int o = __offset(8); return o != 0 ? (Faction)bb.GetSbyte(o + bb_pos) : Faction.Unassigned; } }
  /// <summary>
  /// Stored as a 4-byte float in slot 3; a missing value reads as 0.0f.
  /// </summary>
  public float ImpactMillis { get { int o = __offset(10); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }
  public int TargetId { get { int o = __offset(12); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public float LaunchMillis { get { int o = __offset(14); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }

  /// <summary>
  /// StartObject(6) reserves six slots, 0 through 5, for the six Add methods.
  /// </summary>
  public static void StartMissileLaunched(FlatBufferBuilder builder) { builder.StartObject(6); }
  /// <summary>
  /// The offset must come from the builder's CreateString, called before StartMissileLaunched.
  /// </summary>
  public static void AddViewPrefab(FlatBufferBuilder builder, StringOffset viewPrefabOffset) { builder.AddOffset(0, viewPrefabOffset.Value, 0); }
  public static void AddCombatantId(FlatBufferBuilder builder, int combatantId) { builder.AddInt(1, combatantId, 0); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(2, (sbyte)faction, 0); }
  public static void AddImpactMillis(FlatBufferBuilder builder, float impactMillis) { builder.AddFloat(3, impactMillis, 0.0f); }
  public static void AddTargetId(FlatBufferBuilder builder, int targetId) { builder.AddInt(4, targetId, 0); }
  public static void AddLaunchMillis(FlatBufferBuilder builder, float launchMillis) { builder.AddFloat(5, launchMillis, 0.0f); }
  public static Offset<MissileLaunched> EndMissileLaunched(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MissileLaunched>(o);
  }
  public static void FinishMissileLaunchedBuffer(FlatBufferBuilder builder, Offset<MissileLaunched> offset) { builder.Finish(offset.Value, "ZMLA"); }
};

}
