/*
 * Reshapes a Unity terrain heightmap around a track, and also moves track points onto the terrain.
 * The two MergeTerrain methods share one pipeline. They read the full heightmap and gather
 * renderer bounds. They then walk every sampled segment, stamping the road footprint and blending
 * side strips into scratch arrays, fill gaps with neighbour averages, and write the result back
 * with SetHeights. The overload that takes a curve runs that pipeline for that curve alone, using
 * only its renderer bounds. ConformTrack reads heights without changing them and snaps point and
 * forward-control heights to the ground before the track rebuilds its curves; ResetTerrain sets
 * every height to 1.
 */
using UnityEngine;

public class TrackBuildRTerrain {
	/// <summary>
	/// Carves the terrain under every curve of the track. Road cells are set to the road's height,
	/// a strip of terrainMergeWidth on each side eases from the old ground toward the road edge
	/// along track.mergeCurve, and cells left unwritten are then filled or restored in a final
	/// pass.
	/// </summary>
	public static void MergeTerrain(TrackBuildRTrack track, Terrain terrain) {
		TerrainData terrainData = terrain.terrainData;
		int width = terrainData.heightmapWidth;
		int height = terrainData.heightmapHeight;

		float terrainHeightSpace = terrain.terrainData.heightmapScale.y;
		// Terrain origin height expressed in heightmap units, so that it can be subtracted from
		// converted world heights below.
		float terrainPosition = terrain.transform.position.y / terrainHeightSpace;
		Vector3 terrainSpace = terrainData.heightmapScale;
		float accuracy = track.terrainAccuracy;
		float mergeMargin = track.terrainMergeMargin;

		// Heights are normalized to 0..1 and GetHeights returns them indexed [row, column], which
		// is why the stamping loops index [yPos, xPos]. editedPoints starts all zero, and the
		// final pass treats a zero cell as one no loop wrote to.
		float[,] points = terrainData.GetHeights(0, 0, width, height);
		float[,] editedPoints = new float[width, height];
		float[,] smoothedPoints = new float[width, height];
		// Set to 1 once a cell lies under the road surface itself; the side-strip loops test it so
		// that they never overwrite road cells.
		int[,] pointExists = new int[width, height];

		// The union of every renderer under each curve holder; curves without a holder add
		// nothing.
		Bounds trackBounds = new Bounds();
		int numCurves = track.numberOfCurves;
		for (int i = 0; i < numCurves; i++) {
			TrackBuildRPoint curve = track[i];
			if (curve.holder == null)
				continue;

			Renderer[] renderers = curve.holder.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				trackBounds.Encapsulate(renderer.bounds);
			}
		}

		// Track offset from the terrain origin; adding it to a track-local sample gives its
		// position relative to the terrain corner.
		Vector3 trackPos = track.transform.position - terrain.transform.position;
		// In the grid mapping below the bounds size cancels out, so x maps as (local x / terrain
		// width) * heightmapWidth. Example: 250 m into a 1000 m terrain with a 513-wide heightmap
		// gives round(128.25) = 128. The y term turns world metres into normalized height.
		Vector3 conversion = new Vector3(trackBounds.size.x / terrainData.size.x, 1.0f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z);
		// Scale conversion!

		float terrainMergeWidth = track.terrainMergeWidth;
		AnimationCurve curveSmoothing = track.mergeCurve;

		// Finest horizontal spacing between heightmap samples, used to make the segment stepping
		// dense enough to hit every cell.
		float minTerrainScale = Mathf.Min(terrainSpace.x, terrainSpace.z);

