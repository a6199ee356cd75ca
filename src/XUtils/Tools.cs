using UnityEngine;

namespace XUtils {
	public class Tools {
		/// <summary>
		/// An instance of the prefab under the parent at that local position, keeping the prefab's local rotation and scale.
		/// </summary>
		public static GameObject Instantiate(GameObject prefab, Transform parent, Vector3 localPos) {
			GameObject obj = Object.Instantiate(prefab, parent);
			obj.transform.localPosition = localPos;
			return obj;
		}

		public static GameObject Instantiate(GameObject prefab, Transform parent, Vector3 localPos, Quaternion localRot, Vector3 localScale) {
			GameObject obj = Instantiate(prefab, parent, localPos);
			obj.transform.localRotation = localRot;
			obj.transform.localScale = localScale;
			return obj;
		}

		/// <summary>
		/// Whether two floats have the same sign (zero counts as positive, as Mathf.Sign has it).
		/// </summary>
		public static bool FloatFlagEqual(float a, float b) {
			return Mathf.Sign(a) == Mathf.Sign(b);
		}
	}
}
