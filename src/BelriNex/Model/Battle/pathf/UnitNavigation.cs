using System.Collections.Generic;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle.pathf
{
    /// <summary>
    /// The battle's navigators, one per unit description, shared by all units of that kind.
    /// </summary>
    public class UnitNavigation
    {
        private readonly Battle _battle;
        private readonly Dictionary<int, UnitNavigatorBase> _navigators = new Dictionary<int, UnitNavigatorBase>();
        private IUnitNavigator _last;

        public UnitNavigation(Battle battle)
        {
            _battle = battle;
        }

        /// <summary>
        /// The map may still be invalid; users rebuild it before searching.
        /// </summary>
        public UnitNavigatorBase Navigator(UnitDescription desc)
        {
            return Navigator(desc, true, false);
        }

        /// <summary>
        /// Without create, an unknown kind gives null. With update, an invalid map is rebuilt at
        /// once, so it can be read straight away.
        /// </summary>
        public UnitNavigatorBase Navigator(UnitDescription desc, bool create, bool update)
        {
            UnitNavigatorBase nav;
            if (!_navigators.TryGetValue(desc.Id, out nav))
            {
                if (!create)
                    return null;
                nav = new UnitNavigatorBase(_battle, desc);
                _navigators.Add(desc.Id, nav);
            }
            if (update && nav.Invalid)
                nav.UpdateOnRemove();
            _last = nav;
            return nav;
        }

        /// <summary>
        /// Every map is rebuilt before its next use.
        /// </summary>
        public void Invalidate()
        {
            foreach (var nav in _navigators.Values)
                nav.Invalid = true;
        }

        public void Update(List<BattleObject> removed)
        {
            List<BattleBuilding> buildings = null;
            foreach (var o in removed)
            {
                var b = o as BattleBuilding;
                if (b == null)
                    continue;
                if (buildings == null)
                    buildings = new List<BattleBuilding>();
                buildings.Add(b);
            }
            if (buildings == null)
                return;
            foreach (var nav in _navigators.Values)
                nav.UpdateOnRemove(buildings);
        }

        /// <summary>
        /// The navigator handed out last, or null.
        /// </summary>
        public IUnitNavigator DebugNavigator()
        {
            return _last;
        }
    }
}
