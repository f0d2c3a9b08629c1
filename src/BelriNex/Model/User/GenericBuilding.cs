/*
 * Building with empty visitor dispatch whose fill always reads Empty; assigning Fill throws
 * NotSupportedException.
 */
using System;

namespace BelriNex.Model.User {
    public class GenericBuilding : Building {
        public GenericBuilding() {
        }

        public override BuildingFill Fill {
            get {
                return BuildingFill.Empty;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public override void Accept(IBuildingVisitor visitor) {
        }
    }
}
