/*
 * Tracks connected clients in a networked list on the server and starts a countdown that loads the
 * race scene once the lobby is full. NetworkManager's connect and disconnect callbacks, hooked
 * only on the server, add and remove ids, raise OnLobbyUpdated with the count and the cap, and
 * start or stop the countdown coroutine. The coroutine raises OnCountdownStarted once and
 * OnCountdownTick each second, then loads the scene through the Netcode scene manager so clients
 * follow.
 */
using System.Collections;
using UnityEngine;
using Unity.Netcode;
using System;

public class LobbySystem : NetworkBehaviour
{
    #region VARIABLES   

    public static LobbySystem Instance;
    [SerializeField] private int maxPlayers = 4;
    [SerializeField] private float countdownTime = 10f;

    private NetworkList<ulong> lobbyPlayers;
    private bool isCountdownRunning;
    private float countdownTimer;
    private Coroutine countdownCoroutine;

    public event Action<int, int> OnLobbyUpdated;
    public event Action<float> OnCountdownTick;
    public event Action OnCountdownStarted;
    #endregion
    #region MAIN_METHODS
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        // Netcode needs a NetworkList built before the object spawns, which is why it is created
        // here in Awake.
        lobbyPlayers = new NetworkList<ulong>();
    }

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            NetworkManager.OnClientConnectedCallback += HandleClientConnected;
            NetworkManager.OnClientDisconnectCallback += HandleClientDisconnected;
        }
    }

    public override void OnNetworkDespawn()
    {
        NetworkManager.OnClientConnectedCallback -= HandleClientConnected;
        NetworkManager.OnClientDisconnectCallback -= HandleClientDisconnected;
    }

    private void HandleClientConnected(ulong clientId)
    {
        if (!lobbyPlayers.Contains(clientId))
        {
            lobbyPlayers.Add(clientId);
            Debug.Log($"Player {clientId} joined lobby. {lobbyPlayers.Count}/{maxPlayers}");

            OnLobbyUpdated?.Invoke(lobbyPlayers.Count, maxPlayers);

            // The countdown starts only when the count equals the cap exactly; with maxPlayers 4
            // the fourth join starts it, and the flag stops a second coroutine from starting.
            if (lobbyPlayers.Count == maxPlayers && !isCountdownRunning)
            {
                countdownCoroutine = StartCoroutine(StartCountdown());
            }
        }
    }

    private void HandleClientDisconnected(ulong clientId)
    {
        if (lobbyPlayers.Contains(clientId))
        {
            lobbyPlayers.Remove(clientId);
            Debug.Log($"Player {clientId} left lobby.");

            OnLobbyUpdated?.Invoke(lobbyPlayers.Count, maxPlayers);

            // Any drop below the cap cancels the countdown; a later full lobby starts it again
            // from countdownTime.
            if (isCountdownRunning && lobbyPlayers.Count < maxPlayers)
            {
                StopCountdown();
            }
        }
    }

    private IEnumerator StartCountdown()
    {
        isCountdownRunning = true;
        countdownTimer = countdownTime;

        OnCountdownStarted?.Invoke();

        // With countdownTime 10, the ticks report 10, 9, down to 1, each followed by a one-second
        // wait, so the scene loads about ten seconds after the start.
        while (countdownTimer > 0)
        {
            OnCountdownTick?.Invoke(countdownTimer);
            countdownTimer -= 1f;
            yield return new WaitForSeconds(1f);
        }

        Debug.Log("Countdown complete. Starting race...");
        LoadMultiplayerRace();
    }

    private void StopCountdown()
    {
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }
        isCountdownRunning = false;
        Debug.Log("Countdown stopped due to player leaving.");
    }

    private void LoadMultiplayerRace()
    {
        // Single mode replaces the scenes that are loaded.
        NetworkManager.SceneManager.LoadScene("Multiplayer", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
    #endregion
}
