/*
 * Configuration item holding SpellDescription entries, registered under ConfigItemId.Spell with
 * its own signature constant and serialized through ConfigSerialization.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public class SpellConfig : ConfigItemBase<SpellDescription>
  {
    #region Constructors

    public SpellConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Spell, Sign, new ConfigSerialization<SpellConfig>(ioProvider))
    {
    }

    #endregion

    #region private members

    const uint Sign = 0xA44E0004;

    #endregion
  }
}
