// Stand-in for Unity's audio: state holders only, nothing is heard.
namespace UnityEngine {
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float pitch = 1f;
		public float minDistance = 1f;
		bool playing;

		public bool isPlaying { get { return playing && isActiveAndEnabled; } }

		/// <summary>
		/// This stays playing until Stop, while Unity's AudioSource stops by itself when a
		/// non-looping clip reaches its end.
		/// </summary>
		public void Play() { playing = clip != null; }
		public void Stop() { playing = false; }
		public void PlayOneShot(AudioClip oneShot) { }
		public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
	}
}
