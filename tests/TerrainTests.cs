using UnityEngine;
using Xunit;

// The terrain tool's jobs and the rules they rest on, on scenes built as the example builds them.
public class TerrainTests {
	static readonly float[] loopPoints = { 40, 26, 40, 8, 160, 26, 40, 8, 160, 14, 160, 8, 40, 14, 160, 8 };

	// A terrain 200 x 40 x 200 flat at 20 and the example's loop (at 26 along z = 40, at 14 along z = 160), its
	// points taken from the one numbered first.
	static TrackBuildRTrack loop(out Terrain terrain, int first = 0) {
		Engine.Reset();
		terrain = TerrainExample.buildTerrain(200, 40, 200, 65, 0.5f);
		float[] points = new float[16];
		for (int i = 0; i < 16; i++)
			points[i] = loopPoints[(i + first * 4) % 16];
		return TerrainExample.buildTrack(true, points);
	}

	// A figure eight whose curves 0 (at low) and 2 (at high) cross at (100, 100).
	static TrackBuildRTrack figureEight(float low, float high, out Terrain terrain) {
		Engine.Reset();
		terrain = TerrainExample.buildTerrain(200, 40, 200, 65, 0.5f);
		return TerrainExample.buildTrack(true, 40, low, 40, 8, 160, low, 160, 8, 160, high, 40, 8, 40, high, 160, 8);
	}

