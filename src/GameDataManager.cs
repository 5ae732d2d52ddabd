/*
 * Keeps one persistent record of the signed-in player's token, profile and owned cars, filled from
 * the game server. The first instance survives scene loads, while any later one destroys itself
 * before it fetches anything. Awake reads the token from PlayerPrefs and starts the player
 * request. Every fetch goes through Cor_Get, which sends a GET with a bearer header built from
 * that token and runs its callback only on success, so a failed request leaves the earlier data in
 * place. CarAsNFTGarage clears CarDataLoaded until the garage list arrives, so readers can wait on
 * that flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Persistent holder of the signed-in player's data, fetched from the game server with the stored
/// token.
/// </summary>
public class GameDataManager : MonoBehaviour
{
    #region VARIABLES
    public static GameDataManager instance;
    /// <summary>
    /// Starts as empty objects, so the profile can be read before the first response arrives
    /// without null checks.
    /// </summary>
    public PlayerDataHolder DataHolder = new PlayerDataHolder();
    public ApiLink Link = new ApiLink();
    public OwnedCarList OwnedCars = new OwnedCarList();
    public bool CarDataLoaded;
    public Action<Texture2D> SetProfileImageDelegate;
    public event Action OnRefreshUi;
    #endregion

    #region MAIN_METHODS
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from sending its own requests.
            return;
        }
        // Fetched now, so the profile has the data when it is opened.
        GetToken();
        PlayerDataUpdate();
    }
    #endregion

    #region OTHER_METHODS
    public void GetToken()
    {
        // With no stored token this gives an empty string, and the header becomes just "Bearer ".
        DataHolder.access_token = PlayerPrefs.GetString("Token");
    }

    public void PlayerDataUpdate()
    {
        StartCoroutine(Cor_Get(Link.Link_PlayerData(), request =>
        {
            // The whole PlayerData object is replaced, so anything still holding the previous one
            // keeps the old values.
            DataHolder.data = JsonUtility.FromJson<PlayerData>(request.downloadHandler.text);
            Debug.Log("[GameDataManager] Player data loaded for " + DataHolder.data.username);
        }));
    }

    public void UpdateProfile()
    {
        PlayerDataUpdate();
    }

    public void CarAsNFTGarage()
    {
        // Stays false if the request fails, since only the success callback sets it.
        CarDataLoaded = false;
        StartCoroutine(Cor_Get(Link.Link_CarAsNFTGarage(), request =>
        {
            OwnedCars = JsonUtility.FromJson<OwnedCarList>(request.downloadHandler.text);
            CarDataLoaded = true;
            Debug.Log($"[GameDataManager] {OwnedCars.cars.Length} cars in the garage");
        }));
    }

    public void RefreshUI()
    {
        OnRefreshUi?.Invoke();
    }

    public void DownloadProfileImage(string url)
    {
        StartCoroutine(Cor_Get(url, request =>
        {
            // The 2 by 2 size is only a starting point; LoadImage resizes the texture to the image
            // it decodes.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(request.downloadHandler.data);
            SetProfileImageDelegate?.Invoke(texture);
        }));
    }

    private IEnumerator Cor_Get(string url, Action<UnityWebRequest> onSuccess)
    {
        using UnityWebRequest webRequest = UnityWebRequest.Get(url);
        // The token is read when the request is built, so GetToken must have run first, as Awake
        // ensures.
        webRequest.SetRequestHeader("Authorization", "Bearer " + DataHolder.access_token);
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            onSuccess(webRequest);
        }
        else
        {
            Debug.LogError($"[GameDataManager] GET {url} failed: {webRequest.error}");
        }
    }
    #endregion
}

/// <summary>
/// The game server's addresses under the base address that the scene gives.
/// </summary>
[Serializable]
public class ApiLink
{
    [SerializeField] private string baseUrl;

    public string Link_PlayerData() { return baseUrl + "api/player"; }
    public string Link_CarAsNFTGarage() { return baseUrl + "api/garage"; }
    public string Link_SaveProfileImage() { return baseUrl + "api/profile/"; }
}

[Serializable]
public class PlayerDataHolder
{
    public PlayerData data = new PlayerData();
    public string access_token;
}

[Serializable]
public class PlayerData
{
    public string _id;
    public string username;
    public string user_id;
    public string img_url;
    public PlayerProfileData player_profile = new PlayerProfileData();
}

[Serializable]
public class PlayerProfileData
{
    public XPData xp = new XPData();
}

[Serializable]
public class XPData
{
    public float current_xp;
    public float previous_xp_reward;
    public float next_xp_reward;
}

/// <summary>
/// The cars the player owns, by name, each at its level.
/// </summary>
[Serializable]
public class OwnedCarList
{
    /// <summary>
    /// An empty array rather than null, so SpawnManager's Array.Find finds nothing, instead of
    /// failing, before the garage loads.
    /// </summary>
    public OwnedCar[] cars = new OwnedCar[0];
}

[Serializable]
public class OwnedCar
{
    public string name;
    public int level;
}
