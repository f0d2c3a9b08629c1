/*
 * Value describing the outcome of an attack request, bundling the AttackResult, the Defender, the
 * defender's UserInfo and a Fake flag, all printed by ToString.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public struct AttackReply
    {
        public AttackResult Result;
        public Defender Defender;
        public UserInfo DefenderInfo;
        public bool Fake;

        public override string ToString()
        {
            return string.Format("{{Result: {0}, Defender: {1}, DefenderInfo: {2}, Shielded: {3}}}",
                Result,
                Defender,
                DefenderInfo,
                Fake);
        }
    }
}
