/*
 * Runs the client side of a fight. An attack request gets a fresh request id, and the server
 * answers with Victim or AttackFailed; only an answer carrying the current id builds a Battle. The
 * caller then calls Start, drives Tick until it returns false, and calls Close. Tick streams
 * recorded actions to the server every 128 ticks, and finish or cancel clears the id. Replays come
 * from the server, from the last local battle or from a fake tutorial battle, and a server replay
 * waits until a matching config exists.
 */
using System;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using Model;
using Model.Types;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	public class BattleService : BaseService, IBattleEvents
	{
		/// <summary>
		/// Source of request ids. It is pre-incremented, so the first id is 1 and 0 stays free to
		/// mean "no request" in _requestId.
		/// </summary>
		private int _requestIdGen;
		private int _requestId = 0;
		/// <summary>
		/// Number of recorded actions already handed to the server. SendActions sends only the
		/// actions after it, and Start resets it to 0.
		/// </summary>
		private int _sentPosition;

		/// <summary>
		/// Config captured when the request id was issued. Victim builds the battle with it even if
		/// the config has changed before the answer arrives.
		/// </summary>
		private Config _requestConfig;

		public Battle Battle { get; private set; }
		public bool Fighting { get { return Battle != null && !Battle.Stopped; } }

		public DateTime RequestTime { get; private set; }
		public bool WaitingForFinish { get; private set; }

		public bool HasRequest { get { return _requestId != 0; } }

		private readonly ILogger _log;
		/// <summary>
		/// Outgoing battle calls go through a tee, so each start, action batch and finish is
		/// written to CommandsLog and also sent over the session.
		/// </summary>
		private readonly IBattle _battle;

		private bool _test;
		private CampaignLevel _level;
		/// <summary>
		/// Mail message id of a revenge attack, null otherwise. Start uses it to mark that defence
		/// message as revenged.
		/// </summary>
		private long? _messageId;

		/// <summary>
		/// Id of the replay being waited for. None means no replay is pending, and answers for any
		/// other id are dropped.
		/// </summary>
		private ObjectId _waitingReplay;
		/// <summary>
		/// Kept after Close so that ReplayLastBattle can still rebuild it.
		/// </summary>
		private Battle _lastBattle;
		public Action OnFinishAction;
		private bool _shipArmy;

		#pragma warning disable 0067
		public event Action<Battle, bool> VictimFound;
		public event Action<AttackResult> AttackFailed;
		public event Action<Battle> ReplayReceived;
		public event Action BattleStopped;
		#pragma warning restore 0067

		#region Constructor

			internal BattleService(Mediator mediator)
				: base(mediator)
			{
				_log = LogMaker.GetClassLogger(LogFactory, typeof(BattleService));

				mediator.BattleReleased += BattleReleased;
				// A disconnect and a re-entry both clear the pending finish state and discard
				// OnFinishAction without running it.
				mediator.Session.Disconnected += ResetOnConnect;
				mediator.Entered += ResetOnConnect;

				_battle = new BattleTee(new BattleLogger(CommandsLog), new BattleProxy(Session, ObjectId.None));

				// Incoming battle events pass through a logging tee and then reach this class's
				// IBattleEvents methods.
				Session.ListenHandler(18, new BattleEventsHandler(new BattleEventsTee(new BattleEventsLogger(CommandsLog), this), _log));

				Config.OldConfigsUpdated += OldConfigsUpdated;
			}

		#endregion

		private void ResetOnConnect()
		{
			WaitingForFinish = false;
			OnFinishAction = null;
		}

		void IBattleEvents.Victim(int requestId, ObjectId id, uint hash, Attacker attacker, Defender defender, BelriNex.Model.User.UserInfo defenderInfo, BelriNex.Model.Clan.ClanInfo defenderClan, bool pve)
		{
			// Defender data is cached before the checks, so it is kept even when the answer is
			// ignored.
			if (defenderInfo.Valid())
				Info.User.Upsert(defenderInfo);
			if (defenderClan.Valid())
				Info.Clan.Upsert(defenderClan);

			if (Fighting)
			{
				_log.Warn("Victim found when battle is active");
				return;
			}
			// Stale answers are dropped, for example those for a request replaced by a newer
			// NextRequestId or cleared by Close.
			if (_requestId != requestId)
			{
				_log.Warn("received victim with wrong requestid");
				return;
			}
			_log.Debug("Victim found: {0}", id);
			// A hash mismatch is only logged; the battle still starts with the config captured at
			// request time.
			if (hash != _requestConfig.DataHash)
			{
				_log.Error("Invalid config hash: {0} vs {1}", hash, _requestConfig.DataHash);
			}
			StartBattle(attacker, defender, _requestConfig, pve, false);
		}

		void IBattleEvents.AttackFailed(int requestId, AttackResult result)
		{
			if (Fighting)
			{
				_log.Warn("AttackFailed when battle is active");
				return;
			}
			if (_requestId != requestId)
			{
				_log.Warn("Received AttackFailed with wrong requestid");
				return;
			}
			_requestId = 0;

			Battle = null;

			_log.Warn("Failed to find victim: {0}", result);

			if (AttackFailed != null)
				AttackFailed(result);
		}

		/// <summary>
		/// Runs the pending finish action at most once and then clears it.
		/// </summary>
		private void BattleReleased()
		{
			WaitingForFinish = false;
			if (OnFinishAction != null)
			{
				OnFinishAction();
				OnFinishAction = null;
			}
		}

		/// <summary>
		/// With doIt false, only the check runs and its result is returned. With doIt true and Ok,
		/// a request is sent. A non-null messageId marks a revenge: PrepareAttack is told of it,
		/// and 0 is sent when there is none.
		/// </summary>
		public AttackResult Attack(bool doIt, ObjectId victimId, long? messageId = null)
		{
			if (messageId != null && _requestId != 0)
				_log.Warn("already have request id!");

			if (messageId != null && !victimId.Valid)
				_log.Warn("Revenge to invalid user: {0}", victimId);

			var result = CityActions.PrepareAttack(City.User, messageId != null, false, doIt);

			if (doIt)
			{
				if (result == AttackResult.Ok)
				{
					_level = null;
					_messageId = messageId;
					_shipArmy = false;
					var weapons = Attacker.MakeWeapons(User.City.Weapons, User.City.Research, null);
					UserProxy.Attack(NextRequestId(), User.City.Now, messageId ?? 0L, weapons);
				}
				else
					_log.Warn("Attack failed: {0}", result);
			}
			return result;
		}

		public AttackResult PveAttack(CampaignLevel level, bool shipArmy, bool doIt)
		{
			if (_requestId != 0)
				_log.Warn("already have request id!");

			CampaignLevelStatus status;
			var result = User.Pve.CheckAttack(level, shipArmy, out status, false);
			if (doIt)
			{
				if (result == AttackResult.Ok)
				{
					_level = level;
					_messageId = null;
					_shipArmy = shipArmy;
					// With shipArmy, the ship's units are added to the weapons; otherwise no extra
					// units are passed.
					var weapons = Attacker.MakeWeapons(User.City.Weapons, User.City.Research, shipArmy ? User.Pve.Map.Ship.Units : null);
					UserProxy.PveAttack(NextRequestId(), User.City.Now, level.Campaign.Id, level.Id, shipArmy, weapons);
				}
				else
					_log.Error("Pve attack {0} failed: {1}", level, result);
			}
			return result;
		}

		/// <summary>
		/// Builds a local replay of two units attacking the player's own city from the edge nearest
		/// the turret, and returns that spawn point.
		/// </summary>
		public FVector FakeReplay()
		{
			if (_requestId != 0)
				_log.Warn("Already have request id!");

			var weaponList = new WeaponList(_log, WeaponType.Unit);
			var count = 2;
			weaponList.Change(Config.Config, 10, count, false);

			Battle = new Battle(BattleSerialization, Config.Config, LogFactory, BattleMode.Replay)
			{
				Attacker = new Attacker(ObjectId.Bad, false, 1, ObjectId.None, 0, 0, Enumerable.Repeat(weaponList, 1), User.City.Research, Weapon.EmptyWeapons, null),
				Defender = DefenderUtils.Make(User.Id, 1, User.City.Buildings.HqLevel(), User.League, User.Rating, User.City, Weapon.EmptyWeapons),
				Pve = false
			};

			var turretPos = GetTutorialTurretPosition();
			Battle.Summary.ConfigHashes = Config.Config.Hashes;

			// Two rows of four edge points; the point at index n and the point at n + 4 lie on the
			// same side.
			var poses = new FVector[]
			{
				new FVector(43, 21), new FVector(1, 21), new FVector(21, 43), new FVector(21, 1),
				new FVector(43, 23), new FVector(1, 23), new FVector(23, 43), new FVector(23, 1),
			};

			int posI = 0;
			// Keeps the nearest of the first four points; on a tie the earlier point wins.
			for (int i = 1; i < 4; i++)
			{
				if (turretPos.SDistanceTo256(poses[posI]) > turretPos.SDistanceTo256(poses[i]))
					posI = i;
			}

			// Unit i spawns near poses[i * 4 + posI] at tick value TotalTicks - i * 15. With posI
			// 1, unit 0 spawns near (1, 21) at TotalTicks and unit 1 near (1, 23) at TotalTicks -
			// 15, each randomly offset by Rand.
			for (int i = 0; i != count; ++i)
				Battle.Actions.WriteUnit(Battle.TotalTicks - i * 15, 0, poses[i * 4 + posI].Rand((FInt)0.8f, SimpleRandom.Instance));
			Battle.Actions.WriteStop(0);

			Battle.Fake = true;

			Battle.Init();

			// The replay reaches ReplayReceived only after this queued check finds a config.
			this.Mediator.Enqueue(CheckReplayReady, TimeSpan.Zero);

			return poses[posI];
		}

		public FVector GetTutorialTurretPosition()
		{
			return User.City.Buildings.FindByDescripitionId(12).Position;
		}

		/// <summary>
		/// Makes the same choice of spawn point as FakeReplay, without building a battle.
		/// </summary>
		public FVector GetTutorialRobotsPosition()
		{
			var turretPos = GetTutorialTurretPosition();
			var poses = new FVector[]
			{
				new FVector(43, 21), new FVector(1, 21), new FVector(21, 43), new FVector(21, 1),
				new FVector(43, 23), new FVector(1, 23), new FVector(23, 43), new FVector(23, 1),
			};

			int posI = 0;
			for (int i = 1; i < 4; i++)
			{
				if (turretPos.SDistanceTo256(poses[posI]) > turretPos.SDistanceTo256(poses[i]))
					posI = i;
			}

			return poses[posI];

		}

		public void Replay(ObjectId battleId)
		{
			if (_requestId != 0)
				_log.Warn("Already have request id!");

			_waitingReplay = battleId;
			// The answer goes through HandleBattleReplay, which drops it if another replay, a new
			// request or Close has replaced the wait.
			Info.RequestBattleProfile(battleId, battle => HandleBattleReplay(battleId, battle));
		}

		/// <summary>
		/// Replays the battle last started here (kept after Close) from its recorded actions;
		/// ReplayReceived hands the replay on as for a replay from the server.
		/// </summary>
		public void ReplayLastBattle()
		{
			if (_lastBattle == null)
			{
				_log.Warn("No battle to replay");
				return;
			}

			Battle = new Battle(BattleSerialization, _lastBattle.Config, LogFactory, BattleMode.Replay)
			{
				Attacker = _lastBattle.Attacker,
				Defender = _lastBattle.Defender,
				Pve = _lastBattle.Pve
			};
			// ActionsAfter(0) gives every recorded action, so the replay runs from the start.
			Battle.Actions.AddActions(_lastBattle.Actions.ActionsAfter(0));
			Battle.Init();

			if (ReplayReceived != null)
				ReplayReceived(Battle);
		}

		/// <summary>
		/// Requires Battle to be set. In a real battle, a PvP attack resets the user's shield and
		/// streaming starts from position 0.
		/// </summary>
		public void Start()
		{
			Battle.Start();

			if (Battle.Mode == BattleMode.Battle)
			{
				if (!Battle.Pve)
					User.ResetShield();
				_sentPosition = 0;
				SendStart();

				if (_messageId != null)
				{
					// The message is written back at the same index so that Mail.Defences holds
					// the flagged entry.
					var index = Mail.Defences.IndexOf(_messageId.Value);
					if (index >= 0)
					{
						var message = Mail.Defences[index];
						var summary = message.Body as BattleSummaryEx;
						if (summary != null)
						{
							summary.Flags |= BattleFlags.Revenged;
							Mail.Defences[index] = message;
						}
					}
				}
			}
		}

		public void Stop()
		{
			if (Battle.Mode == BattleMode.Battle)
				Battle.ShouldStop();
		}

		/// <summary>
		/// A request still open is cancelled; _lastBattle is kept.
		/// </summary>
		public void Close()
		{
			_waitingReplay = ObjectId.None;
			if (_requestId != 0)
				SendCancel();
			Battle = null;
		}

		/// <summary>
		/// Returns true while the battle keeps running, and false once it stops or when none is
		/// running.
		/// </summary>
		public bool Tick()
		{
			if (!Fighting)
				return false;

			var ok = Battle.Tick();

			if (Battle.Mode == BattleMode.Battle)
			{
				// Every 128 ticks (for example at 256, 128 and 0 ticks left), an idle marker is
				// recorded if the tick succeeded, and pending actions are sent.
				if ((Battle.TicksLeft & 127) == 0)
				{
					if (ok)
					{
						if (Battle.Recording)
							Battle.Actions.WriteIdle(Battle.TicksLeft);
					}

					SendActions();
				}
			}

			if (!ok)
			{
				DoStop();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Test battles use the current config and send nothing to the server; SendFinish and
		/// SendCancel still clear the request id.
		/// </summary>
		public void Test(Attacker attacker, Defender defender, bool pve)
		{
			StartBattle(attacker, defender, Config.Config, pve, true);
		}

		public void AttackMe(bool resetShield)
		{
			Mediator.UserProxy.AttackMe(resetShield);
		}

		internal int NextRequestId()
		{
			_waitingReplay = ObjectId.None;
			_requestConfig = Config.Config;
			// Issuing a new id also drops any replay wait, so late replay answers are ignored.
			_requestId = ++_requestIdGen;

			RequestTime = DateTime.UtcNow;

			return _requestId;
		}

		private void StartBattle(Attacker attacker, Defender defender, Config config, bool pve, bool test)
		{
			_test = test;

			Battle = new Battle(BattleSerialization, config, LogFactory, BattleMode.Battle)
			{
				Attacker = attacker,
				Defender = defender,
				Pve = pve
			};

			Battle.Init();
			_lastBattle = Battle;

			if (VictimFound != null)
				VictimFound(Battle, _messageId != null);
		}

		private void HandleBattleReplay(ObjectId id, Battle battle)
		{
			if (id != _waitingReplay)
				return;

			Battle = battle;

			CheckReplayReady();
		}

		/// <summary>
		/// MakeConfig gives no value until the configs named by the battle's hashes are available.
		/// Until then, OldConfigsUpdated retries the check.
		/// </summary>
		private void CheckReplayReady()
		{
			var config = Config.MakeConfig(Battle.Summary.ConfigHashes);
			if (config != null)
			{
				Battle.UpdateConfig(config.Value);

				if (ReplayReceived != null)
					ReplayReceived(Battle);

				_waitingReplay = ObjectId.None;
			}
		}

		private void OldConfigsUpdated()
		{
			if (_waitingReplay.Valid && Battle != null)
				CheckReplayReady();
		}

		private void SendActions()
		{
			// Sends only the actions not yet sent and moves the position past them. In a test they
			// are not sent but are still counted.
			var data = Battle.Actions.ActionsAfter(_sentPosition);
			if (data.Count >= 0)
			{
				if (!_test)
					_battle.Actions(data);
				_sentPosition += data.Count;
			}
		}

		private void DoStop()
		{
			if (Battle.Mode == BattleMode.Battle)
			{
				// Damage is computed once and used for both the local user update and the finish
				// message; the remaining actions are flushed before the finish.
				var damage = Battle.MakeDamage();
				User.AttackDone(Battle.Summary, damage, Battle.Pve, Mediator.Editor == null && !_test, _shipArmy);
				User.Complete(User.Now);

				SendActions();
				SendFinish(damage);
			}
			else if (Battle.Fake)
			{
				// A fake battle's graves are added to the city locally and also sent to the
				// server.
				var graves = Battle.MakeDamage().Graves;
				User.City.Obstacles.AddGraves(graves, true);
				Mediator.UserProxy.AddGraves(graves);
			}

			if (BattleStopped != null)
				BattleStopped();
		}

		private void SendStart()
		{
			if (!_test)
				_battle.Start();
		}

		private void SendFinish(BattleDamage damage)
		{
			if (_requestId == 0 && !_test)
			{
				_log.Warn("Finish when requestId 0");
				return;
			}

			if (!_test)
			{
				var result = new BattleResult
				{
					When = User.Now,
					Summary = Battle.Summary,
					Damage = damage
				};
				_battle.Finish(_requestId, result);

				// Stays true until BattleReleased or a reconnect clears it.
				WaitingForFinish = true;

				if (_level != null)
				{
					User.Pve.UpdateLevelStatus(_level.Campaign.Id, _level.Id, Battle.Summary.Stars, Battle.Summary.Resources);
				}
			}

			_requestId = 0;
		}

		private void SendCancel()
		{
			if (_requestId == 0 && !_test)
			{
				_log.Warn("Cancel when requestId 0");
				return;
			}

			// With no connection, nothing is sent and WaitingForFinish is left unchanged; the id
			// is cleared either way.
			if (!Mediator.Session.Active)
			{
				DebugLog.Log.Info("cancel when no connection. Don't send cancel to server");
			}
			else if (!_test)
			{
				UserProxy.CancelAttack(_requestId);
				WaitingForFinish = true;
			}

			_requestId = 0;
		}
	}
}
