using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Tests.Model
{
    /// <summary>
    /// Users on the starter config as a client gets it: every item rebuilt from the bytes the
    /// server sends.
    /// </summary>
    internal static class ModelFixture
    {
        public static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);
        public static readonly DateTime Start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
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
            user.ResetNow(Start);
            user.MakeDefault();
            user.Complete(Start);
            return user;
        }
    }
}
