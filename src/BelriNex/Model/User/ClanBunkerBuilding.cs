/*
 * Building whose level description is read as a clan-bunker level, which dispatches to its own
 * visitor overload and carries a Resources value.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
    public class ClanBunkerBuilding : Building {
        public ClanBunkerBuilding() {
        }

        public ClanBunkerLevel ClanBunkerLevelDescription {
            get { return (ClanBunkerLevel)LevelDescription; }
        }

        public override void Accept(IBuildingVisitor visitor) {
            visitor.Visit(this);
        }

        public Resources Resources;
    }
}
