/*
 * Keeps the first LoadingCanvas as Instance and destroys any later one. It shows the gear screen
 * on request and hides every screen listed in loadingScreens.
 */
using UnityEngine;

/// <summary>
/// Singleton holder of the loading screens.
/// </summary>
public class LoadingCanvas : MonoBehaviour
{
    #region VARIABLES
    public static LoadingCanvas Instance;
    [SerializeField] private GameObject gearLoadingScreen;
    [SerializeField] private GameObject[] loadingScreens;
    #endregion

    #region MAIN_METHODS
    void Awake()
    {
        // The canvas is not kept across loads. Once it is destroyed it compares equal to null, so
        // a canvas in a later scene can take its place.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region OTHER_METHODS
    public void EnableGearLoadingScreen()
    {
        gearLoadingScreen.SetActive(true);
    }

    public void DisableAllLoadingScreens()
    {
        foreach (GameObject screen in loadingScreens)
        {
            screen.SetActive(false);
        }
    }
    #endregion
}
