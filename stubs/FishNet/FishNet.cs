// Stand-in for FishNet: server and local client in one process.
using System;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Object;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Transporting
{
    /// <summary>
    /// Only Reliable is defined; FishNet's Channel also has Unreliable.
    /// </summary>
    public enum Channel { Reliable }
}
namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}
namespace FishNet.Connection
{
    /// <summary>One client as the server sees it: the host's own client, or a remote one the host added.</summary>
    public class NetworkConnection
    {
        private readonly ServerManager server;

        internal NetworkConnection(int clientId, bool isLocalClient, ServerManager server)
        {
            ClientId = clientId;
            IsLocalClient = isLocalClient;
            this.server = server;
            IsActive = server != null;
            IsAuthenticated = IsActive;
        }

        internal static NetworkConnection Empty { get; } = new NetworkConnection(-1, false, null);

        public int ClientId { get; }
        public bool IsActive { get; private set; }
        public bool IsAuthenticated { get; private set; }
        public bool IsLocalClient { get; }

        /// <summary>Broadcasts this remote client received from the server, read back from the wire.</summary>
        public List<object> ReceivedBroadcasts { get; } = new List<object>();

        /// <summary>Sends a broadcast from this client to the server, as ClientManager.Broadcast does for the local client.</summary>
        public void SendToServer<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!IsActive) throw new InvalidOperationException("Connection " + ClientId + " is not active.");
            byte[] data = Serialize(message);
            server.NetworkManager.Deliver(() => server.Receive<T>(this, data, channel));
        }

        internal void Receive<T>(byte[] data, Channel channel) where T : struct, IBroadcast
        {
            if (!IsActive) return;
            // A remote client here is an object in this same process. What the server sends it is
            // read back and kept in ReceivedBroadcasts, whereas FishNet would pass it through the
            // transport to the client's machine.
            if (IsLocalClient) server.NetworkManager.ClientManager.Receive<T>(data, channel);
            else ReceivedBroadcasts.Add(new Reader(data).Read<T>());
        }

        internal static byte[] Serialize<T>(T message)
        {
            var writer = new Writer();
            writer.Write(message);
            return writer.ToArray();
        }

        public override string ToString() => "Id [" + ClientId + "]" + (IsLocalClient ? " (local)" : "");
    }
}
namespace FishNet.Managing
{
    /// <summary>Holds the server, client and time managers on one GameObject; StartHost runs server and local client here.</summary>
    public class NetworkManager : MonoBehaviour
    {
        private static NetworkManager current;
        private readonly Queue<Action> deliveries = new Queue<Action>();

        internal static NetworkManager Current => current;

        public ServerManager ServerManager { get; private set; }
        public ClientManager ClientManager { get; private set; }
        public TimeManager TimeManager { get; private set; }
        public PrefabObjects SpawnablePrefabs { get; set; } = new PrefabObjects();

        public bool IsServerStarted => ServerManager != null && ServerManager.Started;
        public bool IsClientStarted => ClientManager != null && ClientManager.Started;

        private void Awake()
        {
            Setup();
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(current, this)) current = null;
        }

        /// <summary>Starts the server, then connects the local client to it.</summary>
        public void StartHost()
        {
            Setup();
            ServerManager.StartConnection();
            ClientManager.StartConnection();
        }

        private void Setup()
        {
            if (current == null) current = this;
            if (ServerManager != null) return;
            ServerManager = gameObject.AddComponent<ServerManager>();
            ClientManager = gameObject.AddComponent<ClientManager>();
            TimeManager = gameObject.AddComponent<TimeManager>();
            ServerManager.NetworkManager = this;
            ClientManager.NetworkManager = this;
        }

        // A broadcast is handed over at the next network tick, never inside the call that sends it.
        internal void Deliver(Action delivery) => deliveries.Enqueue(delivery);

        // The tick, once a frame: hands over what was sent before it; what a handler sends waits for the next one.
        private void Update()
        {
            for (int n = deliveries.Count; n > 0; n--)
            {
                Action next = deliveries.Dequeue();
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
namespace FishNet.Managing.Server
{
    public class ServerManager : MonoBehaviour
    {
        private readonly Dictionary<Type, List<(Delegate handler, bool requireAuthentication)>> handlers =
            new Dictionary<Type, List<(Delegate, bool)>>();
        private readonly Dictionary<int, FishNet.Object.NetworkObject> spawned = new Dictionary<int, FishNet.Object.NetworkObject>();
        private int nextClientId;
        private int nextObjectId = 1;

        public NetworkManager NetworkManager { get; internal set; }
        public bool Started { get; private set; }

        /// <summary>Connected clients by ClientId, the host's own client included.</summary>
        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();

        public bool StartConnection()
        {
            if (Started) return true;
            // Started turns true within this call, with no transport involved. In FishNet the
            // server counts as started only once its transport reports that state, after
            // StartConnection has returned.
            Started = true;
            NetworkManager.TimeManager.StartTicking();
            return true;
        }

        /// <summary>Connects a remote client (for the host); it can send broadcasts with SendToServer.</summary>
        public NetworkConnection ConnectRemoteClient()
        {
            if (!Started) throw new InvalidOperationException("The server is not started.");
            return AddConnection(false);
        }

        internal NetworkConnection AddConnection(bool isLocalClient)
        {
            var conn = new NetworkConnection(nextClientId++, isLocalClient, this);
            Clients[conn.ClientId] = conn;
            return conn;
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true) where T : struct, IBroadcast
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new List<(Delegate, bool)>();
            if (list.Exists(e => e.handler.Equals(handler))) return;
            list.Add((handler, requireAuthentication));
        }

        /// <summary>Sends a broadcast to every connected client.</summary>
        public void Broadcast<T>(T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started)
            {
                Debug.LogWarning("Cannot send broadcast " + typeof(T).Name + " to clients because the server is not active.");
                return;
            }
            byte[] data = NetworkConnection.Serialize(message);
            foreach (NetworkConnection conn in new List<NetworkConnection>(Clients.Values))
            {
                if (requireAuthenticated && !conn.IsAuthenticated) continue;
                NetworkManager.Deliver(() => conn.Receive<T>(data, channel));
            }
        }

        internal void Receive<T>(NetworkConnection conn, byte[] data, Channel channel) where T : struct, IBroadcast
        {
            if (!Started || !handlers.TryGetValue(typeof(T), out var list) || list.Count == 0) return;
            T message = new Reader(data).Read<T>();
            foreach (var (handler, requireAuthentication) in list.ToArray())
            {
                if (requireAuthentication && !conn.IsAuthenticated) continue;
                ((Action<NetworkConnection, T, Channel>)handler)(conn, message, channel);
            }
        }

        internal int AddSpawned(FishNet.Object.NetworkObject nob)
        {
            int id = nextObjectId++;
            spawned[id] = nob;
            return id;
        }

        internal bool IsSpawned(int objectId, FishNet.Object.NetworkObject nob) =>
            spawned.TryGetValue(objectId, out var found) && ReferenceEquals(found, nob);

        internal void RemoveSpawned(int objectId) => spawned.Remove(objectId);
    }
}
namespace FishNet.Managing.Client
{
    public class ClientManager : MonoBehaviour
    {
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        public NetworkManager NetworkManager { get; internal set; }
        public bool Started { get; private set; }

