/*
 * Three integer rating-gain settings; ToString prints them as {Damage: d, Hq: h, Rating: r}.
 */
using System;

namespace BelriNex.Model.Config {
    public struct RatingGain
    {
        public int Damage;
        public int Hq;
        public int Rating;
        public override String ToString() { return String.Format("{{Damage: {0}, Hq: {1}, Rating: {2}}}", Damage, Hq, Rating); }
    }
}
