/*
 * Stores research levels per weapon type, with one dictionary from research id to level array for
 * each WeaponType value. The constructor gives every type an empty dictionary. Data reads and
 * replaces the dictionaries in enum order, Set replaces one type's dictionary, and Get looks up a
 * single level.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;
using Pair = System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.IList<BelriNex.Model.Config.ResearchInfo>>;

namespace BelriNex.Model.Config
{
  public class ResearchConfig : ConfigItem
  {
    #region Constructors

    public ResearchConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Research, Sign, new ConfigSerialization<ResearchConfig>(ioProvider))
    {
      foreach (var type in Types)
        _data[(int) type] = new Dictionary<int, ResearchInfo[]>();
    }

    #endregion

    #region Public members

    public IEnumerable<IDictionary<int, ResearchInfo[]>> Data
    {
      get
      {
        foreach (var type in Types)
          yield return _data[(int) type];
      }
      // Items are taken in the order of Types. A shorter sequence leaves the remaining types
      // unchanged, and extra items are ignored.
      set
      {
        var e = value.GetEnumerator();
        foreach (var type in Types)
        {
          if (e.MoveNext()) _data[(int) type] = e.Current;
          else break;
        }
      }
    }

    /// <summary>
    /// Index 0 of a level array is never returned, so valid levels run from 1 to Length - 1. An
    /// unknown id or a level outside that range yields a default ResearchInfo, whose Valid is
    /// false.
    /// </summary>
    public ResearchInfo Get(WeaponType type, int id, int level)
    {
      var list = _data[(int) type];
      ResearchInfo[] levels;
      if (list.TryGetValue(id, out levels) && level >= 1 && level < levels.Length)
        return levels[level];

      return new ResearchInfo();
    }

    /// <summary>
    /// Each list is copied to an array, and a repeated key keeps its last list.
    /// </summary>
    public void Set(WeaponType type, IEnumerable<Pair> info)
    {
      var res = new Dictionary<int, ResearchInfo[]>();
      foreach (var pair in info)
        res[pair.Key] = pair.Value.ToArray();

      _data[(int) type] = res;
    }

    #endregion

    #region private members

    const uint Sign = 0xEC970005;
    private readonly IDictionary<int, ResearchInfo[]>[] _data = new IDictionary<int, ResearchInfo[]>[EnumUtils.MapSize<WeaponType>()];

    private static readonly WeaponType[] Types = EnumUtils.Values<WeaponType>().ToArray();

    #endregion
  }
}
