// Stand-in for Netcode for GameObjects (Unity.Netcode): a host with its own client, remote clients
// joining and leaving as the host sees them, spawning and network scene loads; no transport.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode;

/// <summary>Kept across loads; a second one, from a reloaded scene, removes itself.</summary>
public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public GameObject PlayerPrefab;
    public bool IsServer { get; private set; }
    public bool IsClient { get; private set; }
    public ulong LocalClientId { get; private set; }
    public NetworkSceneManager SceneManager { get; } = new();
    public event Action<ulong> OnClientConnectedCallback;
    public event Action<ulong> OnClientDisconnectCallback;
    readonly Dictionary<ulong, GameObject> players = new();

    void Awake()
    {
        if (Singleton != null)
        {
            Destroy(gameObject);
            return;
        }
        Singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>Spawns the scene's network objects, then connects the host's own client.</summary>
    public bool StartHost()
    {
        IsServer = IsClient = true;
        SpawnSceneObjects();
        ConnectClient(LocalClientId);
        Debug.Log("[Netcode] Host started");
        return true;
    }

    /// <summary>Stand-in call: a client connecting, as the host sees it; it owns a copy of the player prefab.</summary>
    public void ConnectClient(ulong clientId)
    {
        GameObject player = Instantiate(PlayerPrefab);
        DontDestroyOnLoad(player);
        players[clientId] = player;
        player.GetComponent<NetworkObject>().OwnerClientId = clientId;
        player.GetComponent<NetworkObject>().Spawn();
        OnClientConnectedCallback?.Invoke(clientId);
    }

    public void DisconnectClient(ulong clientId)
    {
        if (!players.Remove(clientId, out GameObject player)) return;
        Destroy(player);
        OnClientDisconnectCallback?.Invoke(clientId);
    }

    internal void SpawnSceneObjects()
    {
        foreach (NetworkObject n in Host.LiveComponents.OfType<NetworkObject>().Where(n => !n.IsSpawned).ToList()) n.Spawn();
    }
}

public class NetworkSceneManager
{
    /// <summary>Loads the scene at the next frame, then spawns its network objects.</summary>
    public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) =>
        Host.Load(Host.IndexOf(sceneName), () => NetworkManager.Singleton.SpawnSceneObjects());
}

public class NetworkObject : Behaviour
{
    public ulong OwnerClientId { get; internal set; }
    public bool IsSpawned { get; private set; }

    public void Spawn()
    {
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
            throw new InvalidOperationException("Only the server can spawn a NetworkObject.");
        IsSpawned = true;
        foreach (NetworkBehaviour b in gameObject.components.OfType<NetworkBehaviour>().ToList()) b.OnNetworkSpawn();
    }

    void OnDestroy() { if (IsSpawned) foreach (NetworkBehaviour b in gameObject.components.OfType<NetworkBehaviour>()) b.OnNetworkDespawn(); }

    internal override string Show() => IsSpawned ? $"[network object, owner {OwnerClientId}]" : null;
}

public abstract class NetworkBehaviour : MonoBehaviour
{
    public NetworkManager NetworkManager => NetworkManager.Singleton;
    public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
    public bool IsOwner => GetComponent<NetworkObject>().OwnerClientId == NetworkManager.LocalClientId;
    public virtual void OnNetworkSpawn() { }
    public virtual void OnNetworkDespawn() { }
}

public class NetworkList<T>
{
    readonly List<T> values = new();
    public int Count => values.Count;
    public void Add(T item) => values.Add(item);
    public bool Remove(T item) => values.Remove(item);
    public bool Contains(T item) => values.Contains(item);
}
