// Stand-in for Unity's SceneManager, written for this project: loads go through the host.
namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single }

public static class SceneManager
{
    public static void LoadScene(int sceneBuildIndex) => Host.Load(sceneBuildIndex);
    public static void LoadSceneAsync(string sceneName) => Host.Load(Host.IndexOf(sceneName));
}
