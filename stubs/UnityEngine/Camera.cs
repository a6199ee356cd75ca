// Stands in for UnityEngine.Camera: a behaviour on the camera object; nothing is drawn.
namespace UnityEngine {
    public class Camera : Behaviour {
    }
}
