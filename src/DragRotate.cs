using UnityEngine;

// The car stand: dragRegion is where the player drags it round; manualRot is set while the code turns it.
public class DragRotate : MonoBehaviour {
    public bool manualRot = false;
    public Transform dragRegion;

    public void RotateToEulerAngle(float y) {
        manualRot = true;
        transform.localEulerAngles = new Vector3(0f, y, 0f);
    }
}
