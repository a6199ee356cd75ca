/*
 * Drives a terrain tool from a text script. "terrain" and "point" lines set up a flat terrain and
 * collect track points. The first line with any other word builds a looped track from all
 * collected points and runs that command (merge, merge at one point, conform or reset) on the
 * track and terrain. It then prints the command, a sampled grid of the heightmap, and for conform
 * each point's heights before and after. Lines after that command are never read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// The terrain scene: a terrain and a looped TrackBuildR track read from the input, and one of the terrain tool's
// editor buttons pressed on them.
public static class TerrainExample {
	// A terrain of width x height x length world units and resolution x resolution samples, flat at startHeight (0..1).
	public static Terrain buildTerrain(float width, float height, float length, int resolution, float startHeight) {
		GameObject go = new GameObject("Terrain");
		Terrain terrain = go.AddComponent<Terrain>();
		TerrainData data = new TerrainData();
		data.heightmapResolution = resolution;
		data.size = new Vector3(width, height, length);
		// Indexed [y, x], with y the row along z, the same order printHeights reads back.
		float[,] heights = new float[resolution, resolution];
		for (int y = 0; y < resolution; y++)
			for (int x = 0; x < resolution; x++)
				heights[y, x] = startHeight;
		// Writes the whole array from sample (0, 0). Heights are fractions of size.y, so
		// startHeight 0.5 with height 20 puts the surface 10 units above the terrain object.
		data.SetHeights(0, 0, heights);
		terrain.terrainData = data;
		return terrain;
	}

	// A track through the given points, four numbers a point: x, y, z and the road's half width.
	public static TrackBuildRTrack buildTrack(bool looped, params float[] points) {
		GameObject go = new GameObject("Track");
		TrackBuildRTrack track = go.AddComponent<TrackBuildRTrack>();
		track.looped = looped;
		// Numbers are taken four at a time, and a short tail is dropped: 10 numbers give two
		// points and ignore the last two.
		for (int i = 0; i + 3 < points.Length; i += 4)
			track.AddPoint(new Vector3(points[i], points[i + 1], points[i + 2]), points[i + 3]);
		track.RecalculateCurves();
		return track;
	}

	public static void run(TextReader input, TextWriter output) {
		Terrain terrain = null;
		List<float> points = new List<float>();
		string line;
		while ((line = input.ReadLine()) != null) {
			// A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so
			// a blank line has no words and is skipped.
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			// The first word is the command and the rest are numbers, parsed with the invariant
			// culture so "1.5" reads the same under any locale; a word that is not a number
			// throws.
			float[] numbers = new float[words.Length - 1];
			for (int i = 1; i < words.Length; i++)
				numbers[i - 1] = float.Parse(words[i], CultureInfo.InvariantCulture);
			if (words[0] == "terrain") {
				// Needs five numbers; a fractional resolution is truncated by the cast.
				terrain = buildTerrain(numbers[0], numbers[1], numbers[2], (int)numbers[3], numbers[4]);
				continue;
			}
			if (words[0] == "point") {
				points.AddRange(numbers);
				continue;
			}

			TrackBuildRTrack track = buildTrack(true, points.ToArray());
			// Interleaved per point: [2i] holds the position's y and [2i + 1] the forward control
			// point's y, both taken before the command changes them.
			float[] before = new float[track.realNumberOfPoints * 2];
			for (int i = 0; i < track.realNumberOfPoints; i++) {
				before[i * 2] = track[i].position.y;
				before[i * 2 + 1] = track[i].forwardControlPoint.y;
			}
			output.WriteLine("> " + line.Trim());
			if (words[0] == "merge" && numbers.Length == 0)
				TrackBuildRTerrain.MergeTerrain(track, terrain);
			else if (words[0] == "merge")
				TrackBuildRTerrain.MergeTerrain(track, terrain, track[(int)numbers[0]]);
			else if (words[0] == "conform")
				TrackBuildRTerrain.ConformTrack(track, terrain);
			else if (words[0] == "reset")
				TrackBuildRTerrain.ResetTerrain(track, terrain);
			else {
				output.WriteLine("unknown command: " + words[0]);
				return;
			}
			// An unknown command returns before this line, so no grid is printed for it.
			printHeights(terrain, output);
			if (words[0] == "conform") {
				for (int i = 0; i < track.realNumberOfPoints; i++) {
					TrackBuildRPoint point = track[i];
					// Start at the extremes so the first sample sets both bounds.
					float low = float.MaxValue, high = float.MinValue;
					foreach (Vector3 sample in point.sampledPoints) {
						low = Mathf.Min(low, sample.y);
						high = Mathf.Max(high, sample.y);
					}
					output.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"point {0} at x {1:F0} z {2:F0}: y {3:F2} -> {4:F2}, forward control y {5:F2} -> {6:F2}, its curve's samples at y {7:F2}..{8:F2}",
						i, point.position.x, point.position.z, before[i * 2], point.position.y, before[i * 2 + 1], point.forwardControlPoint.y, low, high));
				}
			}
			// One command per run: the loop ends after the first line that is neither terrain nor
			// point.
			return;
		}
	}

	// The heightmap in world units, every step-th sample (about 17 a row), one row of constant z a line.
	static void printHeights(Terrain terrain, TextWriter output) {
		TerrainData data = terrain.terrainData;
		int width = data.heightmapWidth;
		int height = data.heightmapHeight;
		// About 16 intervals a row, never 0: width 33 gives step 2 and columns 0, 2, ..., 32,
		// which is 17 samples; width 10 gives (9 / 16) = 0, raised to 1, so every sample is
		// printed.
		int step = Mathf.Max(1, (width - 1) / 16);
		float[,] heights = data.GetHeights(0, 0, width, height);
		Vector3 scale = data.heightmapScale;
		output.Write("  z \\ x");
		for (int x = 0; x < width; x += step)
			output.Write(string.Format(CultureInfo.InvariantCulture, "{0,6:F0}", x * scale.x));
		output.WriteLine();
		for (int y = 0; y < height; y += step) {
			output.Write(string.Format(CultureInfo.InvariantCulture, "{0,7:F0}", y * scale.z));
			for (int x = 0; x < width; x += step)
				output.Write(string.Format(CultureInfo.InvariantCulture, "{0,6:F1}", heights[y, x] * data.size.y + terrain.transform.position.y));
			output.WriteLine();
		}
	}
}
