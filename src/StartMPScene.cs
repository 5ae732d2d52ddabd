/*
 * Loads the "Multiplayer" scene asynchronously, replacing the open scenes, when LoadNextScene is
 * called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartMPScene : MonoBehaviour
{
    #region MAIN_METHODS
    public void LoadNextScene()
    {
        SceneManager.LoadSceneAsync("Multiplayer");
    }
    #endregion
}
