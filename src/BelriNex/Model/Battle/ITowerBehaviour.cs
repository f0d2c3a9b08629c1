/*
 * Adds to targeting behaviour a way to subscribe and unsubscribe prepare-to-attack handlers.
 */
using System;

namespace BelriNex.Model.Battle
{
    public interface ITowerBehaviour : ITargetingBehaviour
    {
        void AddEventOnPrepareToAttack(Action<int, LiveBattleObject> action);
        void RemoveEventOnPrepareToAttack(Action<int, LiveBattleObject> action);
    }
}
