/*
 * One music source and one sound source live on a persistent object made on first use of Instance.
 * Named clips are loaded from Resources when played. Cars get sources of their own from
 * createSoundSource.
 */
using UnityEngine;

/// <summary>
/// The game's sounds and music: sources made on a car, named sounds and music played when their switch is on.
/// </summary>
public class AudioPlayer : MonoBehaviour {
	static AudioPlayer instance;

	public bool musicOn = true;
	public bool soundOn = true;
	public float musicVolume = 1f;
	public float soundVolume = 1f;

	AudioSource musicSource;
	AudioSource soundSource;

	public static AudioPlayer Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("AudioPlayer");
				DontDestroyOnLoad(go);
				// AddComponent runs Awake at once, so both sources exist when Instance returns.
				instance = go.AddComponent<AudioPlayer>();
			}
			return instance;
		}
	}

	void Awake() {
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		soundSource = gameObject.AddComponent<AudioSource>();
	}

	public AudioSource createSoundSource(Transform parent, float minDistance, float volume, AudioClip clip, bool loop, bool play) {
		// The source goes on the parent's object, not on this player's.
		AudioSource source = parent.gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.minDistance = minDistance;
		source.volume = volume;
		source.clip = clip;
		source.loop = loop;
		if (play) {
			source.Play();
		}
		return source;
	}

	public void playSound(string name) {
		if (!soundOn) {
			return;
		}
		// soundVolume is read here on each play, which is why setSoundVolume only stores it.
		soundSource.PlayOneShot(Resources.Load<AudioClip>(name), soundVolume);
		Debug.Log("sound: " + name);
	}

	public void playMusic(string name) {
		// The clip is set even while music is off, so updateMusicState(true) later plays it.
		musicSource.clip = Resources.Load<AudioClip>(name);
		musicSource.volume = musicVolume;
		if (musicOn) {
			musicSource.Play();
		}
	}

	public void updateMusicState(bool on) {
		musicOn = on;
		if (on) {
			musicSource.Play();
		} else {
			musicSource.Stop();
		}
	}

	public void updateSoundState(bool on) {
		soundOn = on;
	}

	public void setMusicVolume(float v) {
		musicVolume = v;
		musicSource.volume = v;
	}

	public void setSoundVolume(float v) {
		soundVolume = v;
	}
}
