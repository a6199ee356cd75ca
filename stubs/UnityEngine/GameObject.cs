// Stand-in for Unity's UnityEngine.GameObject: components, activation and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		readonly Transform transformValue;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true) {
			foreach (Type type in components) {
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool active) {
			this.name = name;
			activeSelfValue = active;
			transformValue = (Transform)attach(new Transform());
			Engine.register(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy { get { return !destroyed && !isAsset && activeChain; } }

		internal bool activeChain {
			get {
				for (Transform t = transformValue; t != null; t = t.parentValue) {
					if (!t.owner.activeSelfValue) {
						return false;
					}
				}
				return true;
			}
		}

		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value) {
			if (activeSelfValue == value) {
				return;
			}
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			if (wasActive != activeInHierarchy) {
				activate(this, wasActive);
			}
		}

		// Sends the activation messages down a subtree whose activeInHierarchy just changed from wasActive.
		internal static void activate(GameObject root, bool wasActive) {
			List<GameObject> changed = new List<GameObject>();
			collect(root, changed);
			if (!wasActive) {
				foreach (GameObject go in changed) {
					foreach (Component c in go.components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && go.activeInHierarchy) {
							mb.awake();
						}
					}
				}
				foreach (GameObject go in changed) {
					foreach (Component c in go.components.ToArray()) {
						Behaviour b = c as Behaviour;
						if (b != null && b.enabledValue && go.activeInHierarchy) {
							b.onEnable();
						}
					}
				}
			} else {
				foreach (GameObject go in changed) {
					foreach (Component c in go.components.ToArray()) {
						Behaviour b = c as Behaviour;
						if (b != null) {
							if (b.enabledValue) {
								b.onDisable();
							}
							MonoBehaviour mb = b as MonoBehaviour;
							if (mb != null) {
								mb.StopAllCoroutines();
							}
						}
					}
				}
			}
		}

		static void collect(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.owner.activeSelfValue) {
					collect(child.owner, list);
				}
			}
		}

		internal Component attach(Component c) {
			c.owner = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true)) {
				foreach (Type needed in require.types) {
					if (needed != null && GetComponent(needed) == null) {
						AddComponent(needed);
					}
				}
			}
			Component c = attach((Component)Activator.CreateInstance(type, true));
			if (activeInHierarchy) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					mb.awake();
				}
				Behaviour b = c as Behaviour;
				if (b != null && b.enabledValue && activeInHierarchy) {
					b.onEnable();
				}
			}
			return c;
		}

		internal void removeComponent(Component c) {
			Behaviour b = c as Behaviour;
			if (b != null && b.enabledValue && activeInHierarchy) {
				b.onDisable();
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				mb.StopAllCoroutines();
				mb.destroyMessage();
			}
			components.Remove(c);
			c.destroyed = true;
		}

		internal void destroyTree() {
			if (destroyed) {
				return;
			}
			if (activeInHierarchy) {
				activate(this, true);
			}
			foreach (Transform child in transform.children.ToArray()) {
				child.owner.destroyTree();
			}
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					mb.StopAllCoroutines();
					mb.destroyMessage();
				}
				c.destroyed = true;
			}
			if (transform.parentValue != null) {
				transform.parentValue.children.Remove(transform);
				transform.parentValue = null;
			}
			destroyed = true;
			Engine.unregister(this);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() {
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (c is T && !c.destroyed) {
					found.Add((T)(object)c);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		/// <summary>Depth first, this object first; inactive objects only when asked.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> found = new List<T>();
			gather(this, includeInactive, found);
			return found.ToArray();
		}

		static void gather<T>(GameObject go, bool includeInactive, List<T> found) {
			if (!includeInactive && !go.activeChain) {
				return;
			}
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children) {
				gather(child.owner, includeInactive, found);
			}
		}

		/// <summary>Calls the named method on every MonoBehaviour of this object, enabled or not.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			// The options argument is ignored, so nothing happens when no component has the
			// method; under RequireReceiver, Unity logs an error in that case.
			if (!activeInHierarchy) {
				return;
			}
			foreach (Component c in components.ToArray()) {
				if (c is MonoBehaviour && !c.destroyed) {
					MethodInfo method = MonoBehaviour.findMessage(c.GetType(), methodName, true);
					if (method != null) {
						method.Invoke(c, method.GetParameters().Length == 1 ? new object[] { value } : null);
					}
				}
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>An active scene object of that name, or at that path from a root.</summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.sceneObjects()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				if (go.name == name) {
					return go;
				}
				if (go.transform.parentValue == null && name.Contains("/")) {
					Transform t = go.transform.Find(name.Substring(name.IndexOf('/') + 1));
					if (name.StartsWith(go.name + "/") && t != null) {
						return t.gameObject;
					}
				}
			}
			return null;
		}
	}
}