	// The height in world units of the cell the tool maps a point to.
	static float heightAt(Terrain terrain, Vector3 point) {
		TerrainData data = terrain.terrainData;
		int x = Mathf.RoundToInt(point.x / data.size.x * data.heightmapWidth);
		int z = Mathf.RoundToInt(point.z / data.size.z * data.heightmapHeight);
		return data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight)[z, x] * data.size.y;
	}

	// The cell under a road sample stands at the road's height: the edges less the accuracy (0.2), the middle a
	// crown (0) less the accuracy lower.
	static void onRoad(Terrain terrain, Vector3 sample) {
		Assert.InRange(heightAt(terrain, sample), sample.y - 0.45f, sample.y - 0.15f);
	}

	[Fact]
	public void mergeSetsTheRoadCellsToTheRoadHeight() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		TrackBuildRTerrain.MergeTerrain(track, terrain);

		onRoad(terrain, track[0].sampledPoints[8]);
		onRoad(terrain, track[2].sampledPoints[8]);
		Assert.Equal(20f, heightAt(terrain, new Vector3(100, 0, 100)), 3);
	}

	[Fact]
	public void mergeOfOneCurveChangesOnlyItsCells() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		TrackBuildRTerrain.MergeTerrain(track, terrain, track[0]);

		onRoad(terrain, track[0].sampledPoints[8]);
		Assert.Equal(20f, heightAt(terrain, track[2].sampledPoints[8]), 3);
	}

	[Fact]
	public void conformPutsThePointsOnTheGroundAndResamplesTheCurves() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		TrackBuildRTerrain.ConformTrack(track, terrain);

		for (int i = 0; i < track.realNumberOfPoints; i++) {
			Assert.Equal(20.5f, track[i].position.y, 3);
			Assert.Equal(20.5f, track[i].forwardControlPoint.y, 3);
			foreach (Vector3 sample in track[i].sampledPoints)
				Assert.Equal(20.5f, sample.y, 3);
		}
	}

	[Fact]
	public void conformOnARaisedTerrainAddsItsHeight() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		terrain.transform.position = new Vector3(0, 10, 0);
		TrackBuildRTerrain.ConformTrack(track, terrain);

		Assert.Equal(30.5f, track[0].position.y, 3);
		Assert.Equal(30.5f, track[0].forwardControlPoint.y, 3);
	}

	[Fact]
	public void resetSetsEverySampleToTheTop() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		TrackBuildRTerrain.MergeTerrain(track, terrain);
		TrackBuildRTerrain.ResetTerrain(track, terrain);

		foreach (float h in terrain.terrainData.GetHeights(0, 0, 65, 65))
			Assert.Equal(1f, h);
	}

	[Fact]
	public void mergeDropsSamplesOffTheGrid() {
		// Tracks wholly beside the terrain, left and right: clamped, they would write the border columns.
		foreach (float x in new float[] { -60, 260 }) {
			Engine.Reset();
			Terrain terrain = TerrainExample.buildTerrain(200, 40, 200, 65, 0.5f);
			TrackBuildRTrack track = TerrainExample.buildTrack(true, x, 30, 40, 8, x, 30, 160, 8, x + (x < 0 ? 15 : -15), 30, 100, 8);
			TrackBuildRTerrain.MergeTerrain(track, terrain);

			foreach (float h in terrain.terrainData.GetHeights(0, 0, 65, 65))
				Assert.Equal(0.5f, h);
		}
	}

	[Fact]
	public void whereSectionsCrossTheLowerWins() {
		// Either section written first.
		foreach (bool lowFirst in new bool[] { true, false }) {
			Terrain terrain;
			TrackBuildRTrack track = lowFirst ? figureEight(10, 30, out terrain) : figureEight(30, 10, out terrain);
			TrackBuildRTerrain.MergeTerrain(track, terrain);

			onRoad(terrain, track[lowFirst ? 0 : 2].sampledPoints[8]);
		}
	}

	[Fact]
	public void marginBlendsTowardTheEdgeHeightAndNeverOverRoad() {
		Terrain terrain;
		TrackBuildRTrack track = loop(out terrain);
		TrackBuildRTerrain.MergeTerrain(track, terrain);

		// Out from the road's edge (8 * 1.2) over the merge width (10): from the edge height back to the ground.
		foreach (int curve in new int[] { 0, 2 }) {
			Vector3 middle = track[curve].sampledPoints[8];
			Vector3 cross = track[curve].sampledTrackCrosses[8];
			float edge = middle.y - 0.2f;
			foreach (float side in new float[] { -1, 1 }) {
				float last = edge;
				foreach (float d in new float[] { 10, 13, 16, 19, 23 }) {
					float h = heightAt(terrain, middle + cross * d * side);
					Assert.InRange(h, Mathf.Min(edge, 20) - 0.001f, Mathf.Max(edge, 20) + 0.001f);
					Assert.True(Mathf.Abs(h - 20) <= Mathf.Abs(last - 20) + 0.001f);
					last = h;
				}
				Assert.InRange(heightAt(terrain, middle + cross * 14.6f * side), Mathf.Min(edge, 20) + 1, Mathf.Max(edge, 20) - 1);
				Assert.Equal(20f, last, 3);
			}
		}

		// Where margins overlap (at the bends) a cell keeps the blend nearest its section's edge height, so the
		// loop started at another point merges alike.
		float[,] heights = terrain.terrainData.GetHeights(0, 0, 65, 65);
		track = loop(out terrain, 2);
		TrackBuildRTerrain.MergeTerrain(track, terrain);
		Assert.Equal(heights, terrain.terrainData.GetHeights(0, 0, 65, 65));

		// The low road (curve 0, written first) next to the crossing lies under the high section's margin.
		track = figureEight(10, 30, out terrain);
		TrackBuildRTerrain.MergeTerrain(track, terrain);
		onRoad(terrain, track[0].sampledPoints[7]);
		onRoad(terrain, track[0].sampledPoints[9]);
	}

	[Fact]
	public void anUntouchedCellIsFilledOnlyFromTwoEditedNeighboursAndNeverOnTheBorder() {
		// One sample every 10 units; a zero-width road at 30 (edited to 29.8) on the cells (c, c), c = 0..6.
		Engine.Reset();
		Terrain terrain = TerrainExample.buildTerrain(90, 40, 90, 9, 0.5f);
		TrackBuildRTrack track = TerrainExample.buildTrack(false, -15, 30, -15, 0, 65, 30, 65, 0);
		track.terrainMergeWidth = 0;
		TrackBuildRTerrain.MergeTerrain(track, terrain);

		float[,] heights = terrain.terrainData.GetHeights(0, 0, 9, 9);
		for (int z = 0; z < 9; z++) {
			for (int x = 0; x < 9; x++) {
				// Beside the road both diagonal neighbours are edited, except at its end (6, 6) and on the border.
				bool road = x == z && x <= 6;
				bool filled = Mathf.Abs(x - z) == 1 && Mathf.Min(x, z) >= 1 && Mathf.Max(x, z) <= 6;
				Assert.Equal(road || filled ? 29.8f : 20f, heights[z, x] * 40, 3);
			}
		}
	}

	[Fact]
	public void conformClampsPointsOffTheTerrainToItsEdge() {
		Engine.Reset();
		Terrain terrain = TerrainExample.buildTerrain(200, 40, 200, 65, 0.5f);
		float[,] heights = terrain.terrainData.GetHeights(0, 0, 65, 65);
		for (int z = 0; z < 65; z++) {
			heights[z, 0] = 0.25f;
			heights[z, 64] = 0.75f;
		}
		terrain.terrainData.SetHeights(0, 0, heights);
		TrackBuildRTrack track = TerrainExample.buildTrack(true, -30, 0, 100, 8, 100, 0, 40, 8, 260, 0, 100, 8, 100, 0, 160, 8);
		TrackBuildRTerrain.ConformTrack(track, terrain);

		Assert.Equal(10.5f, track[0].position.y, 3);
		Assert.Equal(10.5f, track[0].forwardControlPoint.y, 3);
		Assert.Equal(20.5f, track[1].position.y, 3);
		Assert.Equal(30.5f, track[2].position.y, 3);
		Assert.Equal(30.5f, track[2].forwardControlPoint.y, 3);
	}
}
