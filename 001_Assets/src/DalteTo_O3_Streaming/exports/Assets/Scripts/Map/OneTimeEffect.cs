/*
 * Keeps two fixed HexEffect presets, both point-placed with start 1, distance 1 and size 12. Each
 * getter returns the same shared instance, whose setters are private.
 */
using System.Collections.Generic;

public class OneTimeEffect {
  static readonly Dictionary<string, HexEffect> ONE_TIME_EFFECTS = new Dictionary<string, HexEffect> () {
  {
    "attack",
      new HexEffect (HexEffect.EffectType.Attack,
        HexEffect.PlaceType.Point, 1, 1, 12.0f, HexEffect.PlaceWay.Choice)
  }, {
    "attackExplosionButton",
      new HexEffect (HexEffect.EffectType.Explode,
        HexEffect.PlaceType.Point, 1, 1, 12.0f, HexEffect.PlaceWay.Choice)
  },
};

  public static HexEffect GetAttackEffect () {
    return ONE_TIME_EFFECTS["attack"];
  }

  public static HexEffect GetAttackExplosionEffect () {
    return ONE_TIME_EFFECTS["attackExplosionButton"];
  }
}
