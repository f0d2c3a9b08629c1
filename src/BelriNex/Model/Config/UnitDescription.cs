/*
 * Unit entry with per-level UnitLevel data, also exposed as an IWeaponDescription. The
 * classification helpers test either specific unit ids or the ReceiveDamageBits flags. Setting
 * ModelRange keeps two squared ranges in step.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public class UnitDescription : DescriptionWithLevels<UnitLevel>, IWeaponDescription {
    #region constants

    public const int HealerId = 8;

    #endregion

  #region public members

  public FInt ModelSpeed;
  public int PrimaryTarget;
  public FInt PrimaryTargetDamageMuliplier;
  public DamageBits ReceiveDamageBits;
  public bool ShootThroughWalls;

  private FInt _modelRange;

  #endregion

  #region properties

  int IWeaponDescription.Id { get { return Id; } }

  string IWeaponDescription.Name { get { return Name; } }

  public WeaponType Type { get { return WeaponType.Unit; } }

  public int Weight { get; set; }

  public TimeSpan ProduceTime { get; set; }

  public FInt ModelRange
  {
    get { return _modelRange; }

    // The squares are computed only here, so assigning ModelRange is the only way to update them.
    // A raw value of 1000 gives ModelSRange256 1000000.
    set
    {
      _modelRange = value;
      ModelSRange = value * value;
      ModelSRange256 = value.RawValue * value.RawValue;
    }
  }

  public int Producer { get; set; }

  public int ProducerLevel { get; set; }

  /// <summary>
  /// False only when PrimaryTarget is 112.
  /// </summary>
  public bool HasSpecificTarget { get { return PrimaryTarget != 112; } }

  public FInt ModelSRange { get; private set; }

  public int ModelSRange256 { get; private set; }

  #endregion

  #region Public members

  public IWeaponLevel WeaponLevel(int level)
  {
    return Level(level);
  }

  public override UnitLevel CreateLevel()
  {
    return new UnitLevel();
  }

  /// <summary>
  /// IsAir and IsGround test differently. IsAir needs the Ground bit clear, while IsGround needs
  /// the Ground bit alone, so Ground plus another bit counts as neither.
  /// </summary>
  public bool IsAir()
  {
    return (ReceiveDamageBits & DamageBits.Ground) == 0;
  }

  public bool IsKamikadzee()
  {
    return Id == UnitConfig.Kamikadze;
  }

  public bool IsHealer()
  {
    return Id == HealerId;
  }

  public bool IsThief()
  {
    return Id == 4;
  }

  public bool IsMelee()
  {
    return Id == 1 || Id == 3;
  }

  public bool IsHeavy()
  {
    return Id == 3;
  }

  public bool IsGround()
  {
    return ReceiveDamageBits == DamageBits.Ground;
  }

  int IWeaponDescription.MaxLevel { get { return MaxLevel; } }

  #endregion
    }
}
