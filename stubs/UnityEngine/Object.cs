// Stand-in for Unity's UnityEngine.Object: a destroyed object equals null; Instantiate clones a whole hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int nextId = 1;

		[NonSerialized] internal bool destroyed;
		[NonSerialized] readonly int instanceId = nextId++;
		[NonSerialized] string objectName = string.Empty;

		public string name {
			get { Component c = this as Component; return c != null && c.owner != null ? c.owner.name : objectName; }
			set { Component c = this as Component; if (c != null && c.owner != null) c.owner.name = value; else objectName = value; }
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && destroyed; }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return (T)cloneInto(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)cloneInto(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original) {
			return cloneInto(original, null, false, Vector3.zero, Quaternion.identity);
		}

		static Object cloneInto(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component) {
				source = ((Component)original).owner;
			}
			if ((object)source == null) {
				// Anything but a GameObject or component becomes a shallow memberwise copy, so its
				// arrays and other references are shared with the original; Unity copies such an
				// object's serialized data instead.
				Object copy = (Object)original.MemberwiseClone();
				copy.destroyed = false;
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = cloneTree(source, map);
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null) {
				t.setParentRaw(parent);
			}
			if (placed) {
				t.position = position;
				t.rotation = rotation;
			}
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					copyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			clone.activeSelfValue = source.activeSelf;
			GameObject.activate(clone, false);
			return map[original];
		}

		static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map) {
			GameObject clone = new GameObject(source.name, false);
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components) {
				if (!(c is Transform)) {
					map[c] = clone.attach((Component)Activator.CreateInstance(c.GetType(), true));
				}
			}
			for (int i = 0; i < source.transform.childCount; i++) {
				GameObject child = source.transform.GetChild(i).gameObject;
				GameObject childClone = cloneTree(child, map);
				childClone.activeSelfValue = child.activeSelf;
				childClone.transform.setParentRaw(clone.transform);
			}
			return clone;
		}

		// Copies what Unity serializes: public and [SerializeField] fields of the project's classes, every field of the
		// engine's own components; references into the cloned hierarchy are pointed at their clones.
		static void copyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type type = from.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType) {
				bool engineType = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)) {
						continue;
					}
					field.SetValue(to, remap(field.GetValue(from), map));
				}
			}
			if (from is Behaviour) {
				((Behaviour)to).enabledValue = ((Behaviour)from).enabledValue;
			}
		}

		static object remap(object value, Dictionary<Object, Object> map) {
			Object obj = value as Object;
			if ((object)obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) {
					copy.Add(remap(item, map));
				}
				return copy;
			}
			// Other values, such as a Dictionary or an instance of a plain serializable class, are
			// shared by reference here; Unity deep-copies a serializable class and leaves fields
			// it cannot serialize at their defaults.
			return value;
		}

		/// <summary>Destroyed at the end of the frame (at once outside the player loop), or after t seconds.</summary>
		public static void Destroy(Object obj, float t = 0f) {
			if (obj == null) {
				return;
			}
			Engine.scheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) {
			if (obj == null) {
				return;
			}
			if (obj is GameObject) {
				((GameObject)obj).destroyTree();
			} else if (obj is Component) {
				((Component)obj).owner.removeComponent((Component)obj);
			} else {
				obj.destroyed = true;
			}
		}

		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
			// Flags the root even when obj sits lower in a hierarchy; Unity's DontDestroyOnLoad
			// works only for root GameObjects and their components.
			go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.sceneObjects()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				if (go is T) {
					found.Add(go as T);
				}
				foreach (Component c in go.components) {
					if (c is T) {
						found.Add(c as T);
					}
				}
			}
			return found.ToArray();
		}
	}
}
