/*
 * Side tag stored as a signed byte; Unassigned (0) is the default when absent.
 */
namespace Zeus.Messaging
{

public enum Faction : sbyte
{
  Unassigned = 0,
  Player1 = 1,
  Player2 = 2,
};


}
