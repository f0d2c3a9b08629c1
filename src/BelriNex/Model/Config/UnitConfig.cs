/*
 * Configuration item holding UnitDescription entries under ConfigItemId.Unit. Kamikadze is the
 * unit id that UnitDescription.IsKamikadzee tests, and Healer has the same value as
 * UnitDescription.HealerId.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
  public class UnitConfig : ConfigItemBase<UnitDescription>
  {
    #region Constructors

    public UnitConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Unit, Sign, new ConfigSerialization<UnitConfig>(ioProvider))
    {
    }

    #endregion

    #region Public members

    public const int Kamikadze = 5;
    public const int Healer = 8;

    #endregion

    #region private members

    const uint Sign = 0x1D0D0005;

    #endregion
  }
}
