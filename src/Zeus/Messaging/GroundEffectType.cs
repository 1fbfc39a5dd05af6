namespace Zeus.Messaging
{

public enum GroundEffectType : sbyte
{
  FireArrows = 0,
  PoisonArea = 1,
  HealSpell = 2,
  BoostSpell = 3,
};


}
