/*
 * Bonus kinds, stored as one signed byte in BonusUpdate messages.
 */
namespace Zeus.Messaging
{

public enum BonusType : sbyte
{
  Damage = 0,
  MoveSpeed = 1,
};


}
