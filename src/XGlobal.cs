using UnityEngine;

/// <summary>
/// The game's state between screens (the race's part of it).
/// </summary>
public class XGlobal : MonoBehaviour {
	public static XGlobal instance;

	public XGameConfigs.Match curCfgMatch;

	public static bool fullNitroStart;

	public enum ControlMode {
		ButtonControl,
		Gravity
	}

	public enum GameSound {
		Passby_car_horn,
		voice_bite_me,
		voice_get_away_from_me,
		voice_no_way,
		voice_wipe_out
	}

	public class XReadOnly {
		public static readonly Color RACER_MAP_COLOR = Color.red;
		public static readonly Color PLAYER_MAP_COLOR = Color.green;
	}

	void Awake() {
		instance = this;
	}
}
