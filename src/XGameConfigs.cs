using UnityEngine;

/// <summary>
/// The game's data (the race's part of it): the levels of matches.
/// </summary>
public class XGameConfigs : MonoBehaviour {
	public static XGameConfigs instance;

	public enum CarRange {
		None,
		A,
		B,
		C
	}

	public enum MatchType {
		Race,
		Elimination,
		TestDrive
	}

	[System.Serializable]
	public class Match {
		public MatchType type;
		public int lap = 2;
		public string scene;
		public int needCarIdx = -1;
		public CarRange needCarRange;
		public string newRankTag;
	}

	[System.Serializable]
	public class MatchLevel {
		public Match[] matches;
		public string saleCarName;
	}

	public MatchLevel[] matchLevels = {
		new MatchLevel { matches = new Match[] {
			new Match { type = MatchType.Race, lap = 2, scene = "Race1", needCarRange = CarRange.A },
			new Match { type = MatchType.Elimination, lap = 3, scene = "Race1", needCarRange = CarRange.A },
			new Match { type = MatchType.TestDrive, lap = 1, scene = "Race1", needCarIdx = 1 }
		} }
	};

	void Awake() {
		instance = this;
	}
}
