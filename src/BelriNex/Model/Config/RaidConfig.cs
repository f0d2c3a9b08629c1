/*
 * Raid configuration tables with two lookups: AttackCost picks a cost by hqLevel, and FindLeague
 * maps a rating to a league index by binary search over Leagues.
 */
using System;
using System.Collections;
using Common.Nexus;

namespace BelriNex.Model.Config
{
  public class RaidConfig : ConfigItem
  {
    #region Constructors

    public RaidConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
      base(logFactory, ConfigItemId.Raid, Sign, new ConfigSerialization<RaidConfig>(ioProvider))
    {
    }

    #endregion

    #region Public members

    /// <summary>
    /// Levels past the end of AttackCosts reuse its last entry; with five entries, hqLevel 7 reads
    /// index 4.
    /// </summary>
    public BelriNex.Model.Types.Cost AttackCost(int hqLevel)
    {
      return AttackCosts[Math.Min(hqLevel, AttackCosts.Length - 1)];
    }

    /// <summary>
    /// Leagues must be sorted by ascending Max. The result is the first league whose Max is at
    /// least the rating, or Leagues.Length when the rating exceeds every Max. With Maxes 100, 500
    /// and 1000, rating 300 gives 1, rating 500 gives 1 and rating 2000 gives 3.
    /// </summary>
    public int FindLeague(int rating)
    {
      var i = Array.BinarySearch(Leagues, rating, CompareLeague);
      return i >= 0 ? i : ~i;
    }

    #endregion

    #region Nested Types

    private class LeagueComparer : IComparer
    {
      #region ICompare members

      /// <summary>
      /// Array.BinarySearch passes the array element as x and the searched rating as y, which is
      /// why the two casts differ.
      /// </summary>
      public int Compare(object x, object y)
      {
        var l = (LeagueInfo) x;
        var r = (int) y;
        return l.Max.CompareTo(r);
      }

      #endregion
    }

    #endregion

    #region private members

    public LootCap[] LootCaps;
    public int MineLootCap;
    public BelriNex.Model.Types.Cost[] AttackCosts;
    public ShieldTiming[] ShieldTimings;
    public int LootMultiplierBase;
    public int[] LootMultipliers;
    public LeagueInfo[] Leagues;

    public RatingGain RatingGain;
    public float RevengeMultiplier;

    public const uint Sign = 0x48B30006;
    private static readonly LeagueComparer CompareLeague = new LeagueComparer();

    #endregion
  }
}
