// Stands in for UnityEngine.QualitySettings: a setting held.
namespace UnityEngine {
    public static class QualitySettings {
        public static int antiAliasing;
    }
}
