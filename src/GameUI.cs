using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race HUD: the tips, the nitro bar, lap, rank, fly time and drift distance, the forced
/// guide, and the result at the end of the race.
/// </summary>
public class GameUI : MonoBehaviour {
	public static GameUI instance;

	public static bool gamePause;
	public static bool isReady;
	public static bool levelComplete;

	public enum TipType {
		DriftDis,
		FlyTime,
		SafeDrive,
		PerfectNitro
	}

	/// <summary>
	/// The tip panels, in TipType order.
	/// </summary>
	public GameObject[] tips;
	/// <summary>
	/// How long a SafeDrive or PerfectNitro tip stays up; the others are hidden by the car.
	/// </summary>
	public float tipShowTime = 1.5f;
	public Text driftDisText;
	public Text flyTimeText;
	public Text nitroText;
	public float nitroTweenSpeed = 100f;
	public GameObject nitro1Bg;
	public GameObject nitro2Bg;
	public Text lapText;
	public Text rankText;
	public GameObject guidePanel;
	public GameObject resultPanel;
	public Text resultText;

	[HideInInspector]
	public float totalFlyTime;
	[HideInInspector]
	public float totalDriftDis;
	[HideInInspector]
	public int safeDriveCount;
	[HideInInspector]
	public int perfectNitroCount;

	float nitroShown;
	float nitroTarget;
	Coroutine[] tipTimers = new Coroutine[4];

	void Awake() {
		instance = this;
		gamePause = false;
		isReady = false;
		levelComplete = false;
	}

	void Start() {
		updateLap(0);
	}

	void Update() {
		if (nitroShown != nitroTarget) {
			nitroShown = Mathf.MoveTowards(nitroShown, nitroTarget, nitroTweenSpeed * Time.deltaTime);
			showNitro();
		}
	}

	public void resetTip(TipType type, bool show) {
		GameObject tip = tips[(int)type];
		tip.SetActive(show);
		if (show && (type == TipType.SafeDrive || type == TipType.PerfectNitro)) {
			if (tipTimers[(int)type] != null) {
				StopCoroutine(tipTimers[(int)type]);
			}
			tipTimers[(int)type] = StartCoroutine(DelayInvoke.start(() => {
				tip.SetActive(false);
			}, tipShowTime));
		}
	}

	/// <summary>
	/// tween: the bar runs to the new total at nitroTweenSpeed a second instead of jumping.
	/// </summary>
	public void updateNitroBar(float total, bool tween) {
		nitroTarget = total;
		if (!tween) {
			nitroShown = total;
			showNitro();
		}
	}

	void showNitro() {
		nitroText.text = "Nitro " + Mathf.RoundToInt(nitroShown);
	}

	public void showNitro1Bg(bool show) {
		nitro1Bg.SetActive(show);
	}

	public void showNitro2Bg(bool show) {
		nitro2Bg.SetActive(show);
	}

	public void hideGuide() {
		GuideItem.forceGuiding = false;
		guidePanel.SetActive(false);
	}

	public void updateRankIdx(int idx, bool anim) {
		rankText.text = "Rank " + (idx + 1) + "/" + RaceScene.instance.getAllRankedRacers().Count;
	}

	/// <summary>
	/// lap: the laps done; the HUD shows the lap being driven.
	/// </summary>
	public void updateLap(int lap) {
		int laps = XGlobal.instance.curCfgMatch.lap;
		lapText.text = "Lap " + Mathf.Min(lap + 1, laps) + "/" + laps;
	}

	public void updateFlyTime(float t) {
		flyTimeText.text = "Fly " + t.ToString("0.0") + "s";
	}

	public void updateDriftDis(float d) {
		driftDisText.text = "Drift " + Mathf.RoundToInt(d) + "m";
	}

	/// <summary>
	/// Ends the race for the player and shows the result.
	/// </summary>
	public void gameOver() {
		levelComplete = true;
		XCarController player = RaceScene.instance.playerCarEngine;
		resultText.text = "Rank " + (player.rankIdx + 1) + "  Time " + player.totalRunTime.ToString("0.00") + "s  Drift "
			+ Mathf.RoundToInt(totalDriftDis) + "m  Fly " + totalFlyTime.ToString("0.0") + "s  Safe drives " + safeDriveCount
			+ "  Perfect nitros " + perfectNitroCount;
		resultPanel.SetActive(true);
	}
}
