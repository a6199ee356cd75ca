using UnityEngine;

// The car model shown in the garage.
public class CarInGarage : MonoBehaviour {
    public Renderer bodyRenderer;

    // back at its spot on the stand
    public void resetPosion() {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }
}
