using UnityEngine;

/// <summary>
/// The player's saved data over PlayerPrefs (the race's part of it).
/// </summary>
public static class LocalDB {
	public static float soundVolume {
		get { return PlayerPrefs.GetFloat("SoundVolume", 1f); }
	}

	// A new player has the forced guide pending.
	public static bool hasForceGuide {
		get { return PlayerPrefs.GetInt("ForceGuide", 1) == 1; }
	}

	public static XGlobal.ControlMode controlMode {
		get { return (XGlobal.ControlMode)PlayerPrefs.GetInt("ControlMode", (int)XGlobal.ControlMode.ButtonControl); }
	}
}
