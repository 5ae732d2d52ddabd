using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Starts hosting if no network session is running, then spawns the level prefab as a network
/// object.
/// </summary>
public class StartMultiplayer : MonoBehaviour
{
    [SerializeField] private AssetReference multiplayerLevelPrefab;

    void Start()
    {
        Debug.Log("Starting Multiplayer Mode...");

        //  Ensure NetworkManager is running before spawning levels
        if (NetworkManager.Singleton != null && (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsServer))
        {
            Debug.Log("Multiplayer session already running.");
        }
        else
        {
            // If Singleton is null the condition above falls through to this line, which then
            // throws.
            NetworkManager.Singleton.StartHost(); // Start as host
        }

        // Only the server loads and spawns the level; clients get it from the server.
        if (NetworkManager.Singleton.IsServer)
            LoadMultiplayerLevel();
    }

    void LoadMultiplayerLevel()
    {
        //  Load the level from Addressable Assets first
        Debug.Log("Loading Multiplayer Level from Addressables...");
        AsyncOperationHandle<GameObject> op = multiplayerLevelPrefab.LoadAssetAsync<GameObject>();
        op.Completed += (handle) =>
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                //  Instantiate using Unity's NetworkObject method (not ECS)
                GameObject multiplayerLevel = Instantiate(handle.Result);
                // The prefab must carry a NetworkObject component and be registered with the
                // network manager.
                multiplayerLevel.GetComponent<NetworkObject>().Spawn();

                Debug.Log("Multiplayer Level Loaded Successfully.");
            }
            else
            {
                Debug.LogError("Failed to Load Multiplayer Level.");
            }
        };
    }
}
