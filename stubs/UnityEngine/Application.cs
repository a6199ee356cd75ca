// Stands in for UnityEngine.Application: settings held; a URL opened and a quit are logged.
namespace UnityEngine {
    public static class Application {
        public static bool runInBackground;
        public static int targetFrameRate = -1;

        public static void OpenURL(string url) {
            Debug.Log("OpenURL " + url);
        }

        public static void Quit() {
            Debug.Log("Application.Quit");
        }
    }
}
