/*
 * Runs a profile panel that survives scene loads, shows the player's name, id and XP progress from
 * GameDataManager's data holder and switches between a profile tab and an inbox tab. Awake,
 * OnEnable and OnDisable all reset the panel to the profile tab. SendUserName starts a coroutine
 * that posts the shown name with the stored access token, asks GameDataManager to update and
 * refresh on success, and redraws the details in either case. Logout deletes the stored login keys
 * and reloads the first scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class PlayerProfile : MonoBehaviour
{
    #region VARIABLES   
    GameDataManager gameDataManager;
    [Header("Top Section")]
    [SerializeField] GameObject Profile;
    [SerializeField] GameObject Inbox;
    [SerializeField] Button ExitButton;
    [SerializeField] Button SaveButton;
    public TMP_Text usernameText;
    [SerializeField] TMP_Text userIDText;
    [SerializeField] TMP_Text lowerXPText;
    [SerializeField] TMP_Text upperXPText;
    public Image XPBar;
    public static PlayerProfile instance;
    [Header("Bottom Section")]
    [SerializeField] GameObject UserNameChangeCanvas;
    [SerializeField] TextMeshProUGUI Txt_ProfileName;
    #endregion

    #region MAIN_METHODS
    void Awake()
    {
        // The object survives scene loads; a second copy that is created later is destroyed, and
        // the first stays as instance.
        DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        Init();
    }
    void Start()
    {
  

        if (gameDataManager == null)
        {
            gameDataManager = GameDataManager.instance;
        }       
        DisplayPlayerDetails();       
        // Requests the profile image from the URL stored in the player data.
        gameDataManager.DownloadProfileImage(gameDataManager.DataHolder.data.img_url);
        gameDataManager.SetProfileImageDelegate = SetProfileImage;
    }
    private void OnEnable()
    {
        Init();
    }
    private void OnDisable()
    {
        Init();
    }
    #endregion
    #region OTHER_METHODS  
    private void Init()
    {
        Inbox.SetActive(false);
        Profile.SetActive(true);
    }
    public void DisplayPlayerDetails()
    {
        gameDataManager = GameDataManager.instance;
        // All values come from the data holder, so a redraw overwrites any name typed into
        // usernameText.
        usernameText.text = gameDataManager.DataHolder.data.username;
        userIDText.text = gameDataManager.DataHolder.data.user_id;
        float currentXP = gameDataManager.DataHolder.data.player_profile.xp.current_xp;
        float upperXPLimit = gameDataManager.DataHolder.data.player_profile.xp.next_xp_reward;
        float lowerXPLimit = gameDataManager.DataHolder.data.player_profile.xp.previous_xp_reward;      
        lowerXPText.text = lowerXPLimit.ToString();
        upperXPText.text = upperXPLimit.ToString();
        // Fraction of the way between the previous and next reward, e.g. 150 XP between 100 and
        // 200 gives 0.5. Equal limits, as at the top level, give a full bar.
        XPBar.fillAmount = upperXPLimit != lowerXPLimit ? (currentXP - lowerXPLimit) / (upperXPLimit - lowerXPLimit) : 1f;
    }
    private void SetProfileImage(Texture2D texture)
    {
    }
    public void Clicked_Profile()
    {
        Profile.SetActive(true);
        Inbox.SetActive(false);
    }
    public void Clicked_Inbox()
    {
        Profile.SetActive(false);
        Inbox.SetActive(true);

    }
    #endregion
    #region SEND_USERNAME
    public void SendUserName()
    {
        Debug.Log(".........................................................Button Triggered");
        StartCoroutine(Cor_SendUserName());
    }
    private IEnumerator Cor_SendUserName()
    {
        // The buttons are disabled while the request runs, so the name cannot be sent twice at
        // once.
        if (SaveButton != null) SaveButton.interactable = false;
        if (ExitButton != null) ExitButton.interactable = false;
        gameDataManager = GameDataManager.instance;
        if (gameDataManager == null)
        {
            Debug.LogError("GameDataManager is not initialized!");
            yield break;
        }

        WWWForm form = new WWWForm();
        // The name that is sent is whatever usernameText shows at this moment.
        string username = usernameText != null ? usernameText.text : "";
        form.AddField("username", username);

        // An empty name stops here with the buttons re-enabled and no request made.
        if (string.IsNullOrEmpty(username))
        {
            Debug.LogError("Username is empty!");
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            yield break;
        }
      
        using UnityWebRequest webRequest = UnityWebRequest.Post(gameDataManager.Link.Link_SaveProfileImage() + gameDataManager.DataHolder.data._id, form);
        // The request goes to the save-profile link followed by the player's _id, with the stored
        // access token sent as a Bearer header.
        webRequest.SetRequestHeader("Authorization", "Bearer " + gameDataManager.DataHolder.access_token);

        yield return webRequest.SendWebRequest();
        // The loading screen appears only after the response arrives, and on success it covers the
        // three-second wait.
        LoadingCanvas.Instance.EnableGearLoadingScreen();
        // Both checks must pass, so a successful transport with any other code, such as 201, goes
        // to the error branch.
        if (webRequest.result == UnityWebRequest.Result.Success && webRequest.responseCode == 200)
        {
            Debug.Log("......Player Profile API Called Sucessfull");
            gameDataManager.UpdateProfile();
            gameDataManager.RefreshUI();
            // Waits three seconds before redrawing from the data holder.
            yield return new WaitForSeconds(3);
            DisplayPlayerDetails();
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            LoadingCanvas.Instance.DisableAllLoadingScreens();
        }
        else
        {
            Debug.LogError("Username not saved: " + webRequest.error);
            // Redrawing puts the stored name back into usernameText, which undoes the rejected
            // edit.
            DisplayPlayerDetails();
            if (SaveButton != null) SaveButton.interactable = true;
            if (ExitButton != null) ExitButton.interactable = true;
            LoadingCanvas.Instance.DisableAllLoadingScreens();
        }
    }
    #endregion
    #region LOGOUT
    public void Logout()
    {
        // Removes the saved login keys, then saves so that the deletion persists before the scene
        // reload.
        PlayerPrefs.DeleteKey("Token");
        PlayerPrefs.DeleteKey("UserName");
        PlayerPrefs.DeleteKey("UserId");
        PlayerPrefs.DeleteKey("UserProgressId");
        PlayerPrefs.DeleteKey("WalletAddress");
        PlayerPrefs.Save();
        gameObject.SetActive(false);
        // Scene 0 is the first scene in the build settings.
        SceneManager.LoadScene(0);
    }
    #endregion

    public class empty
    {
        public string result;
    }
}
