/*
 * A visitor that decides whether a map cell's content should still show. After a Visit call,
 * Result holds the content, or null when it is spent or its condition fails. Bind must supply the
 * map first, because the fight, treasure, work and NPC checks read its state.
 */
using System;
using BelriNex.Model.Config;

namespace BelriNex.Model.Pve
{
    internal class CellContentChecker : ICellContentVisitor
    {
        private PveMap _map; 

        public CellContentChecker() { }

        public ICellContent Result { get; private set; }

        public void Visit(PveCampaign campaign)
        {
            Result = campaign;
        }

        public void Visit(PveFight fight)
        {
            // A fight that is already defeated is hidden.
            Result = _map.Defeated(fight.Id) ? null : fight;
        }

        public void Visit(PveMine mine)
        {
            Result = mine;
        }

        public void Visit(PveTreasure treasure)
        {
            // A treasure that has already been picked is hidden.
            Result = _map.Picked(treasure.Id) ? null : treasure;
        }

        public void Visit(PveWork work)
        {
            // Because && binds tighter than ||, work is hidden either when it has been done before
            // and has a zero recharge, or when it has a condition that evaluates false against the
            // map's quests.
            Result = _map.LastWork.ContainsKey(work.Id) &&
                     work.Recharge == TimeSpan.Zero || 
                     work.Condition != null && !work.Condition.Invoke(null, _map.Quests, false) 
                        ? null
                        : work;
        }

        public void Visit(PveNpc npc)
        {
            // An NPC with no condition always shows.
            Result = npc.Condition == null || npc.Condition.Invoke(null, _map.Quests, false)? npc : null;
        }

        public void Bind(PveMap map)
        {
            _map = map;
        }
    }
}
