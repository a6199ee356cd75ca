// Stand-in for Unity's Cubemap (a car body's reflection): a blank texture of that size.
namespace UnityEngine {
	public enum TextureFormat { RGBA32 }

	public class Cubemap : Texture {
		public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = width; height = width; }
	}
}
