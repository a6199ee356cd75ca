// Stand-in for Unity's Light: a behaviour on its object; nothing is lit.
namespace UnityEngine {
	public class Light : Behaviour { }
}
