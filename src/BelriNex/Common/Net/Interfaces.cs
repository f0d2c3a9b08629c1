/*
 * Game protocol contracts for the user, the city, battles and the PvE map, split into request
 * interfaces and event interfaces for the replies. IUser extends a shared base with entry,
 * attacks, config sync and resets, and IUserEvents answers with city snapshots, config items,
 * entry results and progress updates. ICity takes numbered commands stamped with a DateTime, and
 * ICityEvents.Processed reports a number back. The requestId an attack carries from IUser
 * reappears in IBattleEvents and in IBattle.Finish. IPve edits the PvE map, path, units and
 * quests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BelriNex.Common.Net;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Net;
using Common.Nexus;
using Model.Messages;

namespace BelriNex.Common.Net
{
	public interface IUserEvents
	{
		/// <summary>
		/// Delivers one config item as raw bytes; on the request side an item is named by an int id
		/// and a uint hash.
		/// </summary>
		void ConfigItem(ConfigItemId id, byte[] dataSource);
		void City(DateTime time, TimeSpan delta, int seed, ByteView view);
		void Entered();
		void EnterFailed(FailureReason reason, TimeSpan passed);
		void Payment(Payment payment);
		void BattleFinished(int league, int leagueIndex, int rating);
		/// <summary>
		/// Answers IUser.OldConfigs with id and byte pairs in a single call.
		/// </summary>
		void OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items);
		void Achieved(AchievementId achievementId, int level);
		void PurchaseProcessed(string order);
		void AchievementUpdated(AchievementId achievementId, long value);
		void StatisticsChanged(StatisticId statistic, long value);
		void Shutdown(DateTime shutdown);
	}

	public interface IUser
		: IUserBase
	{
		void Enter(EnterData data);
		void ConfigItem(int id, uint hash);
		void RemoveMail(long id);
		/// <summary>
		/// requestId links this request to the Victim or AttackFailed event of IBattleEvents and to
		/// IBattle.Finish.
		/// </summary>
		void Attack(int requestId, DateTime now, long messageId, Weapon[] weapons);
		void PveAttack(int requestId, DateTime now, int campaign, int level, bool shipArmy, Weapon[] weapons);
		void CancelAttack(int requestId);
		void SkipTime(TimeSpan time, DateTime now);
		void OldConfigs(IList<OldConfig> request);
		void AttackMe(bool resetShield);
		void Reset(bool hide);
		void SetRating(int rating);
		void SeenLeagueChange(int league, int leagueIndex);
		void AddGraves(FVector[] graves);
		void ResetStatistics();
		void ResetAchievements();
	}

	public interface ICityEvents
	{
		void Processed(int command);
		void ServerCity(string result);
	}

	public interface ICity
	{
		/// <summary>
		/// Most city calls open with a command number and a time; SpawnGraves, AddAchievement,
		/// ResetAchievement, AddClanUnits, ChangeLevel, DisarmTraps and AddResource take neither,
		/// and ServerCity takes only a time.
		/// </summary>
		void Build(int command, DateTime when, int type, FVector position, Rotation rotation);
		void Move(int command, DateTime when, int index, FVector p, Rotation rotation);
		void Collect(int command, DateTime when, int index);
		void Upgrade(int command, DateTime when, int index);
		void Produce(int command, DateTime when, int index, int id, int count, ProducerState state);
		void Research(int command, DateTime when, int index, WeaponType type, int id);
		void ImmediateComplete(int command, DateTime when, int index, ProducerState state);
		void ImmediateBuild(int command, DateTime when, int index);
		void Cancel(int command, DateTime when, int workerIndex);
		void Dequeue(int command, DateTime when, int index, int unitIndex, int count, ProducerState state);
		void Rename(int command, DateTime when, string name);
		void ChangeCountry(int command, DateTime when, int country);
		void BuyResource(int command, DateTime when, ResourceId resource, int count);
		void BuyShield(int command, DateTime when, TimeSpan length);
		void BuyGems(int command, DateTime when, int count);
		void ClearRecentDefences(int command, DateTime when);
		void DestroyWeapon(int command, DateTime when, Weapon weapon, bool clan);
		void CollectGraves(int command, DateTime when, int count);
		void RemoveObstacle(int command, DateTime when, int index);
		void ReloadTrap(int command, DateTime when, int index);
		void CollectAchievement(int command, DateTime when, AchievementId achievement);
		void Boost(int command, DateTime when, int index, bool reuse);
		void BoostAll(int cammand, DateTime when, int descriptionId);
		void SpawnGraves(int count);
		void AddAchievement(AchievementId achievement, int value);
		void ResetAchievement(AchievementId achievement);
		void AddClanUnits(int description, int level, int count);
		void ChangeLevel(int index, int level);
		void DisarmTraps();
		void UpdateLayout(int command, DateTime when, int index, Layout layout);
		void ApplyLayout(int command, DateTime when, int index);
		void Tick(int command, DateTime when);
		/// <summary>
		/// Takes the full and obstacles flags; the matching event ICityEvents.ServerCity returns
		/// its result as a string.
		/// </summary>
		void ServerCity(DateTime when, bool full, bool obstacles);
		void AddResource(ResourceId res, int count);
		void Achieved(int command, DateTime when, AchievementId achievement, int level);
	}

	public interface IBattle
	{
		void Start();
		void Actions(ByteView data);
		void Finish(int requestId, BattleResult data);
	}

	public interface IBattleEvents
	{
		/// <summary>
		/// Answers an attack request with the target's id, a hash, both sides and the defender's
		/// user and clan info; pve marks the PvE case.
		/// </summary>
		void Victim(int requestId, ObjectId id, uint hash, BelriNex.Model.Battle.Attacker attacker,
			Defender defender, UserInfo defenderInfo, ClanInfo defenderClan, bool pve);
		void AttackFailed(int requestId, AttackResult result);
	}

	public interface IPve
	{
		/// <summary>
		/// Twelve PvE calls take the time of the action; ResetMap, RevealMap, SetSeenPath,
		/// ResetQuests, Spawn, TakeQuest, CompleteQuest, LoadHold, ResetCampaigns and ResetQuest do
		/// not.
		/// </summary>
		void SetPath(IList<Vector> path, DateTime when);
		void ResetPath(DateTime when);
		void Reveal(Vector point, DateTime when);
		void Collect(Vector point, DateTime when);
		void LoadUnits(Weapon[] clanUnits, Weapon[] units, DateTime when);
		void SinkUnits(int unit, int level, int count, bool clan, DateTime when);
		void ClearEvents(DateTime when);
		void ResetMap();
		void RevealMap();
		void SetSeenPath(SeenPath value);
		void ResetQuests(bool keepTutorial);
		void TapClose(int quest, DateTime when);
		void Spawn(Vector point, int monster);
		void Work(Vector point, DateTime when);
		void TakeQuest(int id);
		void CompleteQuest(int id);
		void UnloadHold(DateTime when);
		void ImmediateSail(bool withExploring, DateTime when);
		void LoadHold(ResourceId resource, int count);
		void ResetCampaigns();
		void CollectReward(DateTime when, int quest);
		void ResetQuest(int id);
	}
}
