/*
 * Exposes a scene's navigation map, the mass centre of its buildings, whether Tesla is visible at
 * start, and its root GameObject.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes
{
    public interface IUserScene
    {
        CityNavigationMap NavigationMap { get; }
        FVector BuildingsMassCenter();
        bool TeslaVisibleOnStart();
        GameObject Root { get; }
    }
}
