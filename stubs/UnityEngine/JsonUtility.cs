// Stands in for UnityEngine.JsonUtility: public fields from JSON, enums as numbers.
namespace UnityEngine {
    public static class JsonUtility {
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions {IncludeFields = true};

        public static T FromJson<T>(string json) {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
