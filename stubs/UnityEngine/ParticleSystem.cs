// Stand-in for Unity's ParticleSystem: whether it plays; nothing is drawn.
namespace UnityEngine {
	public class ParticleSystem : Component {
		bool playing;

		public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
