/*
 * Lists the projectile kinds a targeted spell can use, each stored as one signed byte.
 */
namespace Zeus.Messaging
{

public enum SpellProjectileType : sbyte
{
  Fireball = 0,
  FireArrows = 1,
  SmartBomb = 2,
  Payload = 3,
  AssassinPayload = 4,
  Boomerang = 5,
};


}
