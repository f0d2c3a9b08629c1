/*
 * Tracks a rate-the-app prompt in PlayerPrefs: a rated flag and a postpone counter. The counter
 * picks how long after regTime the next prompt waits.
 */
using System;
using Common.Nexus;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Unity.GameEngine {
  public static class RateMeUtils {
    public static readonly string ItunesId = "YOUR_ITUNES_APP_ID";
    /// <summary>
    /// Indexed by postpone count, so each Postpone lengthens the wait.
    /// </summary>
    private static readonly TimeSpan[] Pauses = new[] {
      TimeSpan.FromMinutes(40),
      TimeSpan.FromDays(2),
      TimeSpan.FromDays(7),
      TimeSpan.FromDays(30),
      TimeSpan.FromDays(360),
      TimeSpan.FromDays(36000)
    };

    public static void DoRate () {
      Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
      // The flag is set as soon as the store link opens, so CanRate turns false regardless of what
      // the user does there.
      PlayerPrefs.SetInt("rateme_rated", 1);
      Debug.LogWarning("do rate!");
    }

    public static bool CanRate () {
      return !Rated();
    }

    public static bool Rated () {
      return 0 != PlayerPrefs.GetInt("rateme_rated", 0);
    }

    public static bool TimeToRate (DateTime regTime) {
      int postodedTimes = PlayerPrefs.GetInt("rateme_postponed", 0);
      // Example: with no postpones the pause is 40 minutes; after one Postpone it is 2 days.
      return DateTime.UtcNow - regTime > Pauses.GetOrLast(postodedTimes);
    }

    public static void Postpone () {
      int postodedTimes = PlayerPrefs.GetInt("rateme_postponed", 0) + 1;
      Debug.LogWarningFormat("postpone rate {0}", postodedTimes);
      PlayerPrefs.SetInt("rateme_postponed", postodedTimes);
    }
  }
}
