// Stands in for UnityEngine.Screen: a screen size that SetResolution changes.
namespace UnityEngine {
    public static class Screen {
        public static int width = 1280, height = 720;

        public static void SetResolution(int w, int h, bool full) {
            width = w;
            height = h;
        }
    }
}
