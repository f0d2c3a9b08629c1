/*
 * Animates the player's ship on the PVE map as a coroutine that Update steps by hand, one step per
 * call. MainLoop plays the path's events at the ship's position through the visitor methods. It
 * moves the ship one animation step at a time, committing each step to the animator, and yields
 * BattleLoop enumerators that Update runs to the end before MainLoop resumes. RecreateShip must
 * run first, since Update does nothing without a ship. The loops share the current fight monster,
 * a monster kept after a lost fight, one wait deadline and the position handed to the visitors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

using BelriNex.Model.User;
using BelriNex.Unity.Game.Components.Pve;
using UnityEngine;
using Unity.Utils;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Ui.Pve
{	
	public class PveShipAnimationController2 : IPveEventContentVisitor
	{
		private const float StartPause = 1f;

		private const float FightMinAnimationDuration = 4f;

		private const float StartFightDuration = 0.5f;

		private const float ExitFightDuration = 0.5f;

		/// <summary>
		/// Supplied by the creator: one finds the model container at a map position, the other
		/// plays a resource pickup effect.
		/// </summary>
		private readonly PveObjectsAndIcons.GetModelContainer _getModelContainer;

		private readonly PveObjectsAndIcons.ResourceCollectEffect _resourceCollectEffect;

		private readonly Transform _parent;

		private PveShipAnimation2 _myShip;
		
		/// <summary>
		/// Monster currently holding the fight model; set by StartFightAnim and released when a
		/// fight ends or the loop restarts.
		/// </summary>
		private PveMonsterComponent _fightComponent;

		/// <summary>
		/// A monster that beat the player stays visible until the ship next moves, then shrinks
		/// away.
		/// </summary>
		private PveMonsterComponent _monsterComponentLater;

		/// <summary>
		/// Set by the ship's callback and cleared before each MoveTo so MainLoop can wait for that
		/// one move.
		/// </summary>
		private bool _shipAnimationDone;

		private IEnumerator _mainLoop;
		
		/// <summary>
		/// Nested enumerator yielded by MainLoop; Update runs it until it is exhausted before
		/// stepping MainLoop again.
		/// </summary>
		private IEnumerator _subLoop;

		/// <summary>
		/// Single shared deadline, so only one timed wait can run at a time.
		/// </summary>
		private float _waitTime;

		/// <summary>
		/// Position of the event being visited, since the Visit methods receive only the event
		/// content.
		/// </summary>
		private Vector _eventPosition;

		public PveMap Map
		{
			get
			{
				return Share.Client.User.Pve.Map;
			}
		}

		public PveService Service
		{
			get
			{
				return Share.Client.Pve;
			}
		}

		public GameObject ShipModel { get; private set; }

		public GameObject ShipFightModel { get; private set; }
		
		/// <summary>
		/// True only while the server reports a fight and the animator's ship position has reached
		/// the path's position.
		/// </summary>
		private bool IsShipInBattleNow
		{
			get
			{
				return Map.Path.Status == PveStatus.Fight && Map.Path.Position == Share.PveAnimator.GetPosition();
			}
		}

		public PveShipAnimationController2(Transform parent, PveObjectsAndIcons.GetModelContainer getModelContainer, PveObjectsAndIcons.ResourceCollectEffect resourceCollectEffect)
		{
			this._parent = parent;
			this._getModelContainer = getModelContainer;
			this._resourceCollectEffect = resourceCollectEffect;
		}

		/// <summary>
		/// Builds a normal model and a hidden fight model, which a monster takes over in
		/// AnimateFightStart. The reset makes the next Update start a fresh loop for the new ship.
		/// </summary>
		public void RecreateShip(int level)
		{
			if (ShipModel != null)
			{
				UnityEngine.Object.Destroy(ShipModel);
				UnityEngine.Object.Destroy(ShipFightModel);
			}
			ShipModel = UnityEngine.Object.Instantiate(Share.PrefabLinks.PveLinks.GetShip(level, false));
			ShipModel.transform.SetParent(_parent, false);
			ShipFightModel = UnityEngine.Object.Instantiate(Share.PrefabLinks.PveLinks.GetShip(level, true));
			ShipFightModel.transform.SetParent(_parent, false);
			ShipFightModel.SetActive(false);
			_myShip = ShipModel.GetComponent<PveShipAnimation2>();
			_myShip.OnAnimationDoneAction = OnAnimationDone;
			_myShip.Init(Map.Path.HqPosition);
			ResetMainLoop();
		}

		public void OnAnimationDone()
		{
			_shipAnimationDone = true;
		}

		/// <summary>
		/// Clears the seen path to its default before restarting the loop from that state.
		/// </summary>
		public void RestartAnimation()
		{
			Debug.LogWarning("Restart animation");
			Service.SetSeenPath(default(SeenPath));
			RestartMainLoop();
		}

		/// <summary>
		/// A missing loop is rebuilt even while paused. While paused, nothing advances. A running
		/// sub-loop gets each step first. A null yield from MainLoop just waits one call, an
		/// enumerator yield becomes the new sub-loop, and a finished MainLoop is restarted.
		/// </summary>
		public void Update()
		{
			if (_myShip == null)
			{
				return;
			}
			if (_mainLoop == null)
			{
				RestartMainLoop();
			}
			if (Share.PveAnimator.PauseAnimation)
			{
				return;
			}
			if (_subLoop != null)
			{
				if (_subLoop.MoveNext())
				{
					return;
				}
				IDisposable disposable = _subLoop as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				_subLoop = null;
			}
			if (_mainLoop != null && _mainLoop.MoveNext())
			{
				_subLoop = (_mainLoop.Current as IEnumerator);
			}
			else
			{
				RestartMainLoop();
			}
		}

		public void Exit()
		{
			ResetMainLoop();
		}

		/// <summary>
		/// Disposing the iterators runs any pending finally blocks before they are dropped.
		/// </summary>
		private void ResetMainLoop()
		{
			if (_subLoop != null)
			{
				IDisposable disposable = _subLoop as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				_subLoop = null;
			}
			if (_mainLoop != null)
			{
				IDisposable disposable2 = _mainLoop as IDisposable;
				if (disposable2 != null)
				{
					disposable2.Dispose();
				}
				_mainLoop = null;
			}
		}

		private void RestartMainLoop()
		{
			ResetMainLoop();
			_mainLoop = MainLoop().GetEnumerator();
			// The first MoveNext runs MainLoop up to its first yield, so the ship is placed right
			// away rather than on the next Update.
			_mainLoop.MoveNext();
		}

		private IEnumerable MainLoop()
		{
			Vector shipPosition;
			Rotation shipRotation;
			bool seen;
			bool isKilled;
			// Leftovers from an interrupted run are finished instantly.
			if (_fightComponent != null)
			{
				_fightComponent.AnimateFightDone(0f);
				_fightComponent = null;
			}
			if (_monsterComponentLater != null)
			{
				_monsterComponentLater.AnimateScale(false, 0f, 0f);
				_monsterComponentLater = null;
			}
			Share.PveAnimator.GetShipTransform(Map.Path.Seen, out shipPosition, out shipRotation, out seen, out isKilled);
			_myShip.Reset(shipPosition, shipRotation);
			// A ship starting on a monster's cell is hidden for the first frame.
			if (GetMonsterComponentAt(shipPosition) != null)
			{
				_myShip.AnimateVisible(false, 0f, 0f);
			}
			yield return null;
			_myShip.AnimateVisible(true, 0f, 0f);

			// The opening pause is skipped when there are new events or a fight at the ship.
			if (!Share.PveAnimator.HasNewEvents() && !IsShipInBattleNow)
			{
				SetWaitTimer(StartPause);
				while (UnityEngine.Time.time < _waitTime)
				{
					yield return null;
				}
			}
			while (true)
			{
				PvePath path = Map.Path;
				int nextEventIndexAtShipPosition;
				// Plays every event at the ship's position. Fights run BattleLoop with their known
				// index; other events are marked done before being visited.
				while ((nextEventIndexAtShipPosition = Share.PveAnimator.GetNextEventIndexAtShipPosition()) >= 0)
				{
					PveEvent @event = path.Events[nextEventIndexAtShipPosition];
					_eventPosition = @event.Position;
					IPveEventContent content = @event.Content;
					if (content is PveFightResult)
					{
						PveFightResult fightResult = (PveFightResult)content;
						yield return BattleLoop(_eventPosition, fightResult.FirstMonsterId, nextEventIndexAtShipPosition).GetEnumerator();
					}
					else
					{
						Share.PveAnimator.MarkEventAsDone(nextEventIndexAtShipPosition);
						content.Accept(this);
						yield return null;
					}
				}
				if (IsShipInBattleNow)
				{
					int monsterId;
					if ((monsterId = Share.PveAnimator.InFight(path.Seen)) != 0)
					{
						yield return BattleLoop(shipPosition, monsterId).GetEnumerator();
					}
					continue;
				}
				// Plays one animation step. A step that lands in a fight fades the ship and hands
				// the fight model to the monster. A step onto a picked treasure shrinks its model.
				// The step is committed after the move finishes or 10 s pass. On timeout the loop
				// breaks, and Update restarts it from the path's seen state.
				if (Share.PveAnimator.InAnimation)
				{
					SeenPath nextAnimationStep = Share.PveAnimator.GetNextAnimationStep();
					Share.PveAnimator.GetShipTransform(nextAnimationStep, out shipPosition, out shipRotation, out seen, out isKilled);
					bool moved = shipPosition != _myShip.Position;
					_shipAnimationDone = false;
					_myShip.MoveTo(shipPosition, shipRotation, seen, isKilled);
					if (moved)
					{
						if (_monsterComponentLater != null)
						{
							_monsterComponentLater.AnimateScale(false, ExitFightDuration, 1.5f);
							_monsterComponentLater = null;
						}

						int monsterId = Share.PveAnimator.InFight(nextAnimationStep);
						if (monsterId >= 0)
						{
							_myShip.AnimateVisible(false, StartFightDuration, StartFightDuration);
							StartFightAnim(shipPosition, StartFightDuration, StartFightDuration);
						}
						else if (Share.PveAnimator.FindEventAt<PvePickedTreasure>(shipPosition) >= 0)
						{
							HideModelAt(shipPosition, 0.5f, 0.6f);
						}
					}

					SetWaitTimer(10f);
					while (!_shipAnimationDone&& UnityEngine.Time.time <= _waitTime)
					{
						yield return null;
					}
					Share.PveAnimator.MoveTo(nextAnimationStep);
					if (UnityEngine.Time.time > _waitTime)
					{
						Debug.LogWarning("Break animation time");
						break;
					}
					continue;
				}
				// Reached once the animation has caught up: pending events are cleared, and an
				// idle path with points and progress is reset.
				if (path.Events.Count > 0)
				{
					Share.PveAnimator.ClearEvents();
				}
				if (path.Status == PveStatus.Idle && path.Points.Count > 0 && path.Seen.GetPointIndex() > 0)
				{
					Service.ResetPath(true);
				}
				Share.PveAnimator.GetShipTransform(path.Seen, out shipPosition, out shipRotation, out seen, out isKilled);
				_myShip.RotateTo(shipRotation);
				yield return null;
			}
		}

		private void SetWaitTimer(float deltaTime)
		{
			_waitTime = UnityEngine.Time.time + deltaTime;
		}

		/// <summary>
		/// Shows the fight at once and holds it for at least 4 s, and for a live fight at the ship
		/// also until the status leaves Fight. It then plays any reward and releases the monster,
		/// keeping it shown after a loss. The ship reappears with a pause of 1.2 s after a win or
		/// 0.25 s after a loss. Last, it marks the event done and visits the result.
		/// </summary>
		private IEnumerable BattleLoop(Vector pos, int monsterId, int eventIndex = -1)
		{
			Debug.Log(string.Concat("StartFightAnimation. monsterId=", monsterId, " at pos=", pos, " seen=", Map.Path.Seen));
			StartFightAnim(pos, 0f, 0f);
			_myShip.AnimateVisible(false, 0f, 0f);
			SetWaitTimer(FightMinAnimationDuration);
			if (IsShipInBattleNow)
			{
				while (Map.Path.Status == PveStatus.Fight || UnityEngine.Time.time < _waitTime)
				{
					yield return null;
				}
			}
			else
			{
				while (UnityEngine.Time.time < _waitTime)
				{
					yield return null;
				}
			}
			PveFightResult? fightResult = null;
			// With no result found the fight counts as won, so the win timing is used and no
			// monster is kept.
			bool playerWon = true;
			// A missing or out-of-range index falls back to a search by position.
			if (eventIndex < 0 || eventIndex >= Map.Path.Events.Count)
			{
				eventIndex = Share.PveAnimator.FindEventAt<PveFightResult>(pos);
			}
			if (eventIndex >= 0)
			{
				fightResult = (PveFightResult)Map.Path.Events[eventIndex].Content;
				playerWon = fightResult.Value.Win;
				Debug.Log("Fight done. playerWon=" + playerWon);
				PlayPickedResources(pos, fightResult.Value.Reward);
			}
			else
			{
				Debug.LogWarning(string.Concat("Undefined PveFightResult at ", pos));
			}
			if (_fightComponent != null)
			{
				_fightComponent.AnimateFightDone(ExitFightDuration);
				_fightComponent.AnimateScale(true, ExitFightDuration, 0f);
				if (!playerWon)
				{
					_monsterComponentLater = _fightComponent;
				}
				_fightComponent = null;
			}
			else
			{
				Debug.LogError("_fightComponent is null");
			}
			_myShip.AnimateVisible(true, 0.25f, 0.25f);
			SetWaitTimer(playerWon ? 1.2f : 0.25f);
			while (UnityEngine.Time.time < _waitTime)
			{
				yield return null;
			}
			Share.PveAnimator.MarkEventAsDone(eventIndex);
			if (fightResult.HasValue)
			{
				_eventPosition = pos;
				fightResult.Value.Accept(this);
				yield return null;
			}
		}

		private void StartFightAnim(Vector pos, float duration, float pause)
		{
			// When no monster is found, this logs and leaves _fightComponent null, and BattleLoop
			// later logs that too.
			_fightComponent = GetMonsterComponentAt(pos);
			if (_fightComponent == null)
			{
				Debug.LogError(string.Concat("Undefined PveMonsterComponent at ", pos));
				return;
			}
			_fightComponent.AnimateFightStart(ShipFightModel, duration, pause);
		}

		private PveMonsterComponent GetMonsterComponentAt(Vector pos)
		{
			Container<IComponent> container = _getModelContainer(pos);
			return container.Get<PveMonsterComponent>();
		}

		private void HideModelAt(Vector pos, float duration, float pause)
		{
			Container<IComponent> container = _getModelContainer(pos);
			PveMonsterComponent pveMonsterComponent;
			if ((pveMonsterComponent = container.Get<PveMonsterComponent>()) != null)
			{
				pveMonsterComponent.AnimateScale(true, duration, pause);
			}
		}

		public void Visit(PveFightResult evt)
		{
			Share.PrimaryScenes.PveScene.ShowPveFightResult(_eventPosition, evt);
		}

		public void Visit(PvePickedTreasure evt)
		{
			HideModelAt(_eventPosition, 0f, 0f);
			PlayPickedResources(_eventPosition, evt.Resources);
		}

		public void Visit(PveWorkComplete evt)
		{
			PlayPickedResources(_eventPosition, evt.Resources);
			// Only a nonzero artifact id is played.
			if (evt.Artifact != 0)
			{
				PlayPickedArtifact(_eventPosition, evt.Artifact);
			}
		}

		public void Visit(QuestComplete evt)
		{
			Debug.Log("complete event " + evt.Quest + " at " + _eventPosition.ToString());
			// Quests missing from the config or not PVE show no dialog and leave the quest row
			// unchanged.
			if (Share.ConfigCity.Quest[evt.Quest] != null && QuestsUtils.IsPve(Share.ConfigCity.Quest[evt.Quest]))
			{
				Share.PrimaryScenes.ShowDialog(QuestEventType.Complete, evt.Quest, false, null);
				Share.PrimaryScenes.PveScene.UpdateQuests();
			}
		}

		public void Visit(QuestTaken evt)
		{
			Debug.Log("taken event " + evt.Quest + " at " + _eventPosition.ToString());
			if (Share.ConfigCity.Quest[evt.Quest] != null && QuestsUtils.IsPve(Share.ConfigCity.Quest[evt.Quest]))
			{
				Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, evt.Quest, false, null);
				Share.PrimaryScenes.PveScene.UpdateQuests();
				// The camera moves only when the quest has a center.
				Vector? vector = QuestsUtils.Center(Share.ConfigCity.Quest[evt.Quest]);
				if (vector.HasValue)
				{
					Share.PrimaryScenes.PveScene.MoveCamera(vector.Value);
				}
			}
		}

		/// <summary>
		/// One effect per resource with a positive amount, in the order gems, gold, steam, with the
		/// amount cast to int.
		/// </summary>
		private void PlayPickedResources(Vector position, Resources res)
		{
			if (res.Gems > 0)
			{
				_resourceCollectEffect(ResourceId.Gems, (int)res.Gems, position);
			}
			if (res.Gold > 0)
			{
				_resourceCollectEffect(ResourceId.Gold, (int)res.Gold, position);
			}
			if (res.Steam > 0)
			{
				_resourceCollectEffect(ResourceId.Steam, (int)res.Steam, position);
			}
		}

		private void PlayPickedArtifact(Vector position, int artifact)
		{
			Debug.LogWarning("PlayPickedArtifact=" + artifact + " at " + position.ToString());
		}
	}
}
