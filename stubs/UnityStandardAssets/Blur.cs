// Stands in for Unity Standard Assets' Blur image effect: a behaviour on the camera; nothing is drawn.
namespace UnityStandardAssets.ImageEffects {
    public class Blur : UnityEngine.MonoBehaviour {
    }
}
