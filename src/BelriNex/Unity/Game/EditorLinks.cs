using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Editor-only scene links: shop sprites of buildings that the build's own list lacks.
    /// </summary>
    public class EditorLinks : MonoBehaviour
    {
        public BuildingLinks.BuildingShopSprite[] ShopSprites;
    }
}
