using UnityEngine;

/// <summary>
/// The player's car, as XAICar is an AI car: sets up its controller, drives it through the
/// controller's Update and FixedUpdate once the race is on, and records the path nodes it reaches.
/// </summary>
public class XPlayerCar : XCar {
	void Awake() {
		trans = transform;
		rigid = GetComponent<Rigidbody>();
		carEngine = GetComponent<XCarController>();
		carEngine.isAI = false;
		carEngine.car = this;
		carEngine.resetInputNitro();
	}

	void Start() {
		if (roadSystem == null) {
			roadSystem = XRoadSystem.instance;
		}
		resetPos();
	}

	void Update() {
		if (GameUI.gamePause || !GameUI.isReady) {
			return;
		}
		updateTargetNode();
		carEngine.Update();
	}

	void FixedUpdate() {
		if (GameUI.gamePause || !GameUI.isReady) {
			return;
		}
		carEngine.FixedUpdate();
	}

	/// <summary>
	/// Targets the nearest path node, or the one after it when that node is already behind.
	/// </summary>
	public override void resetPos() {
		carEngine.curTargetIdx = roadSystem.GetNearestPathNode(trans.position, 3);
		if (trans.InverseTransformPoint(roadSystem.pathNodes[carEngine.curTargetIdx].position).z < 0) {
			carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
		}
	}

	void updateTargetNode() {
		Transform curTarget = roadSystem.pathNodes[carEngine.curTargetIdx];
		if ((curTarget.position - trans.position).sqrMagnitude < pathNodeDetectDistance * pathNodeDetectDistance) {
			carEngine.addDetectedPoint(carEngine.curTargetIdx);
			carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
		}
	}
}
