using UnityEngine;

/// <summary>
/// The track: the path nodes in race order (indices wrap) and a closed road line through them,
/// drawn in reverse node order where antiClockwise. Positions on the line go by t, 0..1 by length.
/// </summary>
public class XRoadSystem : MonoBehaviour {
	public static XRoadSystem instance;

	public Transform[] pathNodes;
	public bool antiClockwise;

	/// <summary>
	/// Covers the path nodes; its min is the lowest the road goes.
	/// </summary>
	[HideInInspector]
	public Bounds lowestBounds;

	Vector3[] linePoints;
	float[] lineLengths;
	float totalLength;

	void Awake() {
		instance = this;
		int count = pathNodes.Length;
		linePoints = new Vector3[count + 1];
		lineLengths = new float[count + 1];
		lowestBounds = new Bounds(pathNodes[0].position, Vector3.zero);
		for (int i = 0; i <= count; i++) {
			linePoints[i] = pathNodes[antiClockwise ? (count - i) % count : i % count].position;
			lowestBounds.Encapsulate(linePoints[i]);
			if (i > 0) {
				lineLengths[i] = lineLengths[i - 1] + Vector3.Distance(linePoints[i - 1], linePoints[i]);
			}
		}
		totalLength = lineLengths[count];
	}

	public int GetNextIndex(int idx) {
		return (idx + 1) % pathNodes.Length;
	}

	public int GetPrevIndex(int idx) {
		return (idx - 1 + pathNodes.Length) % pathNodes.Length;
	}

	/// <summary>
	/// The nearest path node, passing over nodes more than heightRange above or below pos (a road
	/// crossing over or under) unless no node is within that height.
	/// </summary>
	public int GetNearestPathNode(Vector3 pos, float heightRange) {
		int nearest = -1;
		int nearestAny = 0;
		float minSqr = float.MaxValue;
		float minSqrAny = float.MaxValue;
		for (int i = 0; i < pathNodes.Length; i++) {
			float sqr = (pathNodes[i].position - pos).sqrMagnitude;
			if (sqr < minSqrAny) {
				minSqrAny = sqr;
				nearestAny = i;
			}
			if (sqr < minSqr && Mathf.Abs(pathNodes[i].position.y - pos.y) <= heightRange) {
				minSqr = sqr;
				nearest = i;
			}
		}
		return nearest >= 0 ? nearest : nearestAny;
	}

	/// <summary>
	/// t of the point of the road line nearest to pos.
	/// </summary>
	public float getPassedTimeOnSpline(Vector3 pos) {
		return nearestOnLine(pos, 1f);
	}

	public Vector3 getPositionOnSpline(float t) {
		int i = segmentAt(t);
		float segLength = lineLengths[i + 1] - lineLengths[i];
		float k = segLength > 0f ? (t * totalLength - lineLengths[i]) / segLength : 0f;
		return Vector3.Lerp(linePoints[i], linePoints[i + 1], k);
	}

	public Quaternion getRotationOnSpline(float t) {
		int i = segmentAt(t);
		return Quaternion.LookRotation(linePoints[i + 1] - linePoints[i]);
	}

	/// <summary>
	/// t of the point of the road line under pos: the nearest one seen from above.
	/// </summary>
	public float getPassedTimeOnGround(Vector3 pos) {
		return nearestOnLine(pos, 0f);
	}

	int segmentAt(float t) {
		float len = Mathf.Clamp01(t) * totalLength;
		int i = 0;
		while (i < linePoints.Length - 2 && lineLengths[i + 1] < len) {
			i++;
		}
		return i;
	}

	// yWeight 0 measures distance on the ground plane only.
	float nearestOnLine(Vector3 pos, float yWeight) {
		float best = 0f;
		float minSqr = float.MaxValue;
		for (int i = 0; i < linePoints.Length - 1; i++) {
			Vector3 a = linePoints[i];
			Vector3 ab = linePoints[i + 1] - a;
			Vector3 ap = pos - a;
			ab.y *= yWeight;
			ap.y *= yWeight;
			float k = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(ap, ab) / ab.sqrMagnitude) : 0f;
			float sqr = (ap - ab * k).sqrMagnitude;
			if (sqr < minSqr) {
				minSqr = sqr;
				best = (lineLengths[i] + k * (lineLengths[i + 1] - lineLengths[i])) / totalLength;
			}
		}
		return best;
	}
}
