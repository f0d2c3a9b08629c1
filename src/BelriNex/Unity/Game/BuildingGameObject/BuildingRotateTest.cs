/*
 * Declares an empty MonoBehaviour with no fields or methods to run.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingRotateTest : MonoBehaviour
    {
    }
}
