using UnityEngine.SceneManagement;

// Loads a game scene.
public static class UILoading {
    public static void LoadGameLevel(string scene) {
        SceneManager.LoadScene(scene);
    }
}
