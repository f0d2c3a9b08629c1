using System;
using System.Collections.Generic;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Inspector references that Main gets from the "Config" object. Child link components are
    /// looked up on first access and then cached.
    /// </summary>
    public class PrefabLinks : MonoBehaviour
    {
        [Header("Камера и все важное")]
        public GameObject MainScenePrefab;

        [Header("Камера для моделей в инфе")]
        public GameObject UiModelCamera;

        [Header("Отображение фона для UI")]
        public GameObject UiBackgroundPrefab;

        [Header("Отображение фона для UI через 3D Quad")]
        public GameObject UiBackground3DPrefab;

        /// <summary> A labelled quad, one cell of the debug city map. </summary>
        public GameObject DebugCell;

        /// <summary>
        /// Looked up by prefab name in GetUiLayerPrefabByName, so the names must be unique.
        /// </summary>
        [Header("Префабы слоев для UI")]
        public GameObject[] UiLayerPrefabs;

        [Header("Иконки для UI")]
        public GameObject UnitHitPointsBarPrefab;
        public GameObject BuildingHitPointsBarPrefab;
        public GameObject UnitTargetIconPrefab;
        public GameObject UiCollectGoldIconPrefab;
        public GameObject UiCollectSteamIconPrefab;
        public GameObject UiBuildProgressbarPrefab;
        public GameObject UiCrowdedPrefab;
        public GameObject UiBarraksTimerPrefab;
        public GameObject UiSpellTimerPrefab;
        public GameObject UiLaboratoryTimerPrefab;
        public GameObject UiShipTimerPrefab;
        public GameObject UiSelectedBuildingNamePrefab;
        public GameObject UiAddResources;
        /// <summary>
        /// Indexed by (int)ResourceId, so the order must follow the ResourceId values.
        /// </summary>
        public Sprite[] UiResourceSprite;
        public Sprite[] UiProduceActionSprite;
        public Sprite[] LeagueIcons;
        public Sprite[] LeagueRanks;
        public Sprite[] SmallStars;
        public Sprite[] BigStars;

        public Sprite HPIcon;
        public Sprite DamageIcon;
        public Sprite DamageRangeIcon;
        public Sprite GoldMineIcon;
        public Sprite GoldStoreIcon;
        public Sprite SteamMineIcon;
        public Sprite SteamStoreIcon;
        public Sprite UnitsIcon;
        public Sprite HoldIcon;
        public Sprite UnitsQueueIcon;
        public Sprite SpellsIcon;
        public Sprite SpellsQueueIcon;

        public Sprite ShopCategoryArmy;
        public Sprite ShopCategoryDecoration;
        public Sprite ShopCategoryDefence;
        public Sprite ShopCategoryResources;
        public Sprite ShopCategoryShield;
        public Sprite ShopCategoryTreasure;

        [Header("UI иконки соц. сетей")]
        public Sprite SocnetVkIcon;
        public Sprite SocnetMailruIcon;
        public Sprite SocnetOdnoklassnikiIcon;
        public Sprite SocnetFacebookIcon;

        /// <summary>
        /// Lazy caches. A null result is not cached, so the lookup is repeated on the next access.
        /// </summary>
        private BuildingLinks _buildings;
        private CreaturesLinks _creatures;
        private QuestLinks _quests;
        private PrefabBattleLinks _prefabBattleLinks;
        private UnitLinks _unitLinks;
        private PveLinks _pveLinks;
        private AudioLinks _audioLinks;
        private FontsLinks _fontsLinks;
        private Dictionary<string, GameObject> _uiLayersHash;

        [Header("Материалы UI")]
        public Material GSMaterial;
        public Material SepiaMaterial;

        [Header("Элементы UI")]
        public GameObject UnitPanelWithHeaderPrefab;
        public GameObject UnitEmpyPlace;
        public GameObject UnitProductionPanelPrefab;
        public GameObject GeneralUserLabelPrefab;
        public GameObject BuildingIconPanelPrefab;
        public Sprite ActiveTab;
        public Sprite InactiveTab;
        public Sprite[] UnitPanel;
        public Sprite[] SpellPanel;
        public Sprite[] WeaponPanelSeparator;

        [Header("Сеточка под зданиями")]
        public Material GridHomeEmpty;
        public Material GridHomeSelected;
        public Material GridHomeError;
        public Material GridHomeBorder;
        public Material GridHomeObastacleBorder;
        public Material GridEnemyEmpty;
        public Material GridEnemyBorder;

        [Header("Эффекты")]
        public GameObject GoldCollectingPrefab;
        public GameObject SteamCollectingPrefab;
        public GameObject GemsCollectingPrefab;
        public GameObject BattleCompleteEffectPrefab;
        public GameObject AchievementGemsCollectingPrefab;

        [Header("Обучение")]
        public GameObject TutorialArrowPrefab;
        public GameObject TutorialUnitSpawnPrefab;
        public GameObject TutorialUnitMultySpawnPrefab;
        public GameObject TutorialEnemyTransporterShip;

        /// <summary>
        /// GetComponentInChildren also checks this object itself.
        /// </summary>
        public BuildingLinks Buildings
        {
            get
            {
                if (_buildings == null)
                    _buildings = GetComponentInChildren<BuildingLinks>();
                return _buildings;
            }
        }

        public CreaturesLinks Creatures
        {
            get
            {
                if (_creatures == null)
                    _creatures = GetComponentInChildren<CreaturesLinks>();
                return _creatures;
            }
        }

        public QuestLinks Quests
        {
            get
            {
                if (_quests == null)
                    _quests = GetComponentInChildren<QuestLinks>();
                return _quests;
            }
        }

        public PrefabBattleLinks BattleEffects
        {
            get
            {
                if (_prefabBattleLinks == null)
                    _prefabBattleLinks = GetComponentInChildren<PrefabBattleLinks>();
                return _prefabBattleLinks;
            }
        }

        public UnitLinks UnitLinks
        {
            get
            {
                if (_unitLinks == null)
                    _unitLinks = GetComponentInChildren<UnitLinks>();
                return _unitLinks;
            }
        }

        /// <summary>
        /// When no child has PveLinks, falls back to a scene-wide search for an active PveLinks.
        /// </summary>
        public PveLinks PveLinks
        {
            get
            {
                if (_pveLinks == null)
                {
                    _pveLinks = GetComponentInChildren<PveLinks>();
                    if (_pveLinks == null) _pveLinks = FindObjectOfType<PveLinks>();
                }
                return _pveLinks;
            }
        }

        public AudioLinks AudioLinks
        {
            get
            {
                if (_audioLinks == null)
                    _audioLinks = GetComponentInChildren<AudioLinks>();
                return _audioLinks;
            }
        }

        /// <summary>
        /// The name-to-prefab map is built on the first call only, so later changes to
        /// UiLayerPrefabs are not seen. Null entries are logged and skipped. A duplicate name makes
        /// Dictionary.Add throw.
        /// </summary>
        public GameObject GetUiLayerPrefabByName(string uiLayerPrefabName)
        {
            if (_uiLayersHash == null)
            {
                _uiLayersHash = new Dictionary<string, GameObject>();
                foreach (var uiLayerPrefab in UiLayerPrefabs)
                {
                    if (uiLayerPrefab == null)
                    {
                        Debug.LogError("<null> in UiLayerPrefabs");
                        continue;
                    }
                    _uiLayersHash.Add(uiLayerPrefab.name, uiLayerPrefab);
                }
            }
            // An unknown name logs an error and returns null.
            if (!_uiLayersHash.ContainsKey(uiLayerPrefabName))
            {
                Debug.LogError("Undefined ui layer=" + uiLayerPrefabName);
                return null;
            }
            return _uiLayersHash[uiLayerPrefabName];
        }

        /// <summary>
        /// Only sizes 2 to 5 exist. Any other size logs an error and returns null. The same rule
        /// applies to the moving and info variants below.
        /// </summary>
        public GameObject[] GetIslandsBySize(int size)
        {
            switch (size)
            {
                case 2:
                    return Buildings.IslandSize2;
                case 3:
                    return Buildings.IslandSize3;
                case 4:
                    return Buildings.IslandSize4;
                case 5:
                    return Buildings.IslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    break;
            }
            return null;
        }

        public GameObject GetMovingIslandBySize(int size)
        {
            switch (size)
            {
                case 2:
                    return Buildings.MovingIslandSize2;
                case 3:
                    return Buildings.MovingIslandSize3;
                case 4:
                    return Buildings.MovingIslandSize4;
                case 5:
                    return Buildings.MovingIslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    break;
            }
            return null;
        }

        /// <summary>
        /// withHole matters only for size 4, where it picks the hangar island.
        /// </summary>
        public GameObject GetInfoIslandBySize(int size, bool withHole)
        {
            switch (size)
            {
                case 2:
                    return Buildings.InfoIslandSize2;
                case 3:
                    return Buildings.InfoIslandSize3;
                case 4:
                    {
                        return withHole ? Buildings.InfoIslandAngar : Buildings.InfoIslandSize4;
                    }
                case 5:
                    return Buildings.InfoIslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Looks only on this object, unlike the other link lookups, which search children.
        /// </summary>
        public FontsLinks GetFonts()
        {
            return _fontsLinks ?? (_fontsLinks = GetComponent<FontsLinks>());
        }

        /// <summary>
        /// Unlike the other lookups, an unknown icon type throws instead of returning null.
        /// </summary>
        public GameObject GetIconPrefab(UiIconType iconType)
        {
            switch (iconType)
            {
                case UiIconType.CollectGold:
                    return UiCollectGoldIconPrefab;

                case UiIconType.CollectSteam:
                    return UiCollectSteamIconPrefab;

                case UiIconType.BuildProgressbar:
                    return UiBuildProgressbarPrefab;

                case UiIconType.Crowded:
                    return UiCrowdedPrefab;

                case UiIconType.Barracks:
                    return UiBarraksTimerPrefab;

                case UiIconType.Spell:
                    return UiSpellTimerPrefab;

                case UiIconType.Laboratory:
                    return UiLaboratoryTimerPrefab;

                case UiIconType.PveShip:
                    return UiShipTimerPrefab;

                case UiIconType.AddResource:
                    return UiAddResources;
                default:
                    throw new Exception("Undefined UiIconType=" + iconType);
            }
        }

        /// <summary>
        /// Returns null only when the array is unset. A resource value past the array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Sprite GetResourceSprite(ResourceId resource)
        {
            return UiResourceSprite == null ? null : UiResourceSprite[(int)resource];
        }

        /// <summary>
        /// Home collecting effects. Resources other than Gems, Gold and Steam log an error and
        /// return null.
        /// </summary>
        public GameObject GetResourceCollectEffect(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Gems:
                    return GemsCollectingPrefab;
                case ResourceId.Gold:
                    return GoldCollectingPrefab;
                case ResourceId.Steam:
                    return SteamCollectingPrefab;
                default:
                    Debug.LogError("Wrong ResourceCollectEffect for " + resource);
                    return null;
            }
        }
    }
}
