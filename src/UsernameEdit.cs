using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Swaps the username label for an input field while editing and pushes the result to the server
/// through PlayerProfile.
/// </summary>
public class UsernameEdit : MonoBehaviour
{
    public TextMeshProUGUI usernameText;       // Display text
    public TMP_InputField usernameInput;       // Input field
    public Button editButton;                  // Edit button
    public PlayerProfile playerProfile;        // Profile that sends the name

    void Start()
    {
        usernameInput.gameObject.SetActive(false);
        editButton.onClick.AddListener(EnableEditing);
        usernameInput.onSubmit.AddListener(SaveUsername);
    }

    void EnableEditing()
    {
        // Seeds the field with the current name so editing starts from it, not from a blank.
        usernameInput.text = usernameText.text;
        usernameText.gameObject.SetActive(false);
        usernameInput.gameObject.SetActive(true);
        usernameInput.ActivateInputField();
    }

    void SaveUsername(string newUsername)
    {
        // Stored under "UserName", the key that Logout deletes.
        PlayerPrefs.SetString("UserName", newUsername);
        PlayerPrefs.Save();

        usernameText.text = newUsername;
        usernameInput.gameObject.SetActive(false);
        usernameText.gameObject.SetActive(true);

        // After username is saved, call API using PlayerProfile
        if (playerProfile != null)
        {
            // SendUserName reads PlayerProfile's own usernameText, so that label must already hold
            // the new name for it to be sent.
            playerProfile.SendUserName();
        }
        else
        {
            Debug.LogWarning("PlayerProfile reference is missing in UsernameEdit!");
        }
    }
}
