// Stand-in replacement for the TrackBuildR track builder: a track of points joined by cubic Bezier curves.
using System.Collections.Generic;
using UnityEngine;

public class TrackBuildRTrack : MonoBehaviour {
	public bool looped = true;
	public int curveSamples = 16;
	// Terrain tool settings (read by TrackBuildRTerrain).
	public float terrainAccuracy = 0.2f;
	public float terrainMergeMargin = 1.2f;
	public float terrainMergeWidth = 10f;
	public AnimationCurve mergeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public float conformAccuracy = 0.5f;

	private List<TrackBuildRPoint> points = new List<TrackBuildRPoint>();

	public TrackBuildRPoint this[int index] { get { return points[index]; } }

	public int realNumberOfPoints { get { return points.Count; } }

	public int numberOfCurves { get { return looped ? points.Count : points.Count - 1; } }

	// Adds a point at the end, then sets every point's forward control point from its neighbours (Catmull-Rom).
	public TrackBuildRPoint AddPoint(Vector3 position, float width) {
		TrackBuildRPoint point = new TrackBuildRPoint();
		point.position = position;
		point.width = width;
		points.Add(point);
		int count = points.Count;
		for (int i = 0; i < count; i++) {
			Vector3 prev = points[looped || i > 0 ? (i + count - 1) % count : i].position;
			Vector3 next = points[looped || i < count - 1 ? (i + 1) % count : i].position;
			points[i].forwardControlPoint = points[i].position + (next - prev) / 6f;
			points[i].isDirty = true;
		}
		return point;
	}

	// Resamples each curve whose point or next point is dirty.
	public void RecalculateCurves() {
		int count = points.Count;
		for (int i = 0; i < numberOfCurves; i++) {
			TrackBuildRPoint point = points[i];
			TrackBuildRPoint next = points[(i + 1) % count];
			if (!point.isDirty && !next.isDirty)
				continue;

			Vector3 p0 = point.position;
			Vector3 p1 = point.forwardControlPoint;
			Vector3 p2 = next.position * 2f - next.forwardControlPoint;
			Vector3 p3 = next.position;
			int size = curveSamples + 1;
			point.storedPointSize = size;
			point.sampledPoints = new Vector3[size];
			point.sampledTrackCrosses = new Vector3[size];
			point.sampledWidths = new float[size];
			point.sampledCrowns = new float[size];
			Bounds bounds = new Bounds(transform.TransformPoint(p0), Vector3.zero);
			for (int j = 0; j < size; j++) {
				float t = (float)j / curveSamples;
				float u = 1f - t;
				Vector3 sample = p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
				Vector3 tangent = (p1 - p0) * (u * u) + (p2 - p1) * (2f * u * t) + (p3 - p2) * (t * t);
				Vector3 cross = new Vector3(tangent.z, 0f, -tangent.x).normalized;
				float width = Mathf.Lerp(point.width, next.width, t);
				point.sampledPoints[j] = sample;
				point.sampledTrackCrosses[j] = cross;
				point.sampledWidths[j] = width;
				point.sampledCrowns[j] = Mathf.Lerp(point.crown, next.crown, t);
				bounds.Encapsulate(transform.TransformPoint(sample - cross * width));
				bounds.Encapsulate(transform.TransformPoint(sample + cross * width));
			}

			// Only an empty MeshRenderer holding the bounds of the road's sampled edges is made
			// here; TrackBuildR builds the road's visible meshes itself.
			if (point.holder == null) {
				point.holder = new GameObject("Curve " + i);
				point.holder.transform.SetParent(transform);
				point.holder.AddComponent<MeshRenderer>();
			}
			point.holder.GetComponent<MeshRenderer>().bounds = bounds;
		}
		foreach (TrackBuildRPoint point in points)
			point.isDirty = false;
	}
}
