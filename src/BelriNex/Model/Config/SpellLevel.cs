/*
 * Data of one spell level; the Cost property also satisfies IWeaponLevel.
 */
using System;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public class SpellLevel : IWeaponLevel
  {
    #region public members

    public int Damage;
    public TimeSpan Duration;
    public int Effect;

    public Cost Cost { get; set; }

    #endregion
  }
}
