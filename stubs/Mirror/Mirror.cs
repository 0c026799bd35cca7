// Stand-in for Mirror networking. One process holds the host's world: [Command], [ClientRpc]
// and [Server] methods run where they are called; other players are simulated connections that
// join, send commands by method name and drop. A client-only start loads the online scene with
// its local player and no server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public interface NetworkMessage { }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { public bool includeOwner = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        public NetworkIdentity identity;
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
        public NetworkConnectionToClient connectionToClient;
        public bool isServer => netId != 0 && NetworkServer.active;
        public bool isClient => netId != 0 && NetworkClient.active;
        public bool isLocalPlayer => NetworkClient.connection != null && NetworkClient.connection.identity == this;
        public bool hasAuthority => connectionToClient != null && connectionToClient == NetworkClient.connection;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isClientOnly => isClient && !NetworkServer.active;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;

        /// <summary>The weaver's check at the top of a [ClientRpc(includeOwner = false)] method.</summary>
        public static bool SkipsOwner(NetworkBehaviour behaviour) => behaviour.hasAuthority;

        /// <summary>The weaver's check at the top of a [Command]: a client with no server sends it nowhere.</summary>
        public static bool NoServer() => NetworkClient.active && !NetworkServer.active;
    }

    /// <summary>
    /// Empty here: Mirror's NetworkAnimator sends an Animator's parameters and state changes to the
    /// other machines, while this one syncs nothing.
    /// </summary>
    public class NetworkAnimator : NetworkBehaviour { }

    public class Transport : MonoBehaviour
    {
        public static Transport activeTransport;
        public ushort port = 7777;

        void Awake()
        {
            if (activeTransport == null) activeTransport = this;
        }

        public virtual Uri ServerUri() => new UriBuilder("kcp", System.Net.Dns.GetHostName(), port).Uri;
    }

    public static class NetworkClient
    {
        public static bool active;
        public static NetworkConnectionToClient connection;

        /// <summary>The connection to the host drops: the client stops, as Mirror's manager does.</summary>
        public static void Disconnect()
        {
            Debug.Log("Disconnected from the host");
            NetworkManager.singleton?.StopClient();
        }
    }

    public static class NetworkServer
    {
        public static bool active;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        static uint nextNetId = 1;
        static int nextConnectionId = 1;

        /// <summary>Ends the server and forgets every connection and the manager.</summary>
        public static void Shutdown()
        {
            active = false;
            NetworkClient.active = false;
            NetworkClient.connection = null;
            // Mirror's own server shutdown leaves NetworkManager.singleton alone; clearing it here
            // lets the next manager's Awake take its place.
            NetworkManager.singleton = null;
            connections.Clear();
            nextNetId = 1;
            nextConnectionId = 1;
        }

        public static void Spawn(GameObject obj, GameObject ownerPlayer = null)
        {
            NetworkIdentity owner = ownerPlayer != null ? ownerPlayer.GetComponent<NetworkIdentity>() : null;
            Spawn(obj, owner != null ? owner.connectionToClient : null);
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (ownerConnection != null) identity.connectionToClient = ownerConnection;
            // Mirror refuses to spawn while the server is inactive and, on spawning, runs the
            // object's start callbacks and sends it to clients; this only sets an owner and a
            // netId, and keeps a netId already given.
            if (identity.netId == 0) identity.netId = nextNetId++;
        }

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

        internal static void SpawnSceneObjects()
        {
            foreach (NetworkIdentity identity in Engine.Find<NetworkIdentity>(true))
                if (identity.netId == 0) identity.netId = nextNetId++;
        }

        internal static void AddPlayer(NetworkConnectionToClient conn, GameObject prefab)
        {
            GameObject player = UnityEngine.Object.Instantiate(prefab);
            conn.identity = player.GetComponent<NetworkIdentity>();
            Spawn(player, conn);
        }

        /// <summary>A simulated other machine connects; it gets a player once the server is in a scene.</summary>
        public static NetworkConnectionToClient Connect(string address)
        {
            NetworkConnectionToClient conn = new NetworkConnectionToClient { connectionId = nextConnectionId++, address = address };
            connections[conn.connectionId] = conn;
            NetworkManager manager = NetworkManager.singleton;
            if (manager != null && manager.networkSceneName != null && SceneManager.GetActiveScene().name == manager.networkSceneName)
                AddPlayer(conn, manager.playerPrefab);
            Debug.Log(address + " connected");
            return conn;
        }

        /// <summary>A simulated machine drops: its connection and every object it owns go.</summary>
        public static void Disconnect(NetworkConnectionToClient conn)
        {
            connections.Remove(conn.connectionId);
            foreach (NetworkIdentity identity in Engine.Find<NetworkIdentity>(true).ToList())
                if (identity.connectionToClient == conn) Destroy(identity.gameObject);
            conn.identity = null;
            Debug.Log(conn.address + " disconnected");
        }

        /// <summary>A command from a simulated machine, by method name, run on the server's object.</summary>
        public static void SendCommand(NetworkConnectionToClient conn, NetworkBehaviour target, string method, Func<Type, object> argument)
        {
            MethodInfo m = Engine.Method(target.GetType(), method);
            CommandAttribute command = m?.GetCustomAttribute<CommandAttribute>();
            if (command == null) { Debug.LogError("No command " + method + " on " + target.GetType().Name); return; }
            if (command.requiresAuthority && target.netIdentity.connectionToClient != conn)
            {
                Debug.LogError("Command " + method + " from " + conn.address + " refused: the object is not his");
                return;
            }
            object[] args = m.GetParameters().Select(p =>
                p.ParameterType == typeof(NetworkConnectionToClient) ? conn : argument(p.ParameterType)).ToArray();
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public string onlineScene;
        public string offlineScene;
        public GameObject playerPrefab;
        internal string networkSceneName;

        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
            Engine.SceneLoaded += OnSceneLoaded;
        }

        void OnSceneLoaded(string scene)
        {
            if (this == null || scene != networkSceneName || !NetworkClient.active) return;
            NetworkServer.SpawnSceneObjects();
            if (NetworkServer.active)
                foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToList())
                    NetworkServer.AddPlayer(conn, playerPrefab);
            else
                NetworkServer.AddPlayer(NetworkClient.connection, playerPrefab);
        }

        public void StartHost()
        {
            Debug.Log("Starting host");
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkClient.connection = new NetworkConnectionToClient { connectionId = 0, address = "localhost" };
            NetworkServer.connections[0] = NetworkClient.connection;
            // Mirror changes scene here only when onlineScene is set; this stub always does,
            // whatever its value.
            ServerChangeScene(onlineScene);
        }

        public void StartClient()
        {
            if (string.IsNullOrWhiteSpace(networkAddress))
            {
                Debug.LogError("StartClient: the network address is empty, no client started");
                return;
            }
            Debug.Log("Starting client, connecting to " + networkAddress);
            NetworkClient.active = true;
            NetworkClient.connection = new NetworkConnectionToClient { connectionId = 0, address = networkAddress };
            networkSceneName = onlineScene;
            SceneManager.LoadScene(onlineScene);
        }

        public void StopHost()
        {
            Debug.Log("Stopping host");
            NetworkServer.active = false;
            NetworkServer.connections.Clear();
            StopClient();
        }

        public void StopClient()
        {
            NetworkClient.active = false;
            NetworkClient.connection = null;
            networkSceneName = null;
            // Mirror loads the offline scene only when one is set and not already active; this
            // loads it every time.
            SceneManager.LoadScene(offlineScene);
        }

        public void ServerChangeScene(string newSceneName)
        {
            Debug.Log("Changing scene to " + newSceneName);
            networkSceneName = newSceneName;
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values) conn.identity = null;
            // Mirror logs an error and stops on an empty scene name and loads asynchronously; here
            // any name goes straight to a synchronous load.
            SceneManager.LoadScene(newSceneName);
        }
    }
}
