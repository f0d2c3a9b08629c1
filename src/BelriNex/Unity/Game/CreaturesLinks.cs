using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Prefabs of the small life on a base: the walking people and the birds.
    /// </summary>
    public class CreaturesLinks : MonoBehaviour
    {
        public GameObject HumanPrefab;
        public GameObject BirdPrefab;

        public GameObject GetHumanPrefab()
        {
            return HumanPrefab;
        }

        public GameObject GetBirdPrefab()
        {
            return BirdPrefab;
        }
    }
}
