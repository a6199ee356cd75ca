using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action after a delay: as a coroutine of the caller (start), or on a runner of its own (delayDo).
/// </summary>
public class DelayInvoke : MonoBehaviour {
	static DelayInvoke runner;

	public static IEnumerator start(Action action, float seconds) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static void delayDo(Action action, float seconds) {
		if (runner == null) {
			GameObject go = new GameObject("DelayInvoke");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<DelayInvoke>();
		}
		runner.StartCoroutine(start(action, seconds));
	}
}