        /// <summary>This client's connection; the server's Clients hold the same object.</summary>
        public NetworkConnection Connection { get; private set; } = NetworkConnection.Empty;

        /// <summary>Connects the local client to the server of this process.</summary>
        public bool StartConnection()
        {
            if (Started) return true;
            ServerManager server = NetworkManager.ServerManager;
            if (!server.Started)
            {
                Debug.LogWarning("Cannot start the client: there is no server to connect to.");
                return false;
            }
            // The client can join only the server of this same process, and that server must
            // already be started. FishNet's client connects through its transport to a server
            // address, which may be on another machine.
            Connection = server.AddConnection(true);
            Started = true;
            return true;
        }

        public void RegisterBroadcast<T>(Action<T, Channel> handler) where T : struct, IBroadcast
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new List<Delegate>();
            if (!list.Contains(handler)) list.Add(handler);
        }

        /// <summary>Sends a broadcast to the server.</summary>
        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started)
            {
                Debug.LogWarning("Cannot send broadcast " + typeof(T).Name + " to the server because the client is not active.");
                return;
            }
            byte[] data = NetworkConnection.Serialize(message);
            NetworkConnection conn = Connection;
            NetworkManager.Deliver(() => NetworkManager.ServerManager.Receive<T>(conn, data, channel));
        }

        internal void Receive<T>(byte[] data, Channel channel) where T : struct, IBroadcast
        {
            if (!Started || !handlers.TryGetValue(typeof(T), out var list) || list.Count == 0) return;
            T message = new Reader(data).Read<T>();
            foreach (Delegate handler in list.ToArray()) ((Action<T, Channel>)handler)(message, channel);
        }
    }
}
namespace FishNet.Managing.Timing
{
    /// <summary>Counts network ticks since the server started, at TickRate ticks per second of unscaled time.</summary>
    public class TimeManager : MonoBehaviour
    {
        private float startTime = -1f;

        public ushort TickRate { get; set; } = 30;
        public double TickDelta => 1.0 / TickRate;
        /// <summary>
        /// Tick is worked out from unscaled time since the server started and needs no update step.
        /// FishNet's TimeManager advances its tick itself in its own update loop.
        /// </summary>
        public uint Tick => startTime < 0f ? 0u : (uint)((Time.unscaledTime - startTime) / TickDelta);

        internal void StartTicking()
        {
            if (startTime < 0f) startTime = Time.unscaledTime;
        }
    }
}
namespace FishNet.Managing.Object
{
    /// <summary>The prefabs the network can spawn, indexed by prefab id.</summary>
    public class PrefabObjects
    {
        /// <summary>
        /// Nothing ever adds to this list, so GetObjectCount is always 0 and GetObject always
        /// throws. In FishNet the spawnable prefabs are the ones registered in the NetworkManager's
        /// prefab collection.
        /// </summary>
        private readonly List<FishNet.Object.NetworkObject> prefabs = new List<FishNet.Object.NetworkObject>();

        public int GetObjectCount() => prefabs.Count;

        public FishNet.Object.NetworkObject GetObject(bool asServer, int id)
        {
            if (id < 0 || id >= prefabs.Count) throw new ArgumentOutOfRangeException(nameof(id), "No spawnable prefab has id " + id + ".");
            return prefabs[id];
        }
    }
}
namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => NetworkManager.Current;

        public static ServerManager ServerManager => NetworkManager == null ? null : NetworkManager.ServerManager;

        public static ClientManager ClientManager => NetworkManager == null ? null : NetworkManager.ClientManager;

        public static TimeManager TimeManager => NetworkManager == null ? null : NetworkManager.TimeManager;

        public static bool IsServerStarted => NetworkManager != null && NetworkManager.IsServerStarted;

        public static bool IsClientStarted => NetworkManager != null && NetworkManager.IsClientStarted;
    }
}
