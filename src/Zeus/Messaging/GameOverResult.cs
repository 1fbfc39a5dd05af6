/*
 * Match outcome as a signed byte; MessageConversion casts to and from the simulation's state by
 * value.
 */
namespace Zeus.Messaging
{

public enum GameOverResult : sbyte
{
  Faction1Wins = 0,
  Faction2Wins = 1,
  Draw = 2,
  ForcedByServer = 3,
  StillRunning = 4,
};


}
