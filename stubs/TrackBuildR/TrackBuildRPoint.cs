// Stand-in replacement for the TrackBuildR track builder: a point of a track and the curve that starts at it.
using UnityEngine;

public class TrackBuildRPoint {
	public Vector3 position;
	public Vector3 forwardControlPoint;
	// Half the road's width: the road runs this far to each side of the curve.
	public float width = 8f;
	// Height of the road's centre above its edges.
	public float crown = 0f;
	public bool isDirty = true;
	// Holds the renderer of the curve from this point to the next.
	public GameObject holder;

	// The curve's samples, written by TrackBuildRTrack.RecalculateCurves.
	public int storedPointSize;
	public Vector3[] sampledPoints;
	public Vector3[] sampledTrackCrosses;
	public float[] sampledWidths;
	public float[] sampledCrowns;
}
