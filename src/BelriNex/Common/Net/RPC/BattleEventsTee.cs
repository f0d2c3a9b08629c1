/*
 * Fans each IBattleEvents call out to two implementations, calling the first and then the second
 * with the same arguments.
 */
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleEventsTee: IBattleEvents
    {
        private IBattleEvents _pipe1;
        private IBattleEvents _pipe2;

        public BattleEventsTee(IBattleEvents pipe1, IBattleEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static BattleEventsTee Instantiate(IBattleEvents pipe1, IBattleEvents pipe2)
        {
            return new BattleEventsTee(pipe1, pipe2);
        }
        
        public void Victim(int requestId, ObjectId id, uint hash, Attacker attacker, Defender defender, UserInfo defenderInfo, ClanInfo defenderClan, bool pve)
        {
            // The second pipe is called only after the first returns. If the first throws, the
            // exception propagates and the second never sees the event.
            _pipe1.Victim(requestId, id, hash, attacker, defender, defenderInfo, defenderClan, pve);
            // Both pipes receive the same object references, so changes one pipe makes to
            // attacker, defender or the info objects are visible to the other.
            _pipe2.Victim(requestId, id, hash, attacker, defender, defenderInfo, defenderClan, pve);
        }
        
        public void AttackFailed(int requestId, AttackResult result)
        {
            // Same order for this event: pipe1 first, pipe2 only if pipe1 did not throw.
            _pipe1.AttackFailed(requestId, result);
            _pipe2.AttackFailed(requestId, result);
        }
        
    } // class BattleEventsTee
    
} // namespace BelriNex.Common.Net.RPC
