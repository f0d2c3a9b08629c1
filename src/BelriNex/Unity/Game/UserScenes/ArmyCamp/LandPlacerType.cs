/*
 * Internal enum of two placer modes, where Wide is the default.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal enum LandPlacerType
    {
        Wide,
        Tight,
    }
}
