using UnityEngine;

/// <summary>
/// On a wheel: holds the car's wheel on the road surface under it, and says whether the wheel
/// touches it. A wheel sunk into the road lifts the car (a rising road lifts it at the rate it
/// rises, so the car leaves the road where the road falls away); a wheel on the road eases the
/// car's pitch toward the road's slope.
/// </summary>
public class XWheelSuspension : MonoBehaviour {
	/// <summary>
	/// How far above the road the wheel still counts as touching it.
	/// </summary>
	public float touchDistance = 0.1f;
	public float pitchFollowRate = 5f;

	[HideInInspector]
	public bool isTouchGround = true;

	Rigidbody carRigid;
	Transform carTrans;
	float radius;

	public void init(bool reduceMass, bool isPlayer) {
		carTrans = transform.parent;
		while (carTrans.GetComponent<Rigidbody>() == null) {
			carTrans = carTrans.parent;
		}
		carRigid = carTrans.GetComponent<Rigidbody>();
		radius = GetComponentInChildren<MeshRenderer>().bounds.extents.y;
	}

	void FixedUpdate() {
		if (carRigid == null || XRoadSystem.instance == null) {
			return;
		}
		XRoadSystem road = XRoadSystem.instance;
		float t = road.getPassedTimeOnGround(transform.position);
		float gap = transform.position.y - radius - road.getPositionOnSpline(t).y;
		isTouchGround = gap <= touchDistance;
		if (!isTouchGround || carRigid.isKinematic) {
			return;
		}
		// The slope the car sees: the line's, turned round for a car heading against the line.
		Vector3 roadForward = road.getRotationOnSpline(t) * Vector3.forward;
		if (Vector3.Dot(carTrans.forward, roadForward) < 0f) {
			roadForward = -roadForward;
		}
		if (gap < 0f) {
			carTrans.position += Vector3.up * -gap;
			// The wheel goes no lower than the road, and climbs as fast as the road rises under it.
			Vector3 vel = carRigid.velocity;
			Vector3 flatForward = new Vector3(roadForward.x, 0f, roadForward.z);
			float climb = Vector3.Dot(new Vector3(vel.x, 0f, vel.z), flatForward.normalized) * roadForward.y / flatForward.magnitude;
			vel.y = Mathf.Max(vel.y, climb);
			carRigid.velocity = vel;
		}
		float roadPitch = Quaternion.LookRotation(roadForward).eulerAngles.x;
		float delta = Mathf.DeltaAngle(carTrans.eulerAngles.x, roadPitch);
		carTrans.Rotate(Vector3.right, delta * Mathf.Clamp01(pitchFollowRate * Time.fixedDeltaTime), Space.Self);
	}
}
