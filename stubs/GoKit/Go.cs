// Replacement for the GoKit tween library: tweens advanced by the player loop; a Transform target moves or turns to
// the configured value over the time, any other target only times; kill drops a target's tweens without completing them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour {
	static Go runner;
	readonly List<GoTween> tweens = new List<GoTween>();

	public static GoTween to(object target, float duration, GoTweenConfig config) {
		if (runner == null) {
			GameObject go = new GameObject("GoKit");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<Go>();
		}
		GoTween tween = new GoTween(target, duration, config);
		runner.tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target) {
		if (runner != null) {
			runner.tweens.RemoveAll(t => Equals(t.target, target));
		}
	}

	void Update() {
		foreach (GoTween tween in tweens.ToArray()) {
			if (tweens.Contains(tween) && tween.update(Time.deltaTime)) {
				tweens.Remove(tween);
				tween.complete();
			}
		}
	}
}

public class GoTweenConfig {
	internal Vector3? endPosition;
	internal Vector3? endLocalPosition;
	internal Quaternion? endLocalRotation;

	public GoTweenConfig position(Vector3 end) { endPosition = end; return this; }
	public GoTweenConfig localPosition(Vector3 end) { endLocalPosition = end; return this; }
	public GoTweenConfig localRotation(Quaternion end) { endLocalRotation = end; return this; }
}

public class GoTween {
	internal readonly object target;
	readonly float duration;
	readonly GoTweenConfig config;
	float elapsed;
	bool begun;
	Vector3 startPosition, startLocalPosition;
	Quaternion startLocalRotation;
	Action<GoTween> onComplete;

	internal GoTween(object target, float duration, GoTweenConfig config) {
		this.target = target;
		this.duration = duration;
		this.config = config;
	}

	public GoTween setOnCompleteHandler(Action<GoTween> handler) {
		onComplete = handler;
		return this;
	}

	/// <summary>Advances the tween; true once it has run its whole time.</summary>
	internal bool update(float dt) {
		Transform t = target as Transform;
		if (target is Transform && t == null) {
			return false;
		}
		if (!begun && t != null) {
			begun = true;
			startPosition = t.position;
			startLocalPosition = t.localPosition;
			startLocalRotation = t.localRotation;
		}
		elapsed += dt;
		// Progress is linear in elapsed time and goes straight into Lerp and Slerp, whereas
		// GoKit's tweens also apply the config's ease type, delay and iterations, none of which
		// this config can set.
		float k = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		if (t != null) {
			if (config.endPosition.HasValue) {
				t.position = Vector3.Lerp(startPosition, config.endPosition.Value, k);
			}
			if (config.endLocalPosition.HasValue) {
				t.localPosition = Vector3.Lerp(startLocalPosition, config.endLocalPosition.Value, k);
			}
			if (config.endLocalRotation.HasValue) {
				t.localRotation = Quaternion.Slerp(startLocalRotation, config.endLocalRotation.Value, k);
			}
		}
		return k >= 1f;
	}

	internal void complete() {
		if (onComplete != null) {
			onComplete(this);
		}
	}
}
