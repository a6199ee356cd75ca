// Stand-in for Unity's UnityEngine.Random: seedable; the int Range excludes its top, the float Range includes it.
namespace UnityEngine {
	public static class Random {
		static System.Random random = new System.Random(0);

		public static void InitState(int seed) { random = new System.Random(seed); }

		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static float value { get { return (float)random.Next(0, 1 << 24) / ((1 << 24) - 1); } }
	}
}
