// The engine stand-in's host control (not Unity API): the example and the tests, in Unity's place, build a scene
// and advance its player loop with these calls.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Engine {
		/// <summary>The length of one frame; the default makes one fixed step a frame.</summary>
		public static float frameTime = 0.02f;

		static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		static bool inFrame;
		static double now, fixedNow, fixedAccumulator;

		internal static void register(GameObject go) { objects.Add(go); }
		internal static void unregister(GameObject go) { objects.Remove(go); }
		internal static GameObject[] sceneObjects() { return objects.ToArray(); }

		/// <summary>A fresh world: every object destroyed, PlayerPrefs cleared, time and Random back to their start.</summary>
		public static void Reset() {
			destroyAll(true);
			PlayerPrefs.DeleteAll();
			pendingDestroys.Clear();
			now = fixedNow = fixedAccumulator = 0;
			Time.time = Time.deltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Random.InitState(0);
		}

		/// <summary>What loading another scene does: the scene's objects are destroyed, DontDestroyOnLoad ones stay.</summary>
		public static void ClearScene() { destroyAll(false); }

		static void destroyAll(bool all) {
			foreach (GameObject go in objects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null && (all || !go.keepOnLoad)) {
					go.destroyTree();
				}
			}
		}

		/// <summary>Takes the object and its children out of the scene: an asset to instantiate, that gets no messages.</summary>
		public static GameObject MakePrefab(GameObject go) {
			if (go.activeInHierarchy) {
				GameObject.activate(go, true);
			}
			Transform.markAsset(go.transform);
			return go;
		}

		/// <summary>One frame: Start, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, coroutines,
		/// LateUpdate, then the destroys of the frame.</summary>
		public static void Step() {
			inFrame = true;
			float dt = frameTime * Time.timeScale;
			runStarts();
			fixedAccumulator += dt;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6) {
				fixedAccumulator -= Time.fixedDeltaTime;
				fixedNow += Time.fixedDeltaTime;
				Time.time = (float)fixedNow;
				Time.deltaTime = Time.fixedDeltaTime;
				foreach (MonoBehaviour b in behaviours.ToArray()) {
					if (b.started && b.isActiveAndEnabled && !b.destroyed) {
						b.message("FixedUpdate");
					}
				}
				Physics.step(Time.fixedDeltaTime);
				resumeCoroutines(true);
				runStarts();
			}
			now += dt;
			Time.time = (float)now;
			Time.deltaTime = dt;
			runStarts();
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.started && b.isActiveAndEnabled && !b.destroyed) {
					b.message("Update");
				}
			}
			resumeCoroutines(false);
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.started && b.isActiveAndEnabled && !b.destroyed) {
					b.message("LateUpdate");
				}
			}
			Time.frameCount++;
			inFrame = false;
			foreach (KeyValuePair<Object, double> pending in pendingDestroys.ToArray()) {
				if (pending.Value <= now + 1e-6) {
					pendingDestroys.Remove(pending);
					Object.DestroyImmediate(pending.Key);
				}
			}
		}

		/// <summary>Steps frames until that much simulated time has passed.</summary>
		public static void Run(float seconds) {
			int frames = Mathf.RoundToInt(seconds / frameTime);
			for (int i = 0; i < frames; i++) {
				Step();
			}
		}

		internal static void scheduleDestroy(Object obj, float delay) {
			if (!inFrame && delay <= 0f) {
				Object.DestroyImmediate(obj);
			} else {
				pendingDestroys.Add(new KeyValuePair<Object, double>(obj, now + delay));
			}
		}

		static void runStarts() {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!b.started && b.isActiveAndEnabled && !b.destroyed) {
					b.started = true;
					b.message("Start");
				}
			}
		}

		static void resumeCoroutines(bool fixedPhase) {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				foreach (Coroutine c in b.coroutines.ToArray()) {
					if (c.ready(fixedPhase)) {
						c.advance();
					}
				}
			}
		}
	}

	public static class Time {
		public static float time;
		public static float deltaTime;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount;
	}
}
