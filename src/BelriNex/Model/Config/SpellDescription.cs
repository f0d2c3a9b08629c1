/*
 * Spell entry with per-level SpellLevel data that also serves as an IWeaponDescription. The
 * explicit interface members forward Id, Name and MaxLevel to the base description. Type is always
 * Spell, Weight is fixed at 1, and WeaponLevel returns the same level object as Level.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public class SpellDescription : DescriptionWithLevels<SpellLevel>, IWeaponDescription
  {
    #region properties

    int IWeaponDescription.Id
    {
      get { return Id; }
    }

    string IWeaponDescription.Name
    {
      get { return Name; }
    }

    public WeaponType Type
    {
      get { return WeaponType.Spell; }
    }

    public int Producer { get; set; }

    public int ProducerLevel { get; set; }

    public TimeSpan ProduceTime { get; set; }

    public FInt Radius;
    public DamageBits DamageBits;

    public int HitTime;

    #endregion

    #region Public members

    public override SpellLevel CreateLevel()
    {
      return new SpellLevel();
    }

    public int Weight
    {
      get { return 1; }
    }

    public IWeaponLevel WeaponLevel(int level)
    {
      return Level(level);
    }

    int IWeaponDescription.MaxLevel
    {
      get { return MaxLevel; }
    }

    #endregion
  }
}