		for (int h = 0; h < numCurves; h++) {
			TrackBuildRPoint curve = track[h];
			int size = curve.storedPointSize;
			for (int j = 0; j < size - 1; j++) {
				Vector3 point = curve.sampledPoints[j];
				Vector3 nextPoint = curve.sampledPoints[j+1];

				Vector3 trackCross = curve.sampledTrackCrosses[j];
				Vector3 nextTrackCross = curve.sampledTrackCrosses[j+1];

				// Road half-width from the stored sample, scaled by the merge margin so the
				// flattened band can be wider or narrower than the mesh.
				float width1 = curve.sampledWidths[j] * mergeMargin;
				float width2 = curve.sampledWidths[j+1] * mergeMargin;

				// Four outer corners of the segment, one per side at each end, reaching past the
				// road edge by the merge width; their heights set the left and right edge heights.
				Vector3 detailPoint1 = point - trackCross * (width1 + terrainMergeWidth);
				Vector3 detailPoint2 = point + trackCross * (width1 + terrainMergeWidth);
				Vector3 detailPoint3 = nextPoint - nextTrackCross * (width2 + terrainMergeWidth);
				Vector3 detailPoint4 = nextPoint + nextTrackCross * (width2 + terrainMergeWidth);

				// Crown height less the accuracy offset; it later becomes the hump height across
				// the road.
				float height1 = curve.sampledCrowns[j] - accuracy;
				float height2 = curve.sampledCrowns[j+1] - accuracy;

				// Smoothing
				float distance1 = Vector3.Distance(detailPoint1, detailPoint3) * 1.8f;
				float distance2 = Vector3.Distance(detailPoint2, detailPoint4) * 1.8f;
				float longestDistance = Mathf.Max(distance1, distance2);
				// Example: 2 m sample spacing and 10 m outer edges give 18 after the 1.8 factor,
				// so the step is 2 / 18 * 0.125 ≈ 0.0139, about 72 slices per segment.
				float smoothingStep = (minTerrainScale / longestDistance) * 0.125f;

				// Example: corner y of 30, accuracy 0, terrain height 600 and terrain at y 0 give
				// 30 / 600 = 0.05 in heightmap units.
				float finalHeightPoint1 = (detailPoint1.y - accuracy) * conversion.y - terrainPosition;
				float finalHeightPoint2 = (detailPoint2.y - accuracy) * conversion.y - terrainPosition;
				float finalHeightPoint3 = (detailPoint3.y - accuracy) * conversion.y - terrainPosition;
				float finalHeightPoint4 = (detailPoint4.y - accuracy) * conversion.y - terrainPosition;

				// f runs from 0 toward 1 along the segment, and every slice interpolates position,
				// cross direction, width, crown and edge heights between the two samples.
				for (float f = 0; f < 1.0f; f += smoothingStep) {
					Vector3 pointValue = Vector3.Lerp(point, nextPoint, f);
					Vector3 trackCrossValue = Vector3.Lerp(trackCross, nextTrackCross, f);
					float widthValue = Mathf.Lerp(width1, width2, f);
					float heightValue = Mathf.Lerp(height1, height2, f);
					float split1Value = Mathf.Lerp(finalHeightPoint1, finalHeightPoint3, f);
					float split2Value = Mathf.Lerp(finalHeightPoint2, finalHeightPoint4, f);

					// Left and right road edges of this slice; a straight line of grid cells is
					// stamped between them.
					Vector3 p1 = pointValue - trackCrossValue * widthValue;
					Vector3 p2 = pointValue + trackCrossValue * widthValue;

					// Both ends are mapped to grid cells unclamped; out-of-range cells are skipped
					// inside the loop so that part of the line can still land on the terrain.
					int xMin = Mathf.RoundToInt(((p1.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMin = Mathf.RoundToInt(((p1.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
					int xMax = Mathf.RoundToInt(((p2.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMax = Mathf.RoundToInt(((p2.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

					int deltaX = xMin - xMax;
					int deltaY = yMin - yMax;

					// The product of both grid spans oversamples the line so that no cell along it
					// is missed. Example: spans of 6 and 3 give 18 samples, with lerp going from 0
					// up to 17/18, so the end cell itself is never reached.
					int amount = Mathf.Max(Mathf.Abs(deltaX), 1) * Mathf.Max(Mathf.Abs(deltaY), 1);

					for (int k = 0; k < amount; k++) {
						float lerp = (float)k / (float)amount;
						int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin, xMax, lerp));
						int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin, yMax, lerp));

						if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
							continue;

						// A sine hump scaled by the crown: zero at both edges, full crown at
						// mid-width (lerp 0.5). Example: crown 0.3, accuracy 0.1 and height scale
						// 600 add 0.2 / 600 at the centre.
						float smoothness = Mathf.Sin(lerp * Mathf.PI) * heightValue / terrainHeightSpace; // Smoothness
						float pointHeight = Mathf.Lerp(split1Value, split2Value, lerp) + smoothness;

						int pointSet = pointExists[yPos, xPos];

						// The first write to a cell always wins; later slices or curves crossing
						// it may only lower it, so overlaps keep the lowest road height.
						if (pointSet == 0 || editedPoints[yPos, xPos] > pointHeight)
							editedPoints[yPos, xPos] = pointHeight;
						pointExists[yPos, xPos] = 1;
					}

					// Outer end of the left strip, terrainMergeWidth beyond the left road edge;
					// lerp runs from there (0) back to the road edge (1).
					Vector3 p31 = p1 + trackCrossValue * terrainMergeWidth * -1;

					int xMin3 = Mathf.RoundToInt(((p31.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMin3 = Mathf.RoundToInt(((p31.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
					int xMax3 = Mathf.RoundToInt(((p1.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMax3 = Mathf.RoundToInt(((p1.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

					int deltaX3 = xMin3 - xMax3;
					int deltaY3 = yMin3 - yMax3;

					int amount3 = Mathf.Max(Mathf.Abs(deltaX3), 1) * Mathf.Max(Mathf.Abs(deltaY3), 1);

					for (int k = 0; k < amount3; k++) {
						float lerp = (float)k / (float)amount3;
						int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin3, xMax3, lerp));
						int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin3, yMax3, lerp));

						if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
							continue;

						// The curve value blends the original ground height (factor 0) toward the
						// left edge height (factor 1), so the strip meets the road and fades out
						// at its outer end.
						float factor = curveSmoothing.Evaluate(lerp);
						float split1 = split1Value;
						float pointHeight = Mathf.Lerp(points[yPos, xPos], split1, factor);

						float currentHeight = editedPoints[yPos, xPos];

						float currentDif = Mathf.Abs(currentHeight - split1);
						float dif = Mathf.Abs(pointHeight - split1);

						// Road cells are never replaced. An untouched cell still holds 0, so a
						// candidate is taken only when it lies closer to the edge height than the
						// value already there, zero included.
						if (dif < currentDif && pointExists[yPos, xPos] == 0)
							editedPoints[yPos, xPos] = pointHeight;
					}

					// The same strip on the right, blending toward the right edge height.
					Vector3 p32 = p2 + trackCrossValue * terrainMergeWidth;

					int xMin2 = Mathf.RoundToInt(((p32.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMin2 = Mathf.RoundToInt(((p32.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
					int xMax2 = Mathf.RoundToInt(((p2.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
					int yMax2 = Mathf.RoundToInt(((p2.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

					int deltaX2 = xMin2 - xMax2;
					int deltaY2 = yMin2 - yMax2;

					int amount2 = Mathf.Max(Mathf.Abs(deltaX2), 1) * Mathf.Max(Mathf.Abs(deltaY2), 1);

					for (int k = 0; k < amount2; k++) {
						float lerp = (float)k / (float)amount2;
						int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin2, xMax2, lerp));
						int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin2, yMax2, lerp));

						if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
							continue;

						float factor = curveSmoothing.Evaluate(lerp);
						float split2 = split2Value;
						float pointHeight = Mathf.Lerp(points[yPos, xPos], split2, factor);

						float currentHeight = editedPoints[yPos, xPos];

						float currentDif = Mathf.Abs(currentHeight - split2);
						float dif = Mathf.Abs(pointHeight - split2);

						if (dif < currentDif && pointExists[yPos, xPos] == 0)
							editedPoints[yPos, xPos] = pointHeight;
					}
				}
			}
		}

		// Gap fill: zero cells away from the border take the average of their non-zero four
		// neighbours, which closes holes the stepping missed; every other cell keeps its result.
		for(int j = 0; j < width; j++){
			for(int k = 0; k < height; k++){
				bool okXY = j > 0 && j < width - 1 && k > 0 && k < height - 1;

				if(editedPoints[j, k] == 0){
					int points2 = 0;
					if(okXY){
						points2 += editedPoints[j + 1, k] == 0 ? 0 : 1;
						points2 += editedPoints[j - 1, k] == 0 ? 0 : 1;
						points2 += editedPoints[j, k + 1] == 0 ? 0 : 1;
						points2 += editedPoints[j, k - 1] == 0 ? 0 : 1;
					}

					// At least two written neighbours are needed. Example: neighbours 0.2 and 0.3
					// with the other two at 0 give 0.5 / 2 = 0.25.
					if(points2 > 1){
						float allPoints = 0;

						allPoints += editedPoints[j + 1, k] == 0 ? 0 : editedPoints[j + 1, k];
						allPoints += editedPoints[j - 1, k] == 0 ? 0 : editedPoints[j - 1, k];
						allPoints += editedPoints[j, k + 1] == 0 ? 0 : editedPoints[j, k + 1];
						allPoints += editedPoints[j, k - 1] == 0 ? 0 : editedPoints[j, k - 1];

						smoothedPoints[j, k] = allPoints / points2;
					}
					else{
						// Isolated zero cells and border cells fall back to the original ground
						// height, so terrain away from the track comes back unchanged.
						smoothedPoints[j, k] = points[j, k];
					}
				}
				else{
					// Written cells, whether road or strip, go through as stamped.
					smoothedPoints[j, k] = editedPoints[j, k];
				}
			}
		}



		// Set the terrain!
		terrainData.SetHeights(0, 0, smoothedPoints);
		// Apply them
		terrain.terrainData = terrainData;
	}


	/// <summary>
	/// Single-curve form of the merge. The bounds come only from this curve's holder, and only its
	/// samples are stamped. Cells outside its footprint and strips are restored from the original
	/// heights by the final pass.
	/// </summary>
	public static void MergeTerrain(TrackBuildRTrack track, Terrain terrain, TrackBuildRPoint curve) {
		TerrainData terrainData = terrain.terrainData;
		int width = terrainData.heightmapWidth;
		int height = terrainData.heightmapHeight;

		float terrainHeightSpace = terrain.terrainData.heightmapScale.y;
		float terrainPosition = terrain.transform.position.y / terrainHeightSpace;
		Vector3 terrainSpace = terrainData.heightmapScale;
		float accuracy = track.terrainAccuracy;
		float mergeMargin = track.terrainMergeMargin;

		float[,] points = terrainData.GetHeights(0, 0, width, height);
		float[,] editedPoints = new float[width, height];
		float[,] smoothedPoints = new float[width, height];
		int[,] pointExists = new int[width, height];

		// A curve without a holder leaves the bounds empty.
		Bounds trackBounds = new Bounds();
		if (curve.holder != null) {
			Renderer[] renderers = curve.holder.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				trackBounds.Encapsulate(renderer.bounds);
			}
		}

		Vector3 trackPos = track.transform.position - terrain.transform.position;
		Vector3 conversion = new Vector3(trackBounds.size.x / terrainData.size.x, 1.0f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z);
		// Scale conversion!

		float terrainMergeWidth = track.terrainMergeWidth;
		AnimationCurve curveSmoothing = track.mergeCurve;

		float minTerrainScale = Mathf.Min(terrainSpace.x, terrainSpace.z);

		int size = curve.storedPointSize;
		// Each pair of neighbouring samples forms one segment; with fewer than two stored samples
		// nothing is stamped and only the gap-fill pass runs.
		for (int j = 0; j < size - 1; j++) {
			Vector3 point = curve.sampledPoints[j];
			Vector3 nextPoint = curve.sampledPoints[j + 1];

			Vector3 trackCross = curve.sampledTrackCrosses[j];
			Vector3 nextTrackCross = curve.sampledTrackCrosses[j + 1];

			float width1 = curve.sampledWidths[j] * mergeMargin;
			float width2 = curve.sampledWidths[j + 1] * mergeMargin;

			Vector3 detailPoint1 = point - trackCross * (width1 + terrainMergeWidth);
			Vector3 detailPoint2 = point + trackCross * (width1 + terrainMergeWidth);
			Vector3 detailPoint3 = nextPoint - nextTrackCross * (width2 + terrainMergeWidth);
			Vector3 detailPoint4 = nextPoint + nextTrackCross * (width2 + terrainMergeWidth);

			float height1 = curve.sampledCrowns[j] - accuracy;
			float height2 = curve.sampledCrowns[j + 1] - accuracy;

			// Smoothing
			float distance1 = Vector3.Distance(detailPoint1, detailPoint3) * 1.8f;
			float distance2 = Vector3.Distance(detailPoint2, detailPoint4) * 1.8f;
			float longestDistance = Mathf.Max(distance1, distance2);
			float smoothingStep = (minTerrainScale / longestDistance) * 0.125f;

			float finalHeightPoint1 = (detailPoint1.y - accuracy) * conversion.y - terrainPosition;
			float finalHeightPoint2 = (detailPoint2.y - accuracy) * conversion.y - terrainPosition;
			float finalHeightPoint3 = (detailPoint3.y - accuracy) * conversion.y - terrainPosition;
			float finalHeightPoint4 = (detailPoint4.y - accuracy) * conversion.y - terrainPosition;

			// Same slicing as the all-curve merge; the step is per segment, so longer segments get
			// more slices.
			for (float f = 0; f < 1.0f; f += smoothingStep) {
				Vector3 pointValue = Vector3.Lerp(point, nextPoint, f);
				Vector3 trackCrossValue = Vector3.Lerp(trackCross, nextTrackCross, f);
				float widthValue = Mathf.Lerp(width1, width2, f);
				float heightValue = Mathf.Lerp(height1, height2, f);
				float split1Value = Mathf.Lerp(finalHeightPoint1, finalHeightPoint3, f);
				float split2Value = Mathf.Lerp(finalHeightPoint2, finalHeightPoint4, f);

				Vector3 p1 = pointValue - trackCrossValue * widthValue;
				Vector3 p2 = pointValue + trackCrossValue * widthValue;

				int xMin = Mathf.RoundToInt(((p1.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMin = Mathf.RoundToInt(((p1.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
				int xMax = Mathf.RoundToInt(((p2.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMax = Mathf.RoundToInt(((p2.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

				int deltaX = xMin - xMax;
				int deltaY = yMin - yMax;

				int amount = Mathf.Max(Mathf.Abs(deltaX), 1) * Mathf.Max(Mathf.Abs(deltaY), 1);

				for (int k = 0; k < amount; k++) {
					float lerp = (float)k / (float)amount;
					int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin, xMax, lerp));
					int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin, yMax, lerp));

					if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
						continue;

					float smoothness = Mathf.Sin(lerp * Mathf.PI) * heightValue / terrainHeightSpace; // Smoothness
					float pointHeight = Mathf.Lerp(split1Value, split2Value, lerp) + smoothness;

					int pointSet = pointExists[yPos, xPos];

					// Overlapping slices keep the lowest road height, and the cell is marked as
					// road for the strip tests.
					if (pointSet == 0 || editedPoints[yPos, xPos] > pointHeight)
						editedPoints[yPos, xPos] = pointHeight;
					pointExists[yPos, xPos] = 1;
				}

				Vector3 p31 = p1 + trackCrossValue * terrainMergeWidth * -1;

				int xMin3 = Mathf.RoundToInt(((p31.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMin3 = Mathf.RoundToInt(((p31.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
				int xMax3 = Mathf.RoundToInt(((p1.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMax3 = Mathf.RoundToInt(((p1.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

				int deltaX3 = xMin3 - xMax3;
				int deltaY3 = yMin3 - yMax3;

				int amount3 = Mathf.Max(Mathf.Abs(deltaX3), 1) * Mathf.Max(Mathf.Abs(deltaY3), 1);

				for (int k = 0; k < amount3; k++) {
					float lerp = (float)k / (float)amount3;
					int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin3, xMax3, lerp));
					int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin3, yMax3, lerp));

					if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
						continue;

					float factor = curveSmoothing.Evaluate(lerp);
					float split1 = split1Value;
					float pointHeight = Mathf.Lerp(points[yPos, xPos], split1, factor);

					float currentHeight = editedPoints[yPos, xPos];

					float currentDif = Mathf.Abs(currentHeight - split1);
					float dif = Mathf.Abs(pointHeight - split1);

					// The strip may write only off-road cells, and only where it moves closer to
					// the left edge height.
					if (dif < currentDif && pointExists[yPos, xPos] == 0)
						editedPoints[yPos, xPos] = pointHeight;
				}

				Vector3 p32 = p2 + trackCrossValue * terrainMergeWidth;

				int xMin2 = Mathf.RoundToInt(((p32.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMin2 = Mathf.RoundToInt(((p32.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);
				int xMax2 = Mathf.RoundToInt(((p2.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
				int yMax2 = Mathf.RoundToInt(((p2.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

				int deltaX2 = xMin2 - xMax2;
				int deltaY2 = yMin2 - yMax2;

				int amount2 = Mathf.Max(Mathf.Abs(deltaX2), 1) * Mathf.Max(Mathf.Abs(deltaY2), 1);

				for (int k = 0; k < amount2; k++) {
					float lerp = (float)k / (float)amount2;
					int xPos = Mathf.RoundToInt(Mathf.Lerp(xMin2, xMax2, lerp));
					int yPos = Mathf.RoundToInt(Mathf.Lerp(yMin2, yMax2, lerp));

					if (xPos < 0 || yPos < 0 || xPos >= width || yPos >= height)
						continue;

					float factor = curveSmoothing.Evaluate(lerp);
					float split2 = split2Value;
					float pointHeight = Mathf.Lerp(points[yPos, xPos], split2, factor);

					float currentHeight = editedPoints[yPos, xPos];

					float currentDif = Mathf.Abs(currentHeight - split2);
					float dif = Mathf.Abs(pointHeight - split2);

					if (dif < currentDif && pointExists[yPos, xPos] == 0)
						editedPoints[yPos, xPos] = pointHeight;
				}
			}
		}
		

		// A zero cell with two or more written neighbours takes their average; otherwise it
		// returns to its original height.
		for (int j = 0; j < width; j++) {
			for (int k = 0; k < height; k++) {
				bool okXY = j > 0 && j < width - 1 && k > 0 && k < height - 1;

				if (editedPoints[j, k] == 0) {
					int points2 = 0;
					if (okXY) {
						points2 += editedPoints[j + 1, k] == 0 ? 0 : 1;
						points2 += editedPoints[j - 1, k] == 0 ? 0 : 1;
						points2 += editedPoints[j, k + 1] == 0 ? 0 : 1;
						points2 += editedPoints[j, k - 1] == 0 ? 0 : 1;
					}

					if (points2 > 1) {
						float allPoints = 0;

						allPoints += editedPoints[j + 1, k] == 0 ? 0 : editedPoints[j + 1, k];
						allPoints += editedPoints[j - 1, k] == 0 ? 0 : editedPoints[j - 1, k];
						allPoints += editedPoints[j, k + 1] == 0 ? 0 : editedPoints[j, k + 1];
						allPoints += editedPoints[j, k - 1] == 0 ? 0 : editedPoints[j, k - 1];

						smoothedPoints[j, k] = allPoints / points2;
					}
					else {
						smoothedPoints[j, k] = points[j, k];
					}
				}
				else {
					smoothedPoints[j, k] = editedPoints[j, k];
				}
			}
		}

		// Set the terrain!
		terrainData.SetHeights(0, 0, smoothedPoints);
		// Apply them
		terrain.terrainData = terrainData;
	}

	/// <summary>
	/// Moves track points to the ground instead of changing the terrain. Each point position and
	/// forward control point is given the terrain height under it plus conformAccuracy.
	/// </summary>
	public static void ConformTrack(TrackBuildRTrack track, Terrain terrain) {
		TerrainData terrainData = terrain.terrainData;
		int width = terrainData.heightmapWidth;
		int height = terrainData.heightmapHeight;

		float terrainHeightSpace = terrain.terrainData.heightmapScale.y;
		float terrainPosition = terrain.transform.position.y / terrainHeightSpace;

		float conformAccuracy = track.conformAccuracy;

		float[,] points = terrainData.GetHeights(0, 0, width, height);

		Bounds trackBounds = new Bounds();

		int numCurves = track.numberOfCurves;
		for (int i = 0; i < numCurves; i++) {
			TrackBuildRPoint curve = track[i];
			if (curve.holder == null)
				continue;

			Renderer[] renderers = curve.holder.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				trackBounds.Encapsulate(renderer.bounds);
			}
		}

		Vector3 trackPos = track.transform.position - terrain.transform.position;

		Vector3 conversion = new Vector3(trackBounds.size.x / terrainData.size.x, 1.0f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z); 
		// Scale conversion!

		int num = track.realNumberOfPoints;
		// Walks realNumberOfPoints entries through the track indexer and reads no sampled data.
		for (int i = 0; i < num; i++) {
			TrackBuildRPoint curve = track[i];
			Vector3 point = curve.position;

			int xPos = Mathf.RoundToInt(((point.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
			int yPos = Mathf.RoundToInt(((point.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

			// Clamping means a point beyond the terrain takes the height of the nearest edge cell
			// instead of being skipped.
			xPos = Mathf.Clamp(xPos, 0, width - 1);
			yPos = Mathf.Clamp(yPos, 0, height - 1);

			float h = points[yPos, xPos];
			// Normalized height back to world y. Example: 0.25 on a 600 m terrain placed at y 10
			// with accuracy 0.5 gives 160.5.
			point.y = h * terrain.terrainData.size.y + terrain.transform.position.y + conformAccuracy;
			curve.position = point;

			Vector3 forwardPoint = curve.forwardControlPoint;

			// The forward control point is sampled at its own grid cell, so a handle over a slope
			// gets a different height from its point.
			xPos = Mathf.RoundToInt(((forwardPoint.x + trackPos.x) / trackBounds.size.x) * conversion.x * terrainData.heightmapWidth);
			yPos = Mathf.RoundToInt(((forwardPoint.z + trackPos.z) / trackBounds.size.z) * conversion.z * terrainData.heightmapHeight);

			xPos = Mathf.Clamp(xPos, 0, width - 1);
			yPos = Mathf.Clamp(yPos, 0, height - 1);

			h = points[yPos, xPos];
			forwardPoint.y = h * terrain.terrainData.size.y + terrain.transform.position.y + conformAccuracy;
			curve.forwardControlPoint = forwardPoint;

			// The point is marked dirty so the rebuild below picks up the moved positions; curves
			// are rebuilt once, after every point has moved.
			curve.isDirty = true;
		}
		track.RecalculateCurves();
	}

	/// <summary>
	/// Overwrites the whole heightmap with 1, the top of the normalized range, raising the terrain
	/// to its full height.
	/// </summary>
	public static void ResetTerrain(TrackBuildRTrack track, Terrain terrain) {
		TerrainData terrainData = terrain.terrainData;
		int width = terrainData.heightmapWidth;
		int height = terrainData.heightmapHeight;

		// Read only to obtain an array of the right shape; every value is replaced below.
		float[,] pc = terrainData.GetHeights(0, 0, width, height);

		for(int i = 0; i < width; i++){
			for(int j = 0; j < height; j++){
				pc[i, j] = 1;
			}
		}

		terrainData.SetHeights(0, 0, pc);
		terrain.terrainData = terrainData;
	}
}
