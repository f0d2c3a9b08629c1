/*
 * Data of one unit level: shooting parameters, hit points, PvePower, PveResurrect and the Cost
 * that IWeaponLevel requires.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public class UnitLevel : IWeaponLevel
  {
    #region public members

    public ShooterDescription ShooterDesc;
    public int HitPoints;
    public int PvePower;
    public int PveResurrect;

    public Cost Cost { get; set; }

    #endregion
  }
}
