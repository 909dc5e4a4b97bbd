// Stand-in for Unity Netcode, written for this project: manager, network objects and behaviours, network variables and RPC attributes, without a transport.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
        public bool ConnectionApproval;
        public bool EnableSceneManagement;
    }

    public abstract class NetworkTransport : MonoBehaviour { }

    // No transport: the server only "listens", and a client is accepted at once and gets its player object.
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig;
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        readonly List<NetworkObject> spawned = new List<NetworkObject>();

        void Awake() => Singleton = this;

        public bool StartServer()
        {
            IsServer = IsListening = true;
            return true;
        }

        // The server would give the first client id 1 and spawn its PlayerPrefab owned by it.
        public bool StartClient()
        {
            IsClient = IsListening = true;
            LocalClientId = 1;
            NetworkObject player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
            spawned.Add(player);
            player.Spawn(LocalClientId);
            return true;
        }

        public void Shutdown()
        {
            foreach (NetworkObject o in spawned)
            {
                if (o == null) continue;
                o.Despawn();
                Destroy(o.gameObject);
            }
            spawned.Clear();
            IsServer = IsClient = IsListening = false;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => IsSpawned && NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient
            && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        internal void Spawn(ulong owner)
        {
            OwnerClientId = owner;
            IsSpawned = true;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnNetworkSpawn();
        }

        internal void Despawn()
        {
            IsSpawned = false;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnNetworkDespawn();
        }

        // A spawned object that is destroyed (e.g. with its scene) is despawned first.
        void OnDestroy()
        {
            if (IsSpawned) Despawn();
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsSpawned => NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject.IsOwner;
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsClient => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    // Holds its value; there are no other peers to send it to.
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;

        public NetworkVariable(T value = default) { this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    // RPCs are plain method calls here: a server RPC runs its body in place.
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ServerRpcAttribute : System.Attribute
    {
        /// <summary>
        /// Nothing here reads this flag, so a non-owner's call runs like any other; in Unity
        /// Netcode, a server RPC marked this way is rejected when a non-owner calls it.
        /// </summary>
        public bool RequireOwnership = true;
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ClientRpcAttribute : System.Attribute { }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData;

        /// <summary>
        /// This stub ignores listenAddress, whereas Unity Transport stores it as the address the
        /// server listens on.
        /// </summary>
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port };
        }
    }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        readonly string text;

        /// <summary>
        /// This stub keeps a string of any length, while the Unity.Collections type holds at most
        /// 61 UTF-8 bytes.
        /// </summary>
        public FixedString64Bytes(string text) { this.text = text; }
        public static implicit operator FixedString64Bytes(string text) => new FixedString64Bytes(text);
        public override string ToString() => text ?? "";
    }
}
