/*
 * Collision settings read by JsonData.FromJson; any key missing from the JSON takes the
 * attribute's default string, parsed as the property's type.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation {
  /// <summary>
  /// The solid body a unit collides with.
  /// </summary>
  public class SolidBodyData : JsonData {
    /// <summary>
    /// ReadValue parses this text with Enum.Parse, so it must exactly match a CollisionLayer member
    /// name.
    /// </summary>
    [ShowUnityProperty("collisionLayer", "None")]
    public CollisionResolver.CollisionLayer CollisionLayer { get; protected set; }

    [ShowUnityProperty("isImmovable", "false")]
    public bool IsImmovable { get; protected set; }

    [ShowUnityProperty("mass", "1")]
    public float Mass { get; protected set; }
  }
}
