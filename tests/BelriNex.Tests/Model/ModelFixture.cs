/*
 * Builds test users whose config goes through the same bytes a client receives. The starter config
 * is serialized once and shared, each ReceivedConfig call rebuilds a fresh Config from those
 * bytes, and NewUser wraps it in a user with a default city settled at the fixed Start time. The
 * extension helpers then build and train on that user, each advancing its clock by one hour so the
 * work is finished.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Xunit;

namespace BelriNex.Tests.Model
{
    /// <summary>
    /// Users on the starter config as a client gets it: every item rebuilt from the bytes the
    /// server sends.
    /// </summary>
    internal static class ModelFixture
    {
        public static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);
        /// <summary>
        /// Fixed UTC instant so every user's clock starts the same and timing in tests is
        /// repeatable.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>Free spots for 3x3 and 1x1 buildings, far from where MakeDefault places things.</summary>
        public static readonly FVector FreeSpot = new FVector(8.5f, 30.5f), OtherSpot = new FVector(30.5f, 30.5f);
        /// <summary>
        /// Lazy so the starter config is created and serialized once, then shared by every
        /// ReceivedConfig call; a repeated item id keeps the last item's bytes.
        /// </summary>
        private static readonly Lazy<Dictionary<ConfigItemId, byte[]>> Sent = new Lazy<Dictionary<ConfigItemId, byte[]>>(() =>
        {
            var result = new Dictionary<ConfigItemId, byte[]>();
            foreach (var item in StarterConfig.Create(Log))
                result[item.Id] = item.DataSource;
            return result;
        });

        public static Config ReceivedConfig()
        {
            var config = new Config(Log, new ConfigIo());
            // An id in Config.All with no sent bytes makes the dictionary indexer throw; bytes
            // that fail to load throw the sign mismatch error.
            foreach (var id in Config.All)
                if (!config[id].InitFromBinary(new ByteReader(Sent.Value[id])))
                    throw new InvalidOperationException("sign mismatch: " + id);
            return config;
        }

        public static UserSerialization Serialization()
        {
            return new UserSerialization(Log, new SerializationIo(), true, false);
        }

        public static User NewUser()
        {
            var user = new User(Log, Serialization(), ReceivedConfig(), new ObjectId(1, 7L));
            // The clock is set before MakeDefault and Complete, so default placement and
            // completion both happen at Start.
            user.ResetNow(Start);
            user.MakeDefault();
            user.Complete(Start);
            return user;
        }

        public static int IndexOf(this User user, int descriptionId)
        {
            return user.City.Buildings.FindByDescripitionId(descriptionId).Index;
        }

        /// <summary>Builds at a spot and lets the builder finish; returns the building's index.</summary>
        public static int BuildDone(this User user, int descriptionId, FVector spot)
        {
            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, user.Build(user.Config.Building[descriptionId], spot, Rotation.R0, true, out worker));
            // An hour later lets the builder finish; the index assumes the new building was
            // appended last, hence Count - 1.
            user.Complete(user.Now + TimeSpan.FromHours(1));
            return user.City.Buildings.Count - 1;
        }

        /// <summary>Builds barracks and trains warriors and archers until they stand in the camp.</summary>
        public static void TrainArmy(this User user, int warriors, int archers = 0)
        {
            var barracks = user.BuildDone(StarterConfig.Barracks, FreeSpot);
            int level;
            Assert.Equal(ChangeCityReply.Success, user.Produce(barracks, StarterConfig.Warrior, warriors, out level, true));
            if (archers > 0)
                Assert.Equal(ChangeCityReply.Success, user.Produce(barracks, StarterConfig.Archer, archers, out level, true));
            // Advancing an hour lets the queued training finish before callers inspect the army.
            user.Complete(user.Now + TimeSpan.FromHours(1));
        }
    }
}
