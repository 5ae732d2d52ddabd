/*
 * Gives the owning player a camera for the current map. On network spawn it reads the saved map
 * name, picks one of two addressable camera prefabs and instantiates it asynchronously. The
 * completion callback enables the camera's Camera and AudioListener and attaches it behind the
 * player.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class PlayerCameraSetup : NetworkBehaviour
{
    #region VARIABLES   
    public AssetReferenceGameObject cityCameraPrefab;
    public AssetReferenceGameObject desertCameraPrefab;

    private GameObject spawnedCamera;
    private string selectedMap;
    #endregion
    #region MAIN_METHODS
    public override void OnNetworkSpawn()
    {
        if (IsOwner) // Ensure only the local player loads the camera
        {
            selectedMap = GetCurrentMap();  // Get map info
            LoadCameraForMap(selectedMap);   // Load map-specific camera
        }
    }
    #endregion
    #region OTHER_METHODS
    private string GetCurrentMap()
    {
        return PlayerPrefs.GetString("SelectedMap", "City"); // Default to "City"
    }

    private void LoadCameraForMap(string mapName)
    {
        AssetReferenceGameObject selectedCameraPrefab = null;

        switch (mapName)
        {
            case "City":
                selectedCameraPrefab = cityCameraPrefab;
                break;
            case "Desert":
                selectedCameraPrefab = desertCameraPrefab;
                break;
            // Any other name, including a misspelled one, falls back to the city camera after
            // logging an error.
            default:
                Debug.LogError("Invalid map name! Loading default City Camera.");
                selectedCameraPrefab = cityCameraPrefab; // Default to City
                break;
        }

        // The arguments give no parent, no world-space placement and a handle tracked by
        // Addressables, so the instance can later be released with ReleaseInstance.
        if (selectedCameraPrefab != null)
            Addressables.InstantiateAsync(selectedCameraPrefab, null, false, true)
                .Completed += OnCameraLoaded;
    }

    void OnCameraLoaded(AsyncOperationHandle<GameObject> handle)
    {
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            spawnedCamera = handle.Result;
         

            // The prefab must carry both components, or GetComponent returns null and these lines
            // throw.
            spawnedCamera.GetComponent<Camera>().enabled = true;
            spawnedCamera.GetComponent<AudioListener>().enabled = true;

            // Set the position and parent of the camera
            spawnedCamera.transform.SetParent(this.transform);
            // This local offset puts the camera 5 units above and 10 units behind the player, in
            // the player's own space.
            spawnedCamera.transform.localPosition = new Vector3(0, 5, -10);
        }
        else
        {
            Debug.LogError("Failed to load the map-specific camera!");
        }
    }
    #endregion
}
