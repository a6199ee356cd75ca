// Stand-in for Unity's Terrain and TerrainData: a square heightmap of heights 0..1, read and written as [y, x].
namespace UnityEngine {
	public class Terrain : Behaviour {
		public TerrainData terrainData;
	}

	public class TerrainData : Object {
		float[,] heights = new float[33, 33];
		public Vector3 size = new Vector3(1000f, 600f, 1000f);

		/// <summary>Samples a side; setting it starts a flat heightmap.</summary>
		public int heightmapResolution {
			get { return heights.GetLength(0); }
			set { heights = new float[value, value]; }
		}

		public int heightmapWidth { get { return heightmapResolution; } }
		public int heightmapHeight { get { return heightmapResolution; } }

		/// <summary>World units between two samples on x and z, and the height of 1 on y.</summary>
		public Vector3 heightmapScale {
			get { return new Vector3(size.x / (heightmapResolution - 1), size.y, size.z / (heightmapResolution - 1)); }
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height) {
			float[,] result = new float[height, width];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					result[y, x] = heights[yBase + y, xBase + x];
				}
			}
			return result;
		}

		public void SetHeights(int xBase, int yBase, float[,] values) {
			for (int y = 0; y < values.GetLength(0); y++) {
				for (int x = 0; x < values.GetLength(1); x++) {
					heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
				}
			}
		}
	}
}
