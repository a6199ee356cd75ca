// Stand-in for Unity's physics, plain: a Rigidbody moves by its velocity each fixed step; no collision detection
// (the host delivers OnCollisionEnter/Stay/Exit with SendMessage and a Collision it fills).
using System;

namespace UnityEngine {
	[Flags]
	public enum RigidbodyConstraints {
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		internal static void step(float dt) {
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
				body.step(dt);
			}
		}
	}

	public sealed class Rigidbody : Component {
		public Vector3 velocity;
		/// <summary>Radians a second about each world axis.</summary>
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float mass = 1f;
		public Vector3 centerOfMass;
		public RigidbodyConstraints constraints;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		internal void step(float dt) {
			if (isKinematic) {
				return;
			}
			velocity += Physics.gravity * dt;
			Vector3 move = velocity * dt;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) move.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) move.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) move.z = 0f;
			transform.position += move;
			Vector3 spin = angularVelocity;
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) spin.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) spin.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) spin.z = 0f;
			if (spin.sqrMagnitude > 1E-12f) {
				transform.rotation = Quaternion.AngleAxis(spin.magnitude * dt * Mathf.Rad2Deg, spin) * transform.rotation;
			}
		}
	}

	public struct ContactPoint {
		public Vector3 point;
		public Vector3 normal;
	}

	/// <summary>A contact as the physics would report it to one of the two bodies: the other object, the contact normal
	/// (pointing from the other body toward this one) and the relative velocity.</summary>
	public class Collision {
		public GameObject gameObject;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;

		public Collision(GameObject other, Vector3 normal, Vector3 relativeVelocity) {
			gameObject = other;
			this.relativeVelocity = relativeVelocity;
			contacts = new[] { new ContactPoint { point = other.transform.position, normal = normal } };
		}

		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
	}
}
