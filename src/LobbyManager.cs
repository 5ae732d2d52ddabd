/*
 * Keeps a list of player ids for the lobby, reached through one static instance; on clients the
 * component removes itself in Start. Ids are added once each through AddPlayerToLobby, read
 * through GetActivePlayers and dropped all together by ClearLobby.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class LobbyManager : NetworkBehaviour
{
    #region VARIABLES
    public static LobbyManager Instance;
    private List<ulong> activePlayers = new List<ulong>();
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
    }
    void Start()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Destroy(this); // Only allow the host (server) to manage the lobby
        }
    }
    #endregion
    #region OTHER_METHODS
    public void AddPlayerToLobby(ulong playerId)
    {
        if (!activePlayers.Contains(playerId))
        {
            activePlayers.Add(playerId);
            Debug.Log($"[SERVER] Player {playerId} added to active lobby.");
        }
    }
    public List<ulong> GetActivePlayers()
    {
        // Returns the internal list itself, not a copy, so a caller that changes it changes the
        // lobby.
        return activePlayers;
    }
    public void ClearLobby()
    {
        activePlayers.Clear();
    }
    #endregion
}
