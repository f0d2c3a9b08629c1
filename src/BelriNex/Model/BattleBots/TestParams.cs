using System;

namespace BelriNex.Model.BattleBots
{
    /// <summary>
    /// Test runs of a bot: with UseIt the bot's random numbers start from RandomSeed, so a run
    /// repeats.
    /// </summary>
    [Serializable]
    public class TestParams
    {
        public bool UseIt;
        public int RandomSeed;
    }
}
