using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client.Net;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using LocalStorage;

namespace Unity.Net
{
    /// <summary>
    /// The game's context for the network client. It connects over TCP to its endpoints in turn,
    /// on one port unless an endpoint names its own, and keeps local storage in files under DataRoot, one folder per
    /// StoragePrefix. Connection events and the actions queued by Enqueue run on the thread that
    /// calls Update, the game's main thread, so the session needs no queueing of its own.
    /// </summary>
    public abstract class ClientContextBase : IClientContextBase, INotificationContext
    {
        /// <summary>
        /// Folder for everything the game keeps on this device.
        /// </summary>
        public static string DataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelriNex");

        private readonly LogMaker.Factory _logFactory;
        private readonly ILogger _log;
        private readonly string[] _endpoints;
        private readonly int _port;
        /// <summary>
        /// Due actions in the order they were queued; guarded by itself.
        /// </summary>
        private readonly List<KeyValuePair<DateTime, Action>> _queue = new List<KeyValuePair<DateTime, Action>>();
        private FileStorage _storage;
        private string _deviceId;

        protected ClientContextBase(LogMaker.Factory logFactory, IEnumerable<string> endpoints, int port, bool https)
        {
            _logFactory = logFactory;
            _log = logFactory.GetClassLogger(typeof(ClientContextBase));
            _endpoints = endpoints.ToArray();
            _port = port;
            if (https)
                _log.Warn("TLS is not supported; connecting without it");
        }

        /// <summary>
        /// Names the storage folder; set it before the storage is created.
        /// </summary>
        public string StoragePrefix { get; set; }

        /// <summary>
        /// True once the created storage is usable.
        /// </summary>
        public bool Loaded { get; private set; }

        public DateTime CreateStorageTime { get; private set; }

        /// <summary>
        /// Connections hand their events to Update, so nothing needs queueing again.
        /// </summary>
        public bool RequiresEnqueue
        {
            get { return false; }
        }

        /// <summary>
        /// Made once and kept in DataRoot; null when it can be neither read nor written.
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (_deviceId == null)
                {
                    var path = Path.Combine(DataRoot, "device-id");
                    try
                    {
                        if (File.Exists(path))
                        {
                            _deviceId = File.ReadAllText(path).Trim();
                        }
                        else
                        {
                            Directory.CreateDirectory(DataRoot);
                            _deviceId = Guid.NewGuid().ToString("N");
                            File.WriteAllText(path, _deviceId);
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, "No device id");
                        _deviceId = null;
                    }
                }
                return _deviceId;
            }
        }

        public string DataFolder
        {
            get { return Path.Combine(DataRoot, "Data"); }
        }

        public abstract bool Local { get; }
        public abstract string Add(int id, DateTime when, string text);
        public abstract void Remove(int id);
        public abstract string Render(INotification notification);

        public virtual void Enqueue(Action action, TimeSpan delay)
        {
            Post(action, DateTime.UtcNow + delay);
        }

        /// <summary>
        /// Runs the queued actions that are due, in the order they were queued.
        /// </summary>
        public void Update()
        {
            var now = DateTime.UtcNow;
            List<Action> due = null;
            lock (_queue)
            {
                for (int i = 0; i < _queue.Count;)
                {
                    if (_queue[i].Key > now)
                    {
                        i++;
                        continue;
                    }
                    if (due == null)
                        due = new List<Action>();
                    due.Add(_queue[i].Value);
                    _queue.RemoveAt(i);
                }
            }
            if (due == null)
                return;
            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Queued action failed");
                }
            }
        }

        /// <summary>
        /// Tries the endpoints in order on a worker thread; callback runs in Update with the
        /// connection and its endpoint, or with null and the endpoints tried.
        /// </summary>
        public void Connect(Action<IConnection, string> callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                foreach (var host in _endpoints)
                {
                    // An endpoint may name its own port ("host:port").
                    var endPoint = host.Contains(":") ? host : host + ":" + _port;
                    var colon = endPoint.LastIndexOf(':');
                    try
                    {
                        var client = new TcpClient();
                        client.Connect(endPoint.Substring(0, colon), int.Parse(endPoint.Substring(colon + 1)));
                        var connection = new MainThreadConnection(this, new TcpConnection(client.Client, _logFactory.GetClassLogger(typeof(TcpConnection))));
                        Post(() => callback(connection, endPoint), DateTime.MinValue);
                        return;
                    }
                    catch (Exception e)
                    {
                        _log.Warn("Connect to {0} failed: {1}", endPoint, e.Message);
                    }
                }
                Post(() => callback(null, string.Join(",", _endpoints)), DateTime.MinValue);
            });
        }

        public LogMaker.Factory CreateLogFactory()
        {
            return _logFactory;
        }

        public IStorage CreateStorage()
        {
            CreateStorageTime = DateTime.UtcNow;
            _storage = new FileStorage();
            var folder = Path.Combine(Path.Combine(DataRoot, "Storage"), string.IsNullOrEmpty(StoragePrefix) ? "default" : Uri.EscapeDataString(StoragePrefix));
            try
            {
                _storage.Open(folder);
                Loaded = true;
            }
            catch (Exception e)
            {
                _log.Error(e, "Storage not loaded from " + folder);
            }
            return _storage;
        }

        /// <summary>
        /// A storage that could not be opened goes on in memory only.
        /// </summary>
        public void ResetNotLoadedStorage()
        {
            if (Loaded || _storage == null)
                return;
            _storage.Reset();
            Loaded = true;
        }

        public INotificationContext CreateNotificationContext()
        {
            return this;
        }

        private void Post(Action action, DateTime due)
        {
            lock (_queue)
                _queue.Add(new KeyValuePair<DateTime, Action>(due, action));
        }

        /// <summary>
        /// Hands a connection's events to Update.
        /// </summary>
        private sealed class MainThreadConnection : IConnection
        {
            private readonly ClientContextBase _context;
            private readonly IConnection _connection;

            public MainThreadConnection(ClientContextBase context, IConnection connection)
            {
                _context = context;
                _connection = connection;
                connection.Data += reader => _context.Post(() =>
                {
                    if (Data != null)
                        Data(reader);
                }, DateTime.MinValue);
                connection.Closed += () => _context.Post(() =>
                {
                    if (Closed != null)
                        Closed();
                }, DateTime.MinValue);
            }

            public event Action<ByteReader> Data;
            public event Action Closed;

            public IPEndPoint RemoteEndPoint
            {
                get { return _connection.RemoteEndPoint; }
            }

            public IPEndPoint LocalEndPoint
            {
                get { return _connection.LocalEndPoint; }
            }

            public void SendData(byte[] data, int offset, int count)
            {
                _connection.SendData(data, offset, count);
            }

            public void Start()
            {
                _connection.Start();
            }

            public void StopReceiving()
            {
                _connection.StopReceiving();
            }
        }
    }
}
