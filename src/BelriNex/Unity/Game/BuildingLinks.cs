/*
 * Holds prefab, material and sprite references set in the Unity inspector and picks the prefab to
 * use for a building type, level and destination. GetBuildingPrefab asks GetLink for one level's
 * BuildingLink; on first use GetLink builds an id-to-levels map from Share.ConfigCity via Init,
 * which matches each description name to an inspector array. Descriptions with no array get
 * generated placeholder objects from CreateTempBuilding, which caches them by size and level. Shop
 * sprites are searched here first and, in the editor only, in an EditorLinks found in the scene.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class BuildingLinks:MonoBehaviour
    {
        [Header("Наборы островов")]
        public GameObject[] IslandSize2;
        public GameObject[] IslandSize3;
        public GameObject[] IslandSize4;
        public GameObject[] IslandSize5;
        public GameObject IslandAngar;

        [Header("Анимация смерти")]
        public ReplaceMaterial[] DeathIsland;
        public GameObject[] DeathTrees;

        [Header("Островки для перемещения")]
        public GameObject MovingIslandSize2;
        public GameObject MovingIslandSize3;
        public GameObject MovingIslandSize4;
        public GameObject MovingIslandSize5;

        [Header("Островки в инфу")]
        public GameObject InfoIslandSize2;
        public GameObject InfoIslandSize3;
        public GameObject InfoIslandSize4;
        public GameObject InfoIslandSize5;
        public GameObject InfoIslandAngar;

        [Header("Для пока отсутствующих зданий")]
        public Material TempBuildingMaterial;

        [Header("Стройка")]
        public GameObject DefConstraction3;
        public GameObject DefWarConstraction3;
        public GameObject DefConstraction4;
        public GameObject DefWarConstraction4;
        public GameObject DefConstraction5;
        public GameObject DefWarConstraction5;
        public GameObject[] ConstructDoneEffects;

        [Header("Схематические изображения")]
        public GameObject ArrowPrefab;
        public DamageRadius DamageRadiusInner;
        public DamageRadius[] DamageRadiusOuter;
        public GameObject BoostEffect;

        [Header("Префабы зданий по левелам")]
        public BuildingLink[] GoldMine;
        public BuildingLink[] GoldStorage;
        public BuildingLink[] SteamMine;
        public BuildingLink[] SteamStorage;
        public BuildingLink[] Hq;
        public BuildingLink[] Barracks;
        public BuildingLink[] ArmyCamp;
        public BuildingLink[] Laboratory;
        public BuildingLink[] MechanismsFactory;
        public BuildingLink[] SpellFactory;
        public BuildingLink[] BuildersHouse;
        public BuildingLink[] ClanBunker;
        /// <summary>
        /// Returned by GetLink when the level is 0 and the description's SpecialType is ClanBunker,
        /// before the id map is consulted.
        /// </summary>
        public BuildingLink ClanBunkerRuiner;

        public BuildingLink[] TrapBomb;
        public BuildingLink[] TrapBigBomb;
        public BuildingLink[] TrapMomentoMore;
        public BuildingLink[] TrapAir;
        public BuildingLink[] TrapAirDirect;

        public BuildingLink[] TurretCannon;
        public BuildingLink[] TurretSunGun;
        public BuildingLink[] TurretMortir;
        public BuildingLink[] TurretSniper;
        public BuildingLink[] TurretAir;
        public BuildingLink[] TurretTesla;

        public BuildingLink[] Wall;
        public BuildingLink[] Ship;
        public BuildingLink[] PvePlant;

        [Header("Украшательства на базе")]
        public GameObject ObstacleGrave;
        public GameObject ObstacleChest;
        public GameObject ObstacleStump;
        public GameObject ObstacleGeyser;
        public GameObject ObstacleIsland1;
        public GameObject ObstacleIsland2;
        public GameObject ObstacleIsland3;
        public GameObject ObstacleIsland4;
        public GameObject ObstacleIsland5;
        public GameObject ObstacleIsland6;
        public GameObject ObstacleIsland7;
        public GameObject ObstacleRunner;
        public GameObject ObstacleRunner2;
        public GameObject ObstacleRunner3;
        public GameObject ObstacleRunner4;
        public GameObject ObstaclePveIsl1;
        public GameObject ObstaclePveIsl2;
        public GameObject ObstaclePveIsl3;
        public GameObject ObstaclePveIsl4;
        public GameObject ObstaclePveIsl5;
        public GameObject ObstaclePveIsl6;
        public GameObject ObstaclePveIsl7;
        public GameObject ObstaclePveIsl8;
        public GameObject ObstaclePveIsl9;
        public GameObject ObstaclePveIsl10;

        [Header("Картинки для магазина")]
        public BuildingShopSprite[] ShopSprites;

        /// <summary>
        /// Built once by Init on the first GetLink call and never rebuilt, so changes to the config
        /// after that call are not reflected.
        /// </summary>
        private Dictionary<int, BuildingLink[]> _buildingLinksById;
        /// <summary>
        /// Placeholder roots keyed by (size &lt;&lt; 16) | level; for example, size 3 at level 2
        /// gives 196608 + 2 = 196610.
        /// </summary>
        private Dictionary<int, GameObject> _cubes;
        /// <summary>
        /// Cached FindObjectOfType result; if no EditorLinks exists it stays null and the scene
        /// search repeats on the next editor lookup.
        /// </summary>
        private EditorLinks _editorLinks;

        [Serializable]
        public class BuildingLink
        {
            public string Name;
            public GameObject ConstructionPrefab;
            public GameObject HomePrefab;
            public GameObject WarPrefab;
            public GameObject PvePrefab;
        }

        [Serializable]
        public class DamageRadius
        {
            public int Radius;
            public GameObject Prefab;
        }

        [Serializable]
        public class BuildingShopSprite
        {
            public string NameId;
            public Sprite ShopSprite;
        }

        /// <summary>
        /// GetLink runs first for every destination, so a type id absent from the config throws
        /// even for WarConstruction. Fallbacks: Home only logs an error and may return null;
        /// Construction uses the default site for the width; War uses Home; Pve tries War, then
        /// Home. An unhandled enum value reaches the throw at the end.
        /// </summary>
        public GameObject GetBuildingPrefab(BuildingDescription type, int level, BuildingDestination destination)
        {
            var link = GetLink(type, level);
            switch (destination)
            {
                case BuildingDestination.Home:
                    {
                        GameObject ret = link.HomePrefab;
                        if (ret == null)
                        {
                            Debug.LogError("Undefined building home link for " + type + " level=" + level);
                        }

                        return ret;
                    }
                case BuildingDestination.Construction:
                    {
                        GameObject ret = link.ConstructionPrefab;
                        if (ret == null)
                        {
                            // GetDefaultConstruction only knows widths 3, 4 and 5, so a width-2
                            // building with no ConstructionPrefab gets null here.
                            ret = GetDefaultConstruction(type.Width.ToInt(), false);
                        }

                        return ret;
                    }
                case BuildingDestination.War:
                    {
                        GameObject ret = link.WarPrefab;
                        if (ret == null)
                        {
                            Debug.LogWarning("Undefined building war link for " + type + " level=" + level);
                            ret = link.HomePrefab;
                        }

                        return ret;
                    }
                case BuildingDestination.Pve:
                    {
                        GameObject ret = link.PvePrefab;
                        if (ret == null)
                        {
                            // Two-step chain: a level with only a HomePrefab set logs the warning
                            // below and returns HomePrefab; a level with a WarPrefab set returns
                            // it without a warning.
                            ret = link.WarPrefab;
                        }
                        if (ret == null)
                        {
                            Debug.LogWarning("Undefined building pve link for " + type + " level=" + level);
                            ret = link.HomePrefab;
                        }

                        return ret;
                    }
                case BuildingDestination.WarConstruction:
                    {
                        // The per-level ConstructionPrefab is not consulted here; only the width
                        // decides, and widths outside 3..5 give null.
                        return GetDefaultConstruction(type.Width.ToInt(), true);
                    }
            }

            throw new Exception("Undefined BuildingDestination=" + destination);
        }

        /// <summary>
        /// Linear scan in array order, so with duplicate NameId values the first entry wins. silent
        /// suppresses only the warning; the result is still null when nothing matches.
        /// </summary>
        public Sprite GetShopSprite(string nameId, bool silent = false)
        {
            for (int i = 0; i < ShopSprites.Length; i++)
            {
                var ss = ShopSprites[i];
                if (ss.NameId == nameId)
                {
                    return ss.ShopSprite;
                }
            }

            // The EditorLinks fallback is searched only when Share.IsEditor is true; in other
            // builds an id missing from ShopSprites goes straight to the warning.
            if (Share.IsEditor)
            {
                if (_editorLinks == null)
                {
                    _editorLinks = FindObjectOfType<EditorLinks>();
                }

                if (_editorLinks != null && _editorLinks.ShopSprites != null)
                {
                    for (int i = 0; i < _editorLinks.ShopSprites.Length; i++)
                    {
                        var ss = _editorLinks.ShopSprites[i];
                        if (ss.NameId == nameId)
                        {
                            return ss.ShopSprite;
                        }
                    }
                }
            }

            if (!silent)
            {
                Debug.LogWarning("Undefined shop sprite for " + nameId);
            }
            return null;
        }

        /// <summary>
        /// The level is raised to 1 before the lookup, so a clan bunker at level 0 yields the
        /// colliders of its level-1 prefab rather than those of ClanBunkerRuiner. The true argument
        /// makes GetComponentsInChildren include inactive children.
        /// </summary>
        public BoxCollider[] GetBuildingColliders(BuildingDescription type, int level, bool forPve)
        {
            if (level < 1)
            {
                level = 1;
            }
            GameObject go = GetBuildingPrefab(type, level, forPve ? BuildingDestination.Pve : BuildingDestination.Home);
            var ret = go.GetComponentsInChildren<BoxCollider>(true);
            // Unity returns an empty array rather than null when nothing matches, so the Length
            // check is the one that usually triggers the error log.
            if (ret == null || ret.Length == 0)
            {
                Debug.LogError("Undefined BoxCollider at building " + type + " level=" + level + " forPve=" + forPve);
            }
            return ret;
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively. An unknown name logs a warning; an
        /// unknown name or an unassigned field both yield a size-keyed placeholder at level 0,
        /// which has a body and no poles.
        /// </summary>
        public GameObject GetObstaclePrefab(string obstacleName, int size)
        {
            GameObject ret;

            switch (obstacleName)
            {
                case "stump": ret = ObstacleStump; break;
                case "geyser": ret = ObstacleGeyser; break;
                case "island1": ret = ObstacleIsland1; break;
                case "island2": ret = ObstacleIsland2; break;
                case "island3": ret = ObstacleIsland3; break;
                case "island4": ret = ObstacleIsland4; break;
                case "island5": ret = ObstacleIsland5; break;
                case "island6": ret = ObstacleIsland6; break;
                case "island7": ret = ObstacleIsland7; break;
                case "grave": ret = ObstacleGrave; break;
                case "chest": ret = ObstacleChest; break;
                case "runner": ret = ObstacleRunner; break;
                case "runner2": ret = ObstacleRunner2; break;
                case "runner3": ret = ObstacleRunner3; break;
                case "runner4": ret = ObstacleRunner4; break;

                case "pveisland1": ret = ObstaclePveIsl1; break;
                case "pveisland2": ret = ObstaclePveIsl2; break;
                case "pveisland3": ret = ObstaclePveIsl3; break;
                case "pveisland4": ret = ObstaclePveIsl4; break;
                case "pveisland5": ret = ObstaclePveIsl5; break;
                case "pveisland6": ret = ObstaclePveIsl6; break;
                case "pveisland7": ret = ObstaclePveIsl7; break;
                case "pveisland8": ret = ObstaclePveIsl8; break;
                case "pveisland9": ret = ObstaclePveIsl9; break;
                case "pveisland10": ret = ObstaclePveIsl10; break;
                default:
                    {
                        ret = null;
                        Debug.LogWarning("Undefined obstacle name=" + obstacleName);
                        break;
                    }
            }

            // Uses UnityEngine.Object equality, so inspector fields left empty also count as null
            // here.
            if (ret == null)
            {
                // Level 0 never collides in the cache with building placeholders from Init, which
                // always use levels 1 to 10.
                ret = CreateTempBuilding(size, 0);
            }
            return ret;
        }

        private BuildingLink GetLink(BuildingDescription type, int level)
        {
            if (_buildingLinksById == null)
            {
                _buildingLinksById = Init();
            }

            // Checked before the map lookup and before level clamping, which would otherwise turn
            // 0 into 1.
            if (level == 0 && type.SpecialType == SpecialBuilding.ClanBunker)
            {
                return ClanBunkerRuiner;
            }

            BuildingLink[] links;
            // Init adds an entry for every config description, so this throw only fires for a type
            // whose Id is not in Share.ConfigCity.
            if (!_buildingLinksById.TryGetValue(type.Id, out links))
            {
                throw new Exception("Undefined prefabs for building " + type.Name + " id=" + type.Id);
            }
            // For example, level -3 becomes 1, and level 15 on a 10-entry array becomes 10. Init
            // never stores an empty array, so links.Length is at least 1 and links[level - 1]
            // stays in range.
            if (level < 1)
            {
                level = 1;
            }
            if (level > links.Length)
            {
                level = links.Length;
            }
            return links[level - 1];
        }

        /// <summary>
        /// Only widths 3, 4 and 5 have default sites; any other width returns null.
        /// </summary>
        private GameObject GetDefaultConstruction(int size, bool forWar)
        {
            switch (size)
            {
                case 3:
                    return forWar ? DefWarConstraction3 : DefConstraction3;
                case 4:
                    return forWar ? DefWarConstraction4 : DefConstraction4;
                case 5:
                    return forWar ? DefWarConstraction5 : DefConstraction5;
            }

            return null;
        }

        /// <summary>
        /// Builds one entry per description Id, so a duplicate Id in the config makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<int, BuildingLink[]> Init()
        {
            var ret = new Dictionary<int, BuildingLink[]>();

            var config = Share.ConfigCity;

            foreach (var desc in config.Building.Descriptions)
            {
                var links = GetBuildingLinks(desc.Name);
                // An empty inspector array is treated the same as an unknown name.
                if (links == null || links.Length == 0)
                {
                    // The placeholders fill ten levels and set only HomePrefab. Through
                    // GetBuildingPrefab's fallbacks, War and Pve then return the cube, and
                    // Construction uses the default site. Level i + 1 gives each level one more
                    // pole.
                    var tempLinks = new BuildingLink[10];
                    for (int i = 0; i < 10; i++)
                    {
                        tempLinks[i] = new BuildingLink
                        {
                            HomePrefab = CreateTempBuilding(desc.Width.ToInt(), i + 1),
                        };
                    }
                    ret.Add(desc.Id, tempLinks);
                }
                else
                {
                    ret.Add(desc.Id, links);
                }
            }

            return ret;
        }

        /// <summary>
        /// Exact string match. It returns the inspector array itself, which can be empty, and Init
        /// handles that case. An unknown name logs an error and returns null.
        /// </summary>
        private BuildingLink[] GetBuildingLinks(string descriptionName)
        {
            switch (descriptionName)
            {
                case "wall": return Wall;
                case "army_camp": return ArmyCamp;
                case "barracks": return Barracks;
                case "builders_house": return BuildersHouse;
                case "clan_bunker": return ClanBunker;
                case "gold_mine": return GoldMine;
                case "gold_storage": return GoldStorage;
                case "hq": return Hq;
                case "laboratory": return Laboratory;
                case "mechanisms_factory": return MechanismsFactory;
                case "spell_factory": return SpellFactory;
                case "steam_mine": return SteamMine;
                case "steam_storage": return SteamStorage;
                case "t_-_air": return TurretAir;
                case "t_-_cannon": return TurretCannon;
                case "t_-_sungun": return TurretSunGun;
                case "t_-_mortir": return TurretMortir;
                case "t_-_sniper": return TurretSniper;
                case "t_-_tesla": return TurretTesla;
                case "ship": return Ship;
                case "trap_bomb": return TrapBomb;
                case "trap_big_bomb": return TrapBigBomb;
                case "trap_air": return TrapAir;
                case "trap_momento_more": return TrapMomentoMore;
                case "trap_air_direct": return TrapAirDirect;
                case "pve_plant": return PvePlant;
            }
            Debug.LogError("Undefined building description name=" + descriptionName);
            return null;
        }

        /// <summary>
        /// Builds an inactive, hidden root holding a cube body and one pole per level, with at most
        /// nine poles, and caches it. The same size and level always return the same instance.
        /// </summary>
        private GameObject CreateTempBuilding(int size, int level)
        {
            if (_cubes == null)
            {
                _cubes = new Dictionary<int, GameObject>();
            }
            // The key stays unique only while level is below 65536, since the level is packed into
            // the low 16 bits.
            int hash = (size << 16) | level;
            if (!_cubes.ContainsKey(hash))
            {
                GameObject go = new GameObject("BuildingNone_w" + size + "_lvl" + level);
                GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Unity's Destroy is deferred to the end of the frame, so the primitive's collider
                // is still attached until then.
                Destroy(cube.GetComponent<Collider>());
                cube.transform.localPosition = new Vector3(0, 0.3f, 0);
                // For size 3, the body is 2.75 × 0.6 × 2.75 and is centred at height 0.3, so its
                // base sits at 0 and each side leaves an eighth-unit margin inside the footprint.
                cube.transform.localScale = new Vector3(size - 0.25f, 0.6f, size - 0.25f);
                cube.GetComponent<Renderer>().sharedMaterial = TempBuildingMaterial;
                // With worldPositionStays false, the local position and scale set above are kept
                // relative to the root.
                cube.transform.SetParent(go.transform, false);
                // Inset from the edge of the footprint; for size 3, s = 1.5 − 0.4 = 1.1.
                float s = size * 0.5f - 0.4f;
                // Slot order sets which poles appear first: four corners, then the centre, then
                // the four edge midpoints.
                Vector2[] poss = new Vector2[]
                {
                    new Vector2(s,s),
                    new Vector2(-s,-s),
                    new Vector2(s,-s),
                    new Vector2(-s,s),

                    new Vector2(0f,0f),
                    new Vector2(s,0f),
                    new Vector2(-s,0f),
                    new Vector2(0f,s),
                    new Vector2(0f,-s),
                };
                // The loop stops at poss.Length, so levels 9 and 10 both get nine poles, and level
                // 0 gets none.
                for (int i = 0; i < level && i < poss.Length; i++)
                {
                    GameObject pole = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    Destroy(pole.GetComponent<Collider>());
                    pole.GetComponent<Renderer>().sharedMaterial = TempBuildingMaterial;
                    pole.transform.SetParent(go.transform, false);
                    pole.transform.localPosition = new Vector3(poss[i].x, 0.75f, poss[i].y);
                    pole.transform.localScale = new Vector3(0.4f, 0.3f, 0.4f);
                }

                // The root is created directly in the scene, so it is kept inactive and hidden
                // from the Hierarchy window to keep the cached template out of view.
                go.SetActive(false);

                go.hideFlags = HideFlags.HideInHierarchy;

                _cubes[hash] = go;
            }

            return _cubes[hash];
        }
    }
}
