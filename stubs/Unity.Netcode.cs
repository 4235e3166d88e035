// Stand-in for the engine's netcode package (Netcode for GameObjects) and its transport. One process:
// the server and every client live in it, so RPCs run at once and variables are shared.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    /// <summary>
    /// Starts the host, server or client, tracks the connected clients and spawns the scene's
    /// network objects. While this process hosts, StartClient stands for another machine joining.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        readonly Dictionary<ulong, NetworkClient> clients = new Dictionary<ulong, NetworkClient>();
        ulong nextClientId = 1;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        public IReadOnlyList<ulong> ConnectedClientsIds => clients.Keys.ToList();
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => clients;
        public IReadOnlyList<NetworkClient> ConnectedClientsList => clients.Values.ToList();
        public NetworkSpawnManager SpawnManager { get; }
        public NetworkSceneManager SceneManager { get; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        public NetworkManager()
        {
            SpawnManager = new NetworkSpawnManager(this);
            SceneManager = new NetworkSceneManager(this);
        }

        void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (Singleton == this)
            {
                Singleton = null;
            }
        }

        bool Started()
        {
            if (IsServer || IsClient)
            {
                Debug.LogWarning("Cannot start: the network is already running.");
            }
            return IsServer || IsClient;
        }

        /// <summary>The server plus the local client 0.</summary>
        public bool StartHost()
        {
            if (Started())
            {
                return false;
            }
            IsServer = IsClient = true;
            Connect(0);
            SpawnSceneObjects();
            return true;
        }

        public bool StartServer()
        {
            if (Started())
            {
                return false;
            }
            IsServer = true;
            SpawnSceneObjects();
            return true;
        }

        /// <summary>
        /// While this process hosts, another machine joins as a new client; otherwise this process is
        /// a client of a host that isn't modelled here.
        /// </summary>
        public bool StartClient()
        {
            if (IsServer)
            {
                Connect(nextClientId++);
                return true;
            }
            if (Started())
            {
                return false;
            }
            IsClient = true;
            return true;
        }

        /// <summary>The client leaves: its player object despawns.</summary>
        public void DisconnectClient(ulong clientId)
        {
            if (clients.TryGetValue(clientId, out NetworkClient client))
            {
                client.PlayerObject?.Despawn();
                clients.Remove(clientId);
                OnClientDisconnectCallback?.Invoke(clientId);
            }
        }

        void Connect(ulong clientId)
        {
            clients[clientId] = new NetworkClient { ClientId = clientId };
            OnClientConnectedCallback?.Invoke(clientId);
        }

        internal void SpawnSceneObjects()
        {
            foreach (NetworkObject networkObject in Engine.SceneObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<NetworkObject>()).ToList())
            {
                if (networkObject != null && !networkObject.IsSpawned)
                {
                    networkObject.Spawn();
                }
            }
        }
    }

    /// <summary>A connected client and its player object.</summary>
    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
        public NetworkObject PlayerObject { get; internal set; }
    }

    /// <summary>Finds spawned objects.</summary>
    public class NetworkSpawnManager
    {
        readonly NetworkManager manager;

        internal NetworkSpawnManager(NetworkManager manager)
        {
            this.manager = manager;
        }

        public NetworkObject GetPlayerNetworkObject(ulong clientId) =>
            manager.ConnectedClients.TryGetValue(clientId, out NetworkClient client) ? client.PlayerObject : null;
    }

    /// <summary>Loads a scene for everyone, then spawns its network objects.</summary>
    public class NetworkSceneManager
    {
        readonly NetworkManager manager;

        internal NetworkSceneManager(NetworkManager manager)
        {
            this.manager = manager;
        }

        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            manager.SpawnSceneObjects();
        }
    }

    /// <summary>Makes an object known over the network, with an owning client.</summary>
    public class NetworkObject : MonoBehaviour
    {
        [NonSerialized] bool spawned;
        [NonSerialized] ulong ownerClientId;

        internal bool IsSpawned => spawned;
        public ulong OwnerClientId => ownerClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnWithOwner(0);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            SpawnWithOwner(clientId);
        }

        void SpawnWithOwner(ulong clientId)
        {
            ownerClientId = clientId;
            spawned = true;
            foreach (NetworkBehaviour behaviour in Behaviours())
            {
                behaviour.OnNetworkSpawn();
            }
        }

        /// <summary>OnNetworkDespawn, then the object is destroyed.</summary>
        public void Despawn(bool destroy = true)
        {
            spawned = false;
            foreach (NetworkBehaviour behaviour in Behaviours())
            {
                behaviour.OnNetworkDespawn();
            }
            NetworkClient client = NetworkManager.Singleton?.ConnectedClientsList.FirstOrDefault(c => c.PlayerObject == this);
            if (client != null)
            {
                client.PlayerObject = null;
            }
            if (destroy)
            {
                Destroy(gameObject);
            }
        }

        List<NetworkBehaviour> Behaviours() => gameObject.Tree().SelectMany(go => go.components.OfType<NetworkBehaviour>()).ToList();
    }

    /// <summary>A script on a network object: who owns it and which side this process plays.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public bool IsOwner => NetworkManager != null && NetworkObject != null && NetworkObject.IsSpawned && OwnerClientId == NetworkManager.LocalClientId;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }
    }

    /// <summary>A value shared by all peers; a change fires OnValueChanged(previous, current).</summary>
    public class NetworkVariable<T>
    {
        T value;
        public Action<T, T> OnValueChanged;

        public NetworkVariable(T value = default)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    /// <summary>Marks a method the clients ask the server to run; here it runs at once.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    /// <summary>Marks a method the server runs on every client; here it runs at once.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>Shares an animator's parameters; in one process they are shared already.</summary>
    public class NetworkAnimator : NetworkBehaviour
    {
        /// <summary>Whether the server, rather than the owner, drives the animator.</summary>
        protected virtual bool OnIsServerAuthoritative() => true;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    /// <summary>The transport; in one process there is nothing to connect through.</summary>
    public class UnityTransport : MonoBehaviour
    {
        public void SetRelayServerData(Unity.Networking.Transport.Relay.RelayServerData serverData)
        {
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    /// <summary>Where the transport reaches the relay (transport package).</summary>
    public struct RelayServerData
    {
    }
}
