/*
 * Interface for a unit placed in a camp: it reads its description id and camp, gets and sets its
 * camp-local Vector3 position, and is told when the camp model moves.
 */
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public interface IUnitAtHome
    {
        int DescriptionId { get; }
        CampBuilding Camp { get; }
        Vector3 CampLocalPosition { get; set; }
        /// <summary>
        /// Write-only property, so callers can set it but cannot read it back.
        /// </summary>
        bool CampUnderConstraction { set; }

        void SetPosition(CampBuilding camp, Vector3 localPos, bool inst);
        void Camp3DModelPositionChanged();
    }
}
