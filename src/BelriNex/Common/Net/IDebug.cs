/*
 * Declares the debug commands as one interface of void methods, so no command returns anything to
 * the caller and every argument is an id, count, enum, string or time value.
 */
namespace BelriNex.Common.Net
{
	using global::Common.Geometry;
	using global::Common.Net;
	using Model.Config;
	using Model.Types;
	using System;

    public interface IDebug
    {
        void AttackMe(bool resetShield);

        void Reset(bool hide);

        void SetRating(int rating);

        void ResetStatistics();

        void ResetAchievements();

        void ResetClanWarAttacks();

        void AddAchievement(AchievementId achievementId, int value);

        void ResetAchievement(AchievementId achievementId);

        void SpawnGraves(int count);

        void DisarmTraps();

        /// <summary>
        /// The unit kind is passed as a plain int description, not an enum like the resource
        /// methods use.
        /// </summary>
        void AddClanUnits(
            int description,
            int level,
            int count);

        void ChangeLevel(
            int index,
            int level);

        void AddResource(ResourceId res, int count);

        void LoadHold(ResourceId resource, int count);

        void RevealMap();

        void ResetMap();

        void ResetCampaigns();

        void ResetQuest(int id);

        void ResetQuests(bool keepTutorial);

        void TakeQuest(int id);

        void CompleteQuest(int id);

        /// <summary>
        /// The position uses the shared geometry Vector type, while the monster is passed as a
        /// plain int.
        /// </summary>
        void Spawn(Vector point,
            int monster);

        void Payment(
            UserCredentialsType type, string orderId,
            string itemId);

        /// <summary>
        /// The current time is passed in as a parameter rather than read inside, alongside an array
        /// of tick times.
        /// </summary>
        void SkipTime(TimeSpan time,
            DateTime[] ticks,
            DateTime now);
    }
}
