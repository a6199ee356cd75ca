// Stand-in for Unity's LensFlare: a behaviour on its object; nothing is drawn.
namespace UnityEngine {
	public class LensFlare : Behaviour { }
}
