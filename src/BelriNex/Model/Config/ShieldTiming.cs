/*
 * Pairs a Destroyed count with a shield Duration; ToString prints both in braces.
 */
using System;

namespace BelriNex.Model.Config {
    public struct ShieldTiming
    {
        public int Destroyed;
        public TimeSpan Duration;

        public override string ToString() {
      return String.Format("{{Destroyed: {0}, Duration: {1}}}", Destroyed, Duration);
    }
    }
}
