// Stands in for UnityEngine.SceneManagement.SceneManager: records the scene asked for; the host loads it.
namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static string loadedScene;

        public static void LoadScene(string sceneName) {
            loadedScene = sceneName;
        }
    }
}
