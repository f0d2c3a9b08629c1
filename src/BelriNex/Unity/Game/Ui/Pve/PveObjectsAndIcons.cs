/*
 * Builds and refreshes the visual layer of a PvE map: pooled overlay icons, monster and treasure
 * models, static island objects and the player's ship. Redraw walks every map cell and pending
 * event and acts as a visitor for their contents. Each visit finds or creates a component in a
 * per-cell Container keyed by grid position. Icons survive between redraws through two swapped
 * lists: anything re-found or created in a pass moves to the current list, and whatever is left in
 * the old list is removed at the end. Clicks on colliders come back through ApplyClick and are
 * routed to the callbacks passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Ui.Pve
{
	/// <summary>
	/// One visitor serves both cell contents and event contents. The Visit methods take the cell
	/// from the shared _tempPos field rather than from their arguments, so _tempPos must be set
	/// before each Accept call.
	/// </summary>
	public class PveObjectsAndIcons : ICellContentVisitor, IPveEventContentVisitor
	{
        /// <summary>
        /// Each pool serves one kind of overlay icon. All of them are created from a single
        /// PoolManager under the icons layer in the constructor.
        /// </summary>
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolAddResource;

        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolShipProgressbar;

        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolExploring;
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconIslandName;
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolCampaign;
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolNpc;
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolWork;
        private readonly global::Unity.Utils.PoolManager.PoolOne _iconPoolQuestPoint;

		/// <summary>
		/// Components per grid cell. Real cells are keyed by their map coordinates. NegativePos
		/// holds the ship progress bar and the warning, which are added without an OldIcons record
		/// and so are never removed by Redraw.
		/// </summary>
		private readonly Dictionary<Vector, Container<IComponent>> _containers;

		/// <summary>
		/// Off-map key used for components that belong to no cell, so they can never share a
		/// container with a real map position.
		/// </summary>
		private static readonly Vector NegativePos = new Vector(-1, -1);

		/// <summary>
		/// The eight neighbour offsets, diagonals included, used to find unexplorable cells around
		/// the ship's path position.
		/// </summary>
		private static readonly Vector[] NearPositions =
		{
			new Vector(-1, 1), new Vector(0, 1), new Vector(1, 1),
			new Vector(-1, 0), new Vector(1, 0),
			new Vector(-1, -1), new Vector(0, -1), new Vector(1, -1)
		};

		/// <summary>
		/// Callbacks supplied by the owner. Icon components receive them and call them when their
		/// buttons are pressed, and OnIslandClick calls them directly as a fallback.
		/// </summary>
		private readonly PveIconExploreCellComponent.PveActionAtCell _doReveal;
		private readonly PveIconWithName.PveActionString _doStartCampaign;
		private readonly PveIconWithName.PveActionString _doStartNpc;
		private readonly PveQuestPoint.PveActionQuestPoint _doQuestPoint;
        private readonly Action _doUnloadHold;
		private readonly PveIconWorkComponent.PveStartWork _doStartWork;
		private readonly Action<int, Vector> _doMonsterClick;
		private readonly Action<Resources, Vector> _doTreasureClick;
		/// <summary>
		/// Pool for monster and treasure models, parented under the same Objects transform as the
		/// big map.
		/// </summary>
		private readonly PoolManager _modelsPool;
		/// <summary>
		/// Every PveMapElement in the instantiated big map, inactive ones included, so elements
		/// that Redraw has hidden can be shown again later.
		/// </summary>
		private readonly PveMapElement[] _staticMapObjects;

		/// <summary>
		/// A single warning icon, reused by every DoShowWarning call.
		/// </summary>
		private readonly PveWarningComponent _warningIconComponent;

        /// <summary>
        /// Read from the ship model's transform, so it is only valid once ReCreateMyShip has run in
        /// the constructor.
        /// </summary>
        public Vector3 ShipPosition { get { return _myShipAnimation.ShipModel.transform.position; } }

		/// <summary>
		/// Double buffer for icon tracking: _currentIcons holds components used in the running or
		/// latest Redraw, and _lastIcons holds the previous pass's leftovers that are waiting to be
		/// swept.
		/// </summary>
		private List<OldIcons> _currentIcons;
		private List<OldIcons> _lastIcons;

		/// <summary>
		/// The cell being processed. Redraw sets it before each Accept call, and every Visit method
		/// reads it.
		/// </summary>
		private Vector _tempPos;
		private readonly PveShipAnimationController2 _myShipAnimation;

		/// <summary>
		/// Created once by ReCreateMyShip; later calls only rebind it to the new ship model.
		/// </summary>
		private PveIconShipProgressComponent _shipProgressComponent;
		/// <summary>
		/// Filled by path.ExploringInfo with cell positions paired with their remaining explore
		/// time.
		/// </summary>
		private readonly List<KeyValuePair<Vector, TimeSpan>> _tempExploringList = new List<KeyValuePair<Vector, TimeSpan>>();
		/// <summary>
		/// Tutorial candidates next to the ship, filled by Redraw and read by
		/// ShowTutorialCellNearShip. Quest places are inserted at the front and other cells
		/// appended at the back.
		/// </summary>
		private readonly List<Vector> _tutorialCellNearShip = new List<Vector>();
		private readonly List<Vector> _questPoints = new List<Vector>();
		/// <summary>
		/// Reusable buffers filled by Container.GetAllOf, so AddQuestPoint and Update do not
		/// allocate a new list on each call.
		/// </summary>
		private readonly List<UiJointTransformComponent> _tmpUiJoint = new List<UiJointTransformComponent>();
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();

	    /// <summary>
	    /// Pairs a component with the container it was added to, so the sweep at the end of Redraw
	    /// can remove it without searching.
	    /// </summary>
	    class OldIcons
	    {
	        public Container<IComponent> Container;
	        public IComponent Component;
	    }

		public delegate Container<IComponent> GetModelContainer(Vector pos);

		public delegate void ResourceCollectEffect(ResourceId resourceId, int count, Vector position);

		/// <summary>
		/// Only stores the callbacks here; they are handed to icon components as those are created,
		/// or called from OnIslandClick and OnMonsterClick.
		/// </summary>
		public PveObjectsAndIcons(Transform parent, Transform iconsLayer,
			PveIconExploreCellComponent.PveActionAtCell doReveal,
			PveIconWithName.PveActionString doStartCampaign,
			PveIconWorkComponent.PveStartWork doStartWork,
			PveIconWithName.PveActionString doStartNpc, PveQuestPoint.PveActionQuestPoint doQuestPoint, Action doUnloadHold,
			Action<int, Vector> doMonsterClick, Action<Resources, Vector> doTreasureClick)
		{
			_doReveal = doReveal;
			_doStartCampaign = doStartCampaign;
            _doStartWork = doStartWork;
            _doStartNpc = doStartNpc;
			_doQuestPoint = doQuestPoint;
			_doUnloadHold = doUnloadHold;
			_doMonsterClick = doMonsterClick;
			_doTreasureClick = doTreasureClick;
            
		    // Must exist before CreateWarning below, which adds to it.
		    _containers = new Dictionary<Vector, Container<IComponent>>();
			_currentIcons = new List<OldIcons>();
			_lastIcons = new List<OldIcons>();

		    PoolManager iconPool = new PoolManager(iconsLayer);
			var iconPoolWarning = iconPool.CreatePool(Share.PrefabLinks.PveLinks.WarningPrefab);

			_iconPoolShipProgressbar = iconPool.CreatePool(Share.PrefabLinks.PveLinks.ShipIconPrefab);

			_iconPoolExploring = iconPool.CreatePool(Share.PrefabLinks.PveLinks.ExploringPrefab, 3);
            _iconIslandName = iconPool.CreatePool(Share.PrefabLinks.PveLinks.IslandNamePrefab, 4);

            _iconPoolCampaign = iconPool.CreatePool(Share.PrefabLinks.PveLinks.CampaignPrefab, 4);
			_iconPoolWork = iconPool.CreatePool(Share.PrefabLinks.PveLinks.WorkPrefab, 4);
			_iconPoolNpc = iconPool.CreatePool(Share.PrefabLinks.PveLinks.NpcPrefab, 4);
			_iconPoolQuestPoint = iconPool.CreatePool(Share.PrefabLinks.PveLinks.QuestPointPrefab, 2);
            _iconPoolAddResource = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.AddResource), 8);

            _warningIconComponent = CreateWarning(iconPoolWarning.GetPooledObject());


			var objectTransform = new GameObject("Objects").transform;
			objectTransform.SetParent(parent, false);

			_staticMapObjects = CreateBigMap(objectTransform);
            _modelsPool = new PoolManager(objectTransform);

			_myShipAnimation = new PveShipAnimationController2(objectTransform, GetContainerOrCreate, ShowResourceCollectEffect);

			// The ship level defaults to 1 when the city has no Ship building. This call comes
			// last because it needs both the ship controller and the progress-bar pool.
			Building ship = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.Ship]);
			ReCreateMyShip(ship == null ? 1 : ship.Level);
		}


	    /// <summary>
	    /// Both properties read Share on every access, so they reflect the current user state
	    /// rather than a snapshot.
	    /// </summary>
	    public PveMap Map
	    {
			get { return Share.User.Pve.Map; }
		}

	    public PveConfig Config
	    {
			get { return Share.User.Config.Pve; }
		}

		/// <summary>
		/// Reinitialises the one shared warning icon, so a second call replaces the first warning.
		/// </summary>
		public void DoShowWarning(string langKey, Vector pos)
		{
            _warningIconComponent.Init(langKey, pos);
		}

        /// <summary>
        /// Converts a grid cell to the centre of its view position and forwards to the Vector3
        /// overload.
        /// </summary>
        public void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector position)
        {
            ShowResourceCollectEffect(resourceId, count, ViewPve.CellCenter2View(position));
        }
		public void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector3 unityPosition)
		{
			// A zero or negative count shows nothing, not even the particle effect.
			if (count <= 0)
			{
				return;
			}

			// The particle effect is optional per resource. The floating "+count" label is shown
			// even when no effect prefab exists.
			GameObject effectPrefab = Share.PrefabLinks.GetResourceCollectEffect(resourceId);
			if (effectPrefab != null)
			{
				GameObject effect = Share.Pools.PvePool.GetFromPool(effectPrefab, 1);
				effect.transform.position = unityPosition;
			}

            PoolManager.PooledObject iconResource = _iconPoolAddResource.GetPooledObject(1);
			var resourceIcon = iconResource.Model.GetComponent<AddResources>();

			// Each resource id gets its own height so that labels for several resources at one
			// cell do not overlap. For example, an id whose integer value is 2 is raised by 0.5 +
			// 2 = 2.5 units.
			unityPosition.y += 0.5f + 1 * (int)resourceId;

			resourceIcon.StartAnimation(resourceId, "+" + count, unityPosition, iconResource);
		}

		/// <summary>
		/// Hit-tests a collider whose parent is either a map element or a monster or treasure
		/// model. With doAction false it only reports whether the click would be handled. A map
		/// element must cover exactly one cell; otherwise the error is logged and the monster check
		/// runs instead.
		/// </summary>
		public bool ApplyClick(Collider collider, bool doAction)
		{
			GameObject clickObject = collider.transform.parent.gameObject;
			var @island = clickObject.GetComponent<PveMapElement>();
			if (@island != null)
			{
				if (@island.Position == null || @island.Position.Length != 1)
				{
					Debug.LogError("Wrong PveMapElement with Position " + (@island.Position == null ? "is null" : "count=" + @island.Position.Length) + " at " + global::Unity.Utils.Utils.FullName(clickObject));
				}
				else
				{
					if (doAction)
					{
						OnIslandClick(@island, @island.Position[0]);
					}
					return true;
				}
			}

			// Monster models are found by scanning every container, so the cost grows with the
			// number of occupied cells.
			foreach (var container in _containers.Values)
			{
				var monsterModel = container.Get<PveMonsterComponent>();
				if (monsterModel != null && monsterModel.Model == clickObject)
				{
					if (doAction)
					{
                        OnMonsterClick(monsterModel);
					}
					return true;
				}
			}

			return false;
		}

	    public void RestartAnimation()
		{
			_myShipAnimation.RestartAnimation();
		}

		/// <summary>
		/// Mark-and-sweep refresh. After the list swap, every component found through
		/// GetContainerAndComponent or created through AddNewIcon lands in _currentIcons. Whatever
		/// is still in _lastIcons at the end is removed from its container. Any path that stops
		/// visiting a cell therefore makes its icon disappear on the next Redraw.
		/// </summary>
		public void Redraw()
		{
			PveMap map = Map;
			PveConfig pveConfig = Config;
			PvePath path = map.Path;
			// The animator's position is used as the ship's location here, while path.Position is
			// used for the unexplorable neighbours below.
			Vector destination = Share.PveAnimator.GetPosition();
		    var isInAnimation = Share.PveAnimator.InAnimation;

			// Fills _questPoints with the map's quest places. Below, it is used only to order the
			// tutorial candidates.
			QuestsUtils.AllMapPlaces(_questPoints);

			List<OldIcons> swap = _lastIcons;
			_lastIcons = _currentIcons;
			_currentIcons = swap;

			_tutorialCellNearShip.Clear();

			int cols = map.Cols;
			int rows = map.Rows;
			// Rows run from the top down and columns from left to right. This order decides which
			// tutorial candidate ends up last in _tutorialCellNearShip.
			for (int row = rows - 1; row >= 0; row--)
			{
				for (int col = 0; col != cols; ++col)
				{
					_tempPos = new Vector(col, row);
					bool revealed = map.Revealed(_tempPos);
					if (revealed)
					{
						ICellContent content = map[_tempPos].Content;
						if(content == null)
						{
							continue;
						}

						content.Accept(this);

						// A campaign cell next to the ship becomes a tutorial candidate only when
						// it is a quest place, and it is put at the front.
						if (!isInAnimation && content is PveCampaign)
						{
							if ((_tempPos - destination).SMagnitude == 1 && _questPoints.Contains(_tempPos))
							{
								_tutorialCellNearShip.Insert(0, _tempPos);
							}
						}
					}
					else if (map.Explored(_tempPos))
					{
						// An explored but unrevealed cell gets an explore icon with zero remaining
						// time. When the ship is idle, such cells with an SMagnitude of 1 from the
						// destination become tutorial candidates, with quest places in front and
						// other cells at the back.
						if (!isInAnimation)
						{
							if ((_tempPos - destination).SMagnitude == 1)
							{
								if (_questPoints.Contains(_tempPos))
								{
									_tutorialCellNearShip.Insert(0, _tempPos);
								}
								else
								{
									_tutorialCellNearShip.Add(_tempPos);
								}
							}
						}

						AddExploreIcon(pveConfig, _tempPos, TimeSpan.Zero);
					}
				}
			}

			// Cells being explored get the icon with their remaining time. If such a cell already
			// got an icon above, GetContainerAndComponent returns it and this Init overrides the
			// zero time.
			if (path.Status == PveStatus.Explore)
			{
				path.ExploringInfo(_tempExploringList);

				foreach (var exploringInfo in _tempExploringList)
				{
					AddExploreIcon(pveConfig, exploringInfo.Key, exploringInfo.Value);
				}
			}

			// While the ship is idle, unrevealed neighbours whose ExploreTime is TimeSpan.MaxValue
			// or more still get an icon, with the last Init flag set.
			if (!Share.PveAnimator.InAnimation)
			{
				Vector destPos = path.Position;
				PveMapConfig cfgMap = pveConfig.Map;
				foreach (var nextPos in NearPositions)
				{
					Vector testPos = destPos + nextPos;
					if (cfgMap.InMap(testPos))
					{
						if (cfgMap.GetCell(testPos).ExploreTime >= TimeSpan.MaxValue && !map.Revealed(testPos))
						{
							AddExploreIcon(pveConfig, testPos, TimeSpan.Zero);
						}
					}
				}
			}

			// Pending events are drawn only on revealed cells. They go through the same visitor
			// with _tempPos set to the event's position, so a fight cell and a fight event at the
			// same cell share one PveMonsterComponent.
			foreach (PveEvent evt in Share.PveAnimator.GetNewEventsAll())
			{
				_tempPos = evt.Position;
				if (map.Revealed(_tempPos))
				{
					evt.Content.Accept(this);
				}
			}

			// Quest markers for taken quests. A point equal to the destination is skipped, and in
			// quests with two or more points, points on empty cells are skipped too. For example,
			// a three-point quest whose second point has no content gets markers only at the first
			// and third points.
			foreach (Quest quest in QuestsUtils.TakenPve())
			{
				Vector[] questPoints = quest.Points;
				if (questPoints == null) continue;

				int pCount = questPoints.Length;
				foreach (Vector questPoint in questPoints)
				{
					if (questPoint == destination)
					{
						continue;
					}

					if (pCount >= 2 && map[questPoint].Content == null)
					{
						continue;
					}

					AddQuestPoint(questPoint);
				}
			}

			// IslandUnder ground is shown once any of its cells is revealed, or any neighbour of
			// one of its unrevealed cells is. ObjectAbove is shown only when all its cells are
			// revealed. Any other type is deactivated.
			foreach (PveMapElement mapElement in _staticMapObjects)
			{
				int discoveredCells = 0;
				bool needCheckNear = false;
				bool isIslandUnder = mapElement.Type == PveMapElement.MapElementType.IslandUnder;
				int count = mapElement.Position.Length;

				for (int i = 0; i < count; i++)
				{
					Vector mapElementPosition = mapElement.Position[i];
					if (map.Revealed(mapElementPosition))
					{
						discoveredCells++;
					}
					else if (isIslandUnder && !needCheckNear)
					{
						// Neighbourhood of the unrevealed cell, clamped to the map. Here row walks
						// X and col walks Y, so new Vector(row, col) is (x, y). For example, cell
						// (0,3) on a 10x10 map checks x 0..1 and y 2..4.
						int left = Mathf.Max(0, mapElementPosition.X - 1);
						int right = Mathf.Min(cols - 1, mapElementPosition.X + 1);
						int down = Mathf.Max(0, mapElementPosition.Y - 1);
						int up = Mathf.Min(rows - 1, mapElementPosition.Y + 1);
						for (int row = left; row <= right; row++)
						{
							for (int col = down; col <= up; col++)
							{
								if (map.Revealed(new Vector(row, col)))
								{
									needCheckNear = true;
									// Pushing row past right ends the outer loop once the break
									// has ended the inner one.
									row = right + 1;
									break;
								}
							}
						}
					}
				}

				bool shouldBeActive = (mapElement.Type == PveMapElement.MapElementType.IslandUnder &&
									(needCheckNear || discoveredCells > 0)) ||
									(mapElement.Type == PveMapElement.MapElementType.ObjectAbove && !(discoveredCells < count));

				GameObject go = mapElement.gameObject;
				if (go.activeSelf != shouldBeActive)
				{
					go.SetActive(shouldBeActive);
				}

				// An island name appears only when every cell of the element is revealed. It is
				// anchored to NameAboveObject, or to the element itself when that is unset.
				if (discoveredCells >= count && !string.IsNullOrEmpty(mapElement.DisplayName))
				{
					GameObject parentForIslandName = mapElement.NameAboveObject;
					if (parentForIslandName == null)
					{
						parentForIslandName = mapElement.gameObject;
					}
					AddIslandName(mapElement.Position[0], mapElement.DisplayName, parentForIslandName);
				}
			}



			// Sweep: each component that was not re-found in this pass is removed from its
			// container, walking from the end of the list.
			int toRemove = _lastIcons.Count;
			if (toRemove > 0)
			{
				while (toRemove-- > 0)
				{
					OldIcons oldIcon = _lastIcons[toRemove];
					oldIcon.Container.Remove(oldIcon.Component, true);
				}
				_lastIcons.Clear();
			}

			_myShipAnimation.Update();
		}

		/// <summary>
		/// Per-frame tick. It advances the ship and calls Update on every IUpdatableComponent in
		/// every container, including the NegativePos one.
		/// </summary>
		public void Update()
		{
			_myShipAnimation.Update();
			foreach (KeyValuePair<Vector, Container<IComponent>> keyValue in _containers)
			{
				keyValue.Value.GetAllOf(_tmpUpdatable);
				for (int i = 0; i < _tmpUpdatable.Count; i++)
				{
					_tmpUpdatable[i].Update();
				}
			}
		}

		public void Exit()
		{
			_myShipAnimation.Exit();
		}

		/// <summary>
		/// True when any taken PvE quest lists pos among its points. Quests without points are
		/// skipped.
		/// </summary>
		public bool IsExclamationPosition(Vector pos)
		{
			foreach (Quest quest in QuestsUtils.TakenPve())
			{
				Vector[] questPoints = quest.Points;
				if (questPoints == null) continue;
				for (int j = 0; j < questPoints.Length; j++)
				{
					if (questPoints[j] == pos)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Turns the tutorial arrow on or off for the last candidate from the most recent Redraw,
		/// trying an explore icon first and then a named icon. Returns that cell, or null when
		/// there is no candidate or no matching icon; the second case also logs a warning.
		/// </summary>
		public Vector? ShowTutorialCellNearShip(bool show = true)
		{
			if (_tutorialCellNearShip.Count > 0)
			{
				Vector tutorialCell = _tutorialCellNearShip[_tutorialCellNearShip.Count - 1];

				Container<IComponent> container;
				PveIconExploreCellComponent visibilityComponent =
					GetContainerAndComponent<PveIconExploreCellComponent>(tutorialCell, out container);

				if (visibilityComponent != null)
				{
					visibilityComponent.ShowTutorialArrow = show;
					return tutorialCell;
				}

				PveIconWithName nameComponent = container.Get<PveIconWithName>();
				if (nameComponent != null)
				{
					nameComponent.ShowTutorialArrow = show;
					return tutorialCell;
				}

				Debug.LogWarning("Undefined PveIconExploreCellComponent at " + tutorialCell);
			}

			return null;
		}

		public void PlayRevealedEffect(Vector pos)
		{
			GameObject openedEffect = Share.Pools.PvePool.GetFromPool(Share.PrefabLinks.PveLinks.OpenCell, 3);
			openedEffect.transform.position = ViewPve.CellCenter2View(pos);
		}

		/// <summary>
		/// A campaign counts as completed only if every level has at least 3 stars; the first level
		/// below that ends the check. A completed campaign gets no icon, so any icon from an
		/// earlier pass is swept, and the static object's stop sign is set instead.
		/// </summary>
		public void Visit(PveCampaign campaign)
		{
			Campaign mainCampaign = DescriptionsUtils.DescriptionByName(Share.User.Config.Campaign, campaign.Name, true);

			bool campaignCompleted = true;
			foreach (CampaignLevel level in mainCampaign.Levels)
			{
				CampaignLevelStatus levelStatus = Share.User.Pve.LevelStatus(level);
				if (levelStatus.Stars < 3)
				{
					campaignCompleted = false;
					break;
				}
			}

			if (campaignCompleted)
			{
				GameObject staticObj = FindStaticObjectAt(_tempPos);
				
				if (staticObj != null)
				{
					var stopSign = staticObj.GetComponentInChildren<PveMapElementCampaign>();
					if (stopSign != null)
					{
						stopSign.Stopped = true;
					}
					else
                    {
                        Debug.LogWarning("Undefined PveMapElementCampaign at " + global::Unity.Utils.Utils.FullName(staticObj), staticObj);
                    }
				}
				else
				{
					Debug.LogWarning("Undefined StaticObject at " + _tempPos);
				}
			}
			else
			{
				Container<IComponent> c;
				PveIconWithName iconComponent =
					GetContainerAndComponent<PveIconWithName>(_tempPos, out c);

				if (iconComponent == null)
				{
					GameObject model = FindStaticObjectAt(_tempPos);
					if (model == null)
					{
						Debug.LogErrorFormat("Undefined static object for campaign=\"{0}\" at={1}",
							campaign.Name, _tempPos);
					}

					// Created even when no static object was found; the error above is only
					// logged.
					iconComponent = new PveIconWithName(model, ViewPve.CellCenter2View(_tempPos), _iconPoolCampaign.GetPooledObject(4));
					AddNewIcon(c, iconComponent);
				}

				// Parameters are refreshed on every Redraw, whether the icon is new or kept.
				iconComponent.UpdateParam(IsExclamationPosition(_tempPos), campaign.Name, _doStartCampaign);
			}
		}

		/// <summary>
		/// Mines are not drawn; each visit only logs a warning.
		/// </summary>
		public void Visit(PveMine mine)
		{
			Debug.LogWarning("PveMine " + mine + " at " + _tempPos);
		}

		/// <summary>
		/// Fights and treasures share PveMonsterComponent. The content stored on it decides which
		/// callback OnMonsterClick calls.
		/// </summary>
		public void Visit(PveFight fight)
		{
            PveMonsterComponent component = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.GetMonster(fight.FirstMonsterId, _tempPos));
            component.CellContent = fight;
        }

		public void Visit(PveTreasure treasure)
		{
			PveMonsterComponent component = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.Treasures);
            component.CellContent = treasure;
        }

		/// <summary>
		/// The work icon receives the cell position and _doStartWork only at creation; later passes
		/// update just the exclamation flag.
		/// </summary>
		public void Visit(PveWork work)
		{
			Container<IComponent> c;
			PveIconWorkComponent iconWork =
				GetContainerAndComponent<PveIconWorkComponent>(_tempPos, out c);

			if (iconWork == null)
			{
				GameObject staticModel = FindStaticObjectAt(_tempPos);
				if (staticModel == null)
				{
					Debug.LogWarningFormat("Undefined static object for work=\"{0}\" at={1}",
						work.Name, _tempPos);
				}

                iconWork = new PveIconWorkComponent(staticModel, ViewPve.CellCenter2View(_tempPos), _iconPoolWork.GetPooledObject(4), 
                    _tempPos, _doStartWork);
                AddNewIcon(c, iconWork);
			}

			iconWork.UpdateParam(IsExclamationPosition(_tempPos));
		}

		/// <summary>
		/// Unlike campaign and work icons, an existing NPC icon is rebound to the static object
		/// found in this pass. A null npc is tolerated and shows a null name.
		/// </summary>
		public void Visit(PveNpc npc)
		{
			GameObject staticModel = FindStaticObjectAt(_tempPos);

			Container<IComponent> c;
            PveIconWithName iconNpc =
                GetContainerAndComponent<PveIconWithName>(_tempPos, out c);

            if (iconNpc == null)
			{
				GameObject staticObj = staticModel;
				if (staticObj == null)
				{
					Debug.LogErrorFormat("Undefined static object for npc=\"{0}\" at={1}",
						npc == null ? "[null]" : npc.Name, _tempPos);
				}

                iconNpc = new PveIconWithName(staticObj, ViewPve.CellCenter2View(_tempPos), _iconPoolNpc.GetPooledObject(4));
                AddNewIcon(c, iconNpc);
			}
			else
			{
                iconNpc.UpdateModel(staticModel);
			}

			iconNpc.UpdateParam(IsExclamationPosition(_tempPos), npc == null ? null : npc.Name, _doStartNpc);
		}

		/// <summary>
		/// Event forms of fight and treasure. They reuse the same component a cell fight or
		/// treasure would use, but set EventContent instead of CellContent.
		/// </summary>
		public void Visit(PveFightResult evt)
		{
            PveMonsterComponent component = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.GetMonster(evt.FirstMonsterId, _tempPos));
            component.EventContent = evt;
        }

		public void Visit(PvePickedTreasure evt)
		{
			PveMonsterComponent component = AddMonsterModel(_tempPos, Share.PrefabLinks.PveLinks.Treasures);
            component.EventContent = evt;
        }

		/// <summary>
		/// These events have no visual, so nothing is added or kept for them.
		/// </summary>
		public void Visit(PveWorkComplete evt)
		{
		}

		public void Visit(QuestComplete evt)
		{
		}

		public void Visit(QuestTaken evt)
		{
		}

		/// <summary>
		/// While the ship is moving, cells with an SMagnitude of 1 from the path position get no
		/// explore icon, so an icon left there from the last pass is swept.
		/// </summary>
		private void AddExploreIcon(PveConfig config, Vector explorePos, TimeSpan left)
		{
			if (Share.PveAnimator.InAnimation)
			{
				if ((explorePos - Share.PveAnimator.Map.Path.Position).SMagnitude == 1)
				{
					return;
				}
			}

			Container<IComponent> c;
			PveIconExploreCellComponent exploringIcon =
				GetContainerAndComponent<PveIconExploreCellComponent>(explorePos, out c);
			if (exploringIcon == null)
			{
				exploringIcon = new PveIconExploreCellComponent(explorePos, _iconPoolExploring.GetPooledObject(3), _doReveal);
				AddNewIcon(c, exploringIcon);
			}

			// The configured explore time is passed on every call. A time of TimeSpan.MaxValue or
			// more sets the last Init flag.
			TimeSpan needTimeToExplore = config.Map.GetCell(explorePos).ExploreTime;
			exploringIcon.Init(left, needTimeToExplore, IsExclamationPosition(explorePos), needTimeToExplore >= TimeSpan.MaxValue);
		}

		/// <summary>
		/// The display name is appended to "Pve.Island." to form the localisation key.
		/// </summary>
		private void AddIslandName(Vector pos, string langSufficsIslandName, GameObject owner)
		{
			Container<IComponent> c;
			PveIslandNameComponent name = GetContainerAndComponent<PveIslandNameComponent>(pos, out c);
			if (name == null)
			{
				name = new PveIslandNameComponent(owner, ViewPve.CellCenter2View(pos), _iconIslandName.GetPooledObject(4));
				AddNewIcon(c, name);
			}
			else
			{
				name.UpdateModel(owner);
			}

			name.Init(Lang.Instance["Pve.Island." + langSufficsIslandName]);
		}

		/// <summary>
		/// Returns early, adding no marker, when any joint component at the cell other than a quest
		/// marker or island name has already been added or kept in this pass. In that case an
		/// existing marker is not re-found and gets swept. Otherwise the marker is anchored to an
		/// ObjectAbove element at the cell, then to a monster model, or to null.
		/// </summary>
		private void AddQuestPoint(Vector pos)
		{
			Container<IComponent> c = GetContainerOrCreate(pos);
			c.GetAllOf(_tmpUiJoint);
			for (int i = 0; i < _tmpUiJoint.Count; i++)
			{
				UiJointTransformComponent comp = _tmpUiJoint[i];
				if (comp is PveQuestPoint ||
					comp is PveIslandNameComponent)
				{
					continue;
				}

				if (IsNewIcon(comp))
				{
					return;
				}
			}

			GameObject staticModel = FindStaticObjectAt(pos);
			if (staticModel == null)
			{
				staticModel = FindMonsterAt(pos);
			}

			PveQuestPoint point =
				GetContainerAndComponent<PveQuestPoint>(pos, out c);
			if ( point == null)
			{
                point = new PveQuestPoint(staticModel, ViewPve.CellCenter2View(pos), _iconPoolQuestPoint.GetPooledObject(2), _doQuestPoint);
				AddNewIcon(c, point);
			}
			else
            {
                point.UpdateModel(staticModel);
            }
		}

		/// <summary>
		/// Returns the model of the monster or treasure at pos, or null when the cell has none.
		/// </summary>
		private GameObject FindMonsterAt(Vector pos)
		{
			if (_containers.ContainsKey(pos))
			{
				Container<IComponent> c;
				PveMonsterComponent monster = GetContainerAndComponent<PveMonsterComponent>(pos, out c);
				if (monster != null)
				{
					return monster.Model;
				}
			}
			return null;
		}

		/// <summary>
		/// Only ObjectAbove elements are searched, in array order, and the first one covering pos
		/// wins.
		/// </summary>
		private GameObject FindStaticObjectAt(Vector pos)
		{
			foreach (var element in _staticMapObjects)
			{
				if (element.Type != PveMapElement.MapElementType.ObjectAbove)
				{
					continue;
				}

				var count = element.Position.Length;
				for (int i = 0; i < count; i++)
				{
					var position = element.Position[i];
					if (pos.X == position.X && pos.Y == position.Y)
					{
						return element.gameObject;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Picks a prefab from the cell position so the same cell always shows the same variant.
		/// For example, (2, 5) gives 2*397+5 = 799, and with three prefabs 799 % 3 = 1.
		/// </summary>
		private PveMonsterComponent AddMonsterModel(Vector pos, GameObject[] prefabs)
		{
			int index = pos.X * 397 + pos.Y;

			var reminder = index % prefabs.Length;

			return AddMonsterModel(pos, prefabs[reminder]);
		}

		/// <summary>
		/// Only the prefab is replaced on an existing component. A new component takes its position
		/// from _tempPos, and every caller passes _tempPos as pos.
		/// </summary>
		private PveMonsterComponent AddMonsterModel(Vector pos, GameObject prefab)
		{
			Container<IComponent> c;
			PveMonsterComponent model = GetContainerAndComponent<PveMonsterComponent>(pos, out c);
			if (model == null)
			{
				model = new PveMonsterComponent(_tempPos, _modelsPool);
				AddNewIcon(c, model);
			}

			model.Prefab = prefab;

			return model;
		}

        /// <summary>
        /// True when the component has already been added or re-found during the running Redraw.
        /// </summary>
        private bool IsNewIcon(IComponent iconComponent)
        {
            foreach (OldIcons oldIcon in _currentIcons)
            {
                if (oldIcon.Component == iconComponent)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Each component added here is tracked for the sweep. Components added straight to a
		/// container, as in ReCreateMyShip and CreateWarning, are not tracked.
		/// </summary>
		private void AddNewIcon(Container<IComponent> container, IComponent iconComponent)
		{
			container.Add(iconComponent);

		    _currentIcons.Add(new OldIcons
		    {
		        Container = container,
		        Component = iconComponent
		    });
		}

		/// <summary>
		/// Returns the first TComponent at pos, creating the cell's container if needed. A found
		/// component is moved from _lastIcons to _currentIcons, which keeps it alive through this
		/// pass's sweep. The out container is set even when the result is null, so callers can add
		/// to it.
		/// </summary>
		private TComponent GetContainerAndComponent<TComponent>(Vector pos, out Container<IComponent> container) where TComponent : class
		{
			container = GetContainerOrCreate(pos);
			TComponent result = container.Get<TComponent>();
			if (result != null)
			{
				for (int i = 0; i < _lastIcons.Count; i++)
				{
                    OldIcons oldIcon = _lastIcons[i];
                    if (oldIcon.Component == result)
					{
						_currentIcons.Add(oldIcon);
						_lastIcons.RemoveAt(i);
						break;
					}
				}
			}
			return result;
		}

		private Container<IComponent> GetContainerOrCreate(Vector pos)
		{
			Container<IComponent> c;
			if (!_containers.TryGetValue(pos, out c))
			{
				c = new Container<IComponent>();
				_containers.Add(pos, c);
			}
			return c;
		}

        /// <summary>
        /// CellContent is checked before EventContent. A component with neither is logged as an
        /// error.
        /// </summary>
        private void OnMonsterClick(PveMonsterComponent model) {
            if (model.CellContent is PveFight) {
                _doMonsterClick(((PveFight)model.CellContent).FirstMonsterId, model.Position);
            } else if (model.CellContent is PveTreasure) {
                _doTreasureClick((((PveTreasure)model.CellContent).Resources), model.Position);
            } else if (model.EventContent is PvePickedTreasure) {
                _doTreasureClick(((PvePickedTreasure)model.EventContent).Resources, model.Position);
            } else if (model.EventContent is PveFightResult) {
                _doMonsterClick(((PveFightResult)model.EventContent).FirstMonsterId, model.Position);
            } else {
                Debug.LogError("Wrong PveMonsterComponent at " + model.Position + " CellContent=" + model.CellContent + " EventContent=" + model.EventContent);
            }
        }

		/// <summary>
		/// Prefers the cell's icons (named icon, then work, then quest marker), then falls back to
		/// the map content and calls the callbacks directly. A cell with none of these logs a
		/// warning.
		/// </summary>
		private void OnIslandClick(PveMapElement island, Vector pos)
		{
			Container<IComponent> c = GetContainerOrCreate(pos);

			PveIconWithName npc = c.Get<PveIconWithName>();
			if (npc != null)
			{
				npc.OnClickButton();
				return;
			}

			PveIconWorkComponent work = c.Get<PveIconWorkComponent>();
			if (work != null)
			{
				work.OnClickButtonStart();
				return;
			}

            PveQuestPoint point = c.Get<PveQuestPoint>();
            if (point != null) {
                point.OnButtonClick();
                return;
            }

			MapCell mapCell = Map[pos];
			if( mapCell.Content != null)
			{
				var campaign = mapCell.Content as PveCampaign;

				if( campaign != null)
				{
					_doStartCampaign(campaign.Name, ViewPve.CellCenter2View(pos));
					return;
				}

                var work1 = mapCell.Content as PveWork;
                if (work1 != null) {
                    _doStartWork(pos);
                    return;
                }


                var npc1 = mapCell.Content as PveNpc;
				if( npc1 != null)
				{
					_doStartNpc(npc1.Name, ViewPve.CellCenter2View(pos));
					return;
				}
			}

			Debug.LogWarning("Undefined icon for clickable building at " + pos);
		}

		/// <summary>
		/// Instantiates the big map prefab under the Objects transform at its local origin;
		/// inactive elements are still collected.
		/// </summary>
		private PveMapElement[] CreateBigMap(Transform parent)
		{
			GameObject objectLayer = Object.Instantiate(Share.PrefabLinks.PveLinks.BigMapPrefab);
			objectLayer.transform.SetParent(parent, false);
			objectLayer.transform.localPosition = Vector3.zero;
			var staticMapObjects = objectLayer.GetComponentsInChildren<PveMapElement>(true);
			return staticMapObjects;
		}

		/// <summary>
		/// When the progress bar already exists, it is only pointed at the new ship model and keeps
		/// its pooled icon.
		/// </summary>
		private void ReCreateMyShip(int level)
		{
			_myShipAnimation.RecreateShip(level);
			if (_shipProgressComponent == null)
			{
				Container<IComponent> c = GetContainerOrCreate(NegativePos);
                _shipProgressComponent = new PveIconShipProgressComponent(_myShipAnimation.ShipModel, 
                    _iconPoolShipProgressbar.GetPooledObject(), _doUnloadHold);
				c.Add(_shipProgressComponent);
				

			}
			else
			{
				_shipProgressComponent.SetShip(_myShipAnimation.ShipModel);
			}
		}
        
	    /// <summary>
	    /// The warning lives in the NegativePos container, so Update ticks it if it is an
	    /// IUpdatableComponent, and Redraw never sweeps it.
	    /// </summary>
	    private PveWarningComponent CreateWarning(PoolManager.PooledObject iconWarning)
	    {
            Container<IComponent> c = GetContainerOrCreate(NegativePos);
            var warningIconComponent = new PveWarningComponent(iconWarning);
	        c.Add(warningIconComponent);
	        return warningIconComponent;
	    }

	}

}
