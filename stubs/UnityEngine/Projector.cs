// Stand-in for Unity's Projector (the car's shadow blob): a behaviour on its object; nothing is drawn.
namespace UnityEngine {
	public class Projector : Behaviour { }
}
