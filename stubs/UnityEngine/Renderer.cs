// Stand-in for Unity's renderers, materials and textures: state holders only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		/// <summary>The world-space box the renderer covers; set by whoever builds it, as there are no meshes.</summary>
		public Bounds bounds;
		public Material sharedMaterial = new Material();
		[System.NonSerialized] bool ownMaterial;

		/// <summary>This renderer's own copy of its shared material, made on first use, as in Unity.</summary>
		public Material material {
			get {
				if (!ownMaterial) {
					sharedMaterial = new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object {
		public Color color = Color.white;
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material() { }

		public Material(Material source) {
			name = source.name;
			color = source.color;
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName) {
			Texture texture;
			return textures.TryGetValue(propertyName, out texture) ? texture : null;
		}
	}

	public class Texture : Object {
		public int width, height;
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
}
