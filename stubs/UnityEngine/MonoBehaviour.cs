// Stand-in for Unity's UnityEngine.MonoBehaviour: messages found by name, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();

		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>The instance method of that name (with at most one parameter) that the type or a base type declares.</summary>
		internal static MethodInfo findMessage(Type type, string name, bool withArgument) {
			string key = type.FullName + "." + name + withArgument;
			MethodInfo found;
			if (messageCache.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					int count = m.GetParameters().Length;
					if (m.Name == name && (count == 0 || (withArgument && count == 1))) {
						found = m;
						break;
					}
				}
				if (found != null) {
					break;
				}
			}
			messageCache[key] = found;
			return found;
		}

		internal void message(string name) {
			MethodInfo m = findMessage(GetType(), name, false);
			if (m == null) {
				return;
			}
			try {
				object result = m.Invoke(this, null);
				// Any message returning an IEnumerator becomes a coroutine here, Awake included;
				// Unity does not let Awake act as a coroutine.
				if (result is IEnumerator) {
					StartCoroutine((IEnumerator)result);
				}
			} catch (TargetInvocationException e) {
				// Rethrows the message's exception to the caller; Unity logs such an exception and
				// goes on with the other scripts.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		internal bool hasMessage(string name) { return findMessage(GetType(), name, false) != null; }

		internal void awake() {
			if (awoken) {
				return;
			}
			awoken = true;
			Engine.behaviours.Add(this);
			message("Awake");
		}

		internal override void onEnable() { message("OnEnable"); }
		internal override void onDisable() { message("OnDisable"); }

		internal void destroyMessage() {
			if (awoken) {
				message("OnDestroy");
			}
			Engine.behaviours.Remove(this);
		}

		/// <summary>Runs the routine to its first yield now; it goes on while this behaviour is disabled, and stops
		/// when its object is deactivated or destroyed.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			// Unity also logs an error here when the GameObject is inactive.
			if (owner == null || !owner.activeInHierarchy) {
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.advance();
			return c;
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null) {
				routine.stop();
			}
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.routine == routine) {
					c.stop();
				}
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				c.stop();
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal float resumeTime;
		internal int resumeFrame;
		internal bool waitFixed;
		internal Coroutine waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}

		internal void stop() {
			done = true;
			owner.coroutines.Remove(this);
		}

		/// <summary>Whether the routine waits on nothing more at this point of the frame.</summary>
		internal bool ready(bool fixedPhase) {
			if (done) {
				return false;
			}
			if (waitFor != null) {
				return waitFor.done;
			}
			if (waitFixed) {
				return fixedPhase;
			}
			return !fixedPhase && Time.frameCount >= resumeFrame && Time.time >= resumeTime - 1E-05f;
		}

		internal void advance() {
			waitFor = null;
			waitFixed = false;
			resumeTime = 0f;
			if (!routine.MoveNext()) {
				stop();
				return;
			}
			object current = routine.Current;
			resumeFrame = Time.frameCount + 1;
			// WaitForEndOfFrame matches no case below and so resumes next frame, like yield null;
			// Unity resumes it at the end of the same frame.
			if (current is WaitForSeconds) {
				resumeTime = Time.time + ((WaitForSeconds)current).seconds;
			} else if (current is WaitForFixedUpdate) {
				waitFixed = true;
			} else if (current is Coroutine) {
				waitFor = (Coroutine)current;
			} else if (current is IEnumerator) {
				waitFor = owner.StartCoroutine((IEnumerator)current);
			}
		}
	}
}
