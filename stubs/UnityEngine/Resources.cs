// Stand-in for Unity's Resources, PlayerPrefs (in memory), LayerMask (a fixed table of the layer names the code uses)
// and Debug (written to Debug.output).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		/// <summary>A GameObject from its placeholder (src/Resources/NAME.prefab: one child path a line); any other
		/// asset is a blank one of that name.</summary>
		public static T Load<T>(string path) where T : Object {
			if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object)) {
				return loadPrefab(path) as T;
			}
			// Unlike Unity, which returns null when no asset is at the path, this stub makes a
			// blank asset of type T named after the path, for any path.
			T asset = (T)Activator.CreateInstance(typeof(T), true);
			asset.name = path;
			return asset;
		}

		public static Object Load(string path) { return loadPrefab(path); }

		static GameObject loadPrefab(string path) {
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && prefab != null) {
				return prefab;
			}
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
			if (!File.Exists(file)) {
				return null;
			}
			prefab = Engine.MakePrefab(new GameObject(Path.GetFileName(path)));
			prefab.keepOnLoad = true;
			foreach (string line in File.ReadAllLines(file)) {
				Transform parent = prefab.transform;
				foreach (string part in line.Trim().Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
					Transform child = parent.Find(part);
					if (child == null) {
						child = new GameObject(part).transform;
						child.SetParent(parent, false);
					}
					parent = child;
				}
			}
			prefabs[path] = prefab;
			return prefab;
		}
	}

	public static class PlayerPrefs {
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
		/// <summary>
		/// Save does nothing here, since values live only in memory; Unity's Save writes the prefs
		/// to disk.
		/// </summary>
		public static void Save() { }
	}

	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Vehicle", "Flash", "Road", "RoadSide" };

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}

	public static class Debug {
		public static TextWriter output = Console.Out;

		public static void Log(object message) { output.WriteLine(message); }
	}
}
