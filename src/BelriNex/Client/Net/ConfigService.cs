/*
 * Holds the current Config. It fills it from storage when entering, replaces and stores items
 * received from the server, and builds battle configs for the hashes the server reports. For
 * battle items whose hash differs from the current one, MakeConfig uses old versions cached in
 * _oldConfigs. A version not yet cached is requested once through _user.OldConfigs, and null is
 * returned until it arrives. OldConfigs adds the received data to that cache and raises
 * OldConfigsUpdated, so the caller can call MakeConfig again.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Client.Net {
    public class ConfigService : BaseService {
        readonly IUser _user;
        readonly ILogger _log;
        Config _config;
        readonly IIoProvider _ioProvider;
        /// <summary>
        /// Keyed by item and hash. A null value means the version was requested but has not
        /// arrived.
        /// </summary>
        readonly Dictionary<KeyValuePair<ConfigItemId, uint>, byte[]> _oldConfigs = new Dictionary<KeyValuePair<ConfigItemId, uint>, byte[]>();

        internal ConfigService(Mediator mediator, IUser user) : base(mediator) {
            _user = user;
            _log = LogMaker.GetClassLogger(LogFactory, typeof(ConfigService));
            _config = new Config();
            _ioProvider = new ConfigIo();
            _config.Create(LogFactory, _ioProvider);
        }

        public event Action<ConfigItemId> Updated;

        public event Action OldConfigsUpdated;

        public Config Config {
            get { return _config; }
        }

        public bool Loaded { get; private set; }

        /// <summary>
        /// Returns null while any differing battle item is unavailable. For example, if two items
        /// differ, one is cached and the other was never seen, the second is recorded as null and
        /// requested, and null is returned. After OldConfigs supplies data whose Crc32 equals the
        /// server hash, the next call finds both and returns the config with the cached items
        /// applied. A cached item is found only if the server hash is the Crc32 of its bytes.
        /// </summary>
        internal Config? MakeConfig(uint[] configHashes) {
            Config config = Config;
            List<OldConfig> obsolete = null;
            List<KeyValuePair<ConfigItemId, byte[]>> cached = null;
            bool none = false;
            foreach (var item in BattleSummaryUtils.BattleConfigs) {
                int id = (int) item;
                var serverHash = configHashes[id];
                var pair = new KeyValuePair<ConfigItemId, uint>(item, serverHash);
                if (serverHash != config[item].DataHash) {
                    byte[] cache;
                    if (_oldConfigs.TryGetValue(pair, out cache)) {
                        if (cache != null) {
                            if (cached == null) {
                                cached = new List<KeyValuePair<ConfigItemId, byte[]>>();
                            }
                            cached.Add(new KeyValuePair<ConfigItemId, byte[]>(item, cache));
                        }
                        else {
                            none = true;
                        }
                    }
                    else {
                        _oldConfigs.Add(pair, null);
                        if (obsolete == null) {
                            obsolete = new List<OldConfig>();
                        }
                        // The request carries the item, the server's hash and the current item's
                        // Sign.
                        obsolete.Add(new OldConfig{Item = item, Hash = serverHash, Sign = config[item].Sign});
                        none = true;
                    }
                }
            }
            if (obsolete != null) {
                _user.OldConfigs(obsolete);
            }

            if (!none) {
                if (cached != null) {
                    foreach (var pair in cached) {
                        var item = Config.Create(pair.Key, LogFactory, _ioProvider);
                        item.InitFromBinary(ThisThread.Reader(pair.Value));
                        config[pair.Key] = item;
                    }
                }
                return config;
            }
            return null;
        }

        /// <summary>
        /// Fills ConfigHashes in ConfigItemId order, using 0 for items missing or invalid in
        /// storage, and sets Loaded false if any were. A stored item whose hash differs from the
        /// current one replaces it and raises Updated.
        /// </summary>
        internal void PrepareEnter(ref EnterData data) {
            var configs = LoadConfig();
            bool loaded = true;
            data.ConfigHashes = new uint[configs.Length];
            for (int i = 0; i != configs.Length; ++i) {
                var item = configs[i];
                if (item != null) {
                    data.ConfigHashes[i] = item.DataHash;
                    if (item.DataHash != Config[item.Id].DataHash)
                    {
                        _config[item.Id] = item;
                        NotifyListeners(item.Id);
                    }
                }
                else {
                    loaded = false;
                    data.ConfigHashes[i] = 0;
                }
            }
            Loaded = loaded;
        }

        /// <summary>
        /// Invalid data is logged and dropped, leaving the current item unchanged. A valid item
        /// replaces the current one and is stored under its id, so LoadConfig finds it on the next
        /// enter.
        /// </summary>
        internal void ConfigItem(ConfigItemId id, byte[] data) {
            _log.Info("HandleConfigItem({0})", id);
            var item = Config.Create(id, LogFactory, _ioProvider);
            var reader = ThisThread.Reader(data);
            if (!item.InitFromBinary(reader)) {
                _log.Error("Invalid {0} received: {1}", id, Output.Bytes(data));
                return;
            }
            _config[id] = item;
            var source = item.DataSource;
            Storage.ListAdd((int)ListId.ConfigItem, (int)id, source, 0, source.Length);
            NotifyListeners(id);
        }

        internal void OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items) {
            foreach (var pair in items) {
                // The key uses the Crc32 of the data, which MakeConfig then looks up by the
                // server's hash.
                _oldConfigs[new KeyValuePair<ConfigItemId, uint>(pair.Key, Hashing.Crc32(pair.Value))] = pair.Value;
            }

            var cb = OldConfigsUpdated;
            if (cb != null)
                cb();
        }

        /// <summary>
        /// Returns one slot per ConfigItemId. Slots with no stored data or with data that fails
        /// InitFromBinary stay null. Stored entries with out-of-range ids are ignored, and a later
        /// entry with the same id overwrites an earlier one. Any exception is logged as a warning
        /// and the items parsed so far are returned.
        /// </summary>
        ConfigItem[] LoadConfig() {
            var items = new ConfigItem[EnumUtils.MapSize<ConfigItemId>()];
            try {
                var reader = new ByteReader();
                var storage = Storage;
                var cache = new byte[items.Length][];
                foreach (var cachedItem in storage.ListLoad((int) ListId.ConfigItem)) {
                    if (cachedItem.Id >= 0 && cachedItem.Id < cache.Length) {
                        cache[cachedItem.Id] = cachedItem.Data;
                    }
                }

                for (int i = 0; i != cache.Length; ++i) {
                    if (cache[i] != null) {
                        var id = (ConfigItemId) i;
                        var data = cache[i];
                        // A single ByteReader is rebound to each entry's bytes instead of creating
                        // a new one per item.
                        reader.Rebind(data);
                        var item = Config.Create(id, LogFactory, _ioProvider);
                        if (item.InitFromBinary(reader)) {
                            items[(int) id] = item;
                        }
                    }
                }
            }
            catch (Exception ex) {
                _log.Warn(ex, "Failed to load stored config: ");
            }
            return items;
        }

        void NotifyListeners(ConfigItemId item) {
            var cb = Updated;
            if (cb != null) {
                cb(item);
            }
        }
    }
}
