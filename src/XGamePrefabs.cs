using UnityEngine;

/// <summary>
/// Prefabs the race scene wires, shared by every car.
/// </summary>
public class XGamePrefabs : MonoBehaviour {
	public static XGamePrefabs instance;

	public GameObject projector;
	public GameObject fxDriftSmoke;

	void Awake() {
		instance = this;
	}
}
