// Stand-in for FishNet's networked objects: NetworkObject (spawn state, id, owner), NetworkBehaviour and SyncVar.
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>The network identity of a GameObject hierarchy: spawned on the server with an ObjectId and an owner.</summary>
    public class NetworkObject : MonoBehaviour
    {
        // A clone made by Instantiate copies these fields, but the server's table still names the original, so the clone is not spawned.
        private ServerManager server;
        private int objectId = -1;
        private NetworkConnection owner;

        public bool IsSpawned => server != null && server.IsSpawned(objectId, this);
        public int ObjectId => IsSpawned ? objectId : -1;
        public NetworkConnection Owner => IsSpawned && owner != null ? owner : NetworkConnection.Empty;
        public bool IsServerInitialized => IsSpawned && server.Started;
        public bool IsClientInitialized => IsSpawned && server.NetworkManager.IsClientStarted;
        public bool IsHostInitialized => IsServerInitialized && IsClientInitialized;

        /// <summary>True when the local client owns this object.</summary>
        public bool IsOwner
        {
            get
            {
                if (!IsSpawned || !Owner.IsActive) return false;
                ClientManager client = server.NetworkManager.ClientManager;
                return client.Started && ReferenceEquals(Owner, client.Connection);
            }
        }

        /// <summary>Spawns this object and the network objects nested under it on the running server.</summary>
        public void Spawn(NetworkConnection ownerConnection = null)
        {
            if (IsSpawned) return;
            ServerManager sm = InstanceFinder.ServerManager;
            if (sm == null || !sm.Started)
            {
                Debug.LogWarning("Cannot spawn " + name + " because the server is not active.");
                return;
            }
            var spawnedNow = new List<NetworkObject>();
            foreach (NetworkObject nob in GetComponentsInChildren<NetworkObject>(true))
            {
                if (nob.IsSpawned) continue;
                nob.server = sm;
                nob.objectId = sm.AddSpawned(nob);
                nob.owner = ownerConnection;
                spawnedNow.Add(nob);
            }
            foreach (NetworkObject nob in spawnedNow)
            {
                foreach (NetworkBehaviour nb in nob.Behaviours()) nb.OnStartServer();
                if (nob.IsClientInitialized)
                {
                    foreach (NetworkBehaviour nb in nob.Behaviours()) nb.OnStartClient();
                }
            }
        }

        /// <summary>Despawns this object (and nested network objects) and destroys its GameObject.</summary>
        public void Despawn()
        {
            if (!IsSpawned) return;
            foreach (NetworkObject nob in GetComponentsInChildren<NetworkObject>(true))
            {
                if (!nob.IsSpawned) continue;
                if (nob.IsClientInitialized)
                {
                    foreach (NetworkBehaviour nb in nob.Behaviours()) nb.OnStopClient();
                }
                foreach (NetworkBehaviour nb in nob.Behaviours()) nb.OnStopServer();
                nob.server.RemoveSpawned(nob.objectId);
            }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (IsSpawned) server.RemoveSpawned(objectId);
        }

        private List<NetworkBehaviour> Behaviours()
        {
            var list = new List<NetworkBehaviour>();
            foreach (NetworkBehaviour nb in GetComponentsInChildren<NetworkBehaviour>(true))
                if (ReferenceEquals(nb.GetComponentInParent<NetworkObject>(true), this)) list.Add(nb);
            return list;
        }
    }

    /// <summary>A behaviour of a networked object; its network state is its NetworkObject's.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The NetworkObject on this GameObject or a parent; if none, one is added to the topmost GameObject above that holds a NetworkBehaviour.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (gameObject == null) return null;
                NetworkObject nob = GetComponentInParent<NetworkObject>(true);
                if (nob != null) return nob;
                Transform root = transform;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<NetworkBehaviour>() != null) root = t;
                return root.gameObject.AddComponent<NetworkObject>();
            }
        }

        public int ObjectId => NetworkObject == null ? -1 : NetworkObject.ObjectId;

        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;

        public bool IsServerInitialized => NetworkObject != null && NetworkObject.IsServerInitialized;

        public bool IsHostInitialized => NetworkObject != null && NetworkObject.IsHostInitialized;

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
    }
}
namespace FishNet.Object.Synchronizing
{
    /// <summary>A value that the server keeps in sync; OnChange reports each change.</summary>
    public class SyncVar<T>
    {
        public delegate void OnChanged(T prev, T next, bool asServer);

        private T value;

        public SyncVar() { }
        public SyncVar(T initialValue) { value = initialValue; }

        public event OnChanged OnChange;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T prev = this.value;
                this.value = value;
                OnChange?.Invoke(prev, value, InstanceFinder.IsServerStarted);
            }
        }
    }
}
