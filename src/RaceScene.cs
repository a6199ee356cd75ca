using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The race: finds the racers and the obstacle cars, starts the racers after the countdown, ranks
/// them (leader first), counts a racer's lap as it passes the start node (node 0), and puts the
/// obstacle cars back when asked.
/// </summary>
public class RaceScene : MonoBehaviour {
	public static RaceScene instance;

	public Cubemap[] cubemaps;

	/// <summary>
	/// Longer than the 2 s after which each car's controller freezes it until readyGo.
	/// </summary>
	public float countdown = 3f;

	[HideInInspector]
	public XCarController playerCarEngine;

	List<XCarController> racers = new List<XCarController>();
	List<XCarController> rankedRacers = new List<XCarController>();
	List<XCar> obstacleCars = new List<XCar>();
	Dictionary<XCarController, int> lastTargets = new Dictionary<XCarController, int>();

	void Awake() {
		instance = this;
	}

	void Start() {
		foreach (XCarController carEngine in FindObjectsOfType<XCarController>()) {
			if (carEngine.car.obstacleAI) {
				obstacleCars.Add(carEngine.car);
				continue;
			}
			racers.Add(carEngine);
			if (!carEngine.isAI) {
				playerCarEngine = carEngine;
			}
		}
		rankedRacers.AddRange(racers);
		StartCoroutine(startRace());
	}

	IEnumerator startRace() {
		yield return new WaitForSeconds(countdown);
		GameUI.isReady = true;
		foreach (XCarController carEngine in racers) {
			carEngine.readyGo();
		}
	}

	void Update() {
		if (!GameUI.isReady) {
			return;
		}
		int n = XRoadSystem.instance.pathNodes.Length;
		foreach (XCarController carEngine in racers) {
			// The target passed node 0 going forward (a reset may skip nodes).
			int last, cur = carEngine.curTargetIdx;
			if (lastTargets.TryGetValue(carEngine, out last) && cur != 0 && (cur < last || last == 0) && (cur - last + n) % n < n / 2) {
				carEngine.updateLap(1);
			}
			lastTargets[carEngine] = cur;
		}
		rankedRacers.RemoveAll(carEngine => carEngine.eliminated);
		rankedRacers.Sort(compareProgress);
		for (int i = 0; i < rankedRacers.Count; i++) {
			rankedRacers[i].updateRankIdx(i);
		}
	}

	// Further on first: more laps, then more nodes passed this lap, then nearer the next node.
	int compareProgress(XCarController a, XCarController b) {
		if (a.getCurLap() != b.getCurLap()) {
			return b.getCurLap() - a.getCurLap();
		}
		if (a.curLapDetectList.Count != b.curLapDetectList.Count) {
			return b.curLapDetectList.Count - a.curLapDetectList.Count;
		}
		return distanceToTarget(a).CompareTo(distanceToTarget(b));
	}

	float distanceToTarget(XCarController carEngine) {
		return Vector3.Distance(carEngine.trans.position, XRoadSystem.instance.pathNodes[carEngine.curTargetIdx].position);
	}

	public List<XCarController> getAllRankedRacers() {
		return rankedRacers;
	}

	public void resetAllObstacleCar() {
		foreach (XCar car in obstacleCars) {
			car.resetObstacleCar(true);
		}
	}
}
