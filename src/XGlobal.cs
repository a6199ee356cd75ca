/*
 * Holds state shared between screens in static fields: the chosen level and match, the event list,
 * the notice, the mission reward counts and the pending free item. It also offers helpers on a
 * singleton that read XGameConfigs and LocalDB. checkMissionProgress recounts owned cars and stars
 * into the achievement missions, counts the finished missions and tells listeners through
 * MsgFacade. parseExtraData turns the server's JSON into the event list, notice and promotion.
 * showRewardAd sends its success message only when an ad's reward is granted.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's state between screens and its shared helpers.
public class XGlobal : MonoBehaviour {
    public static XGlobal instance;

    public enum ControlMode {ButtonControl, Gravity}
    public enum GameSound {Passby_car_horn, voice_bite_me, voice_get_away_from_me, voice_no_way, voice_wipe_out}
    public enum RankType {Global}
    public enum UM_PAGE {MainMenu, Garage, SelectLevel, SelectMatch, UpgradeCar, CarSale, Mission, Shop, DailyGift, FreeCoin,
        EventList, EventDetail, EventReward, EventRank}

    public class XReadOnly {
        public static readonly Color RACER_MAP_COLOR = Color.red;
        public static readonly Color PLAYER_MAP_COLOR = Color.green;
        /// <summary>
        /// CarGift1Name is a single name while the other packs are arrays, so ShopDlg wraps it in
        /// an array for its ownership check.
        /// </summary>
        public const string CarGift1Name = "Phantom";
        public static readonly string[] CarGift2Name = {"Vortex", "Blade", "Falcon"};
        public static readonly string[] CarGift3Name = {"Blade", "Phantom", "Vortex"};
        public static readonly string[] CarGift4Name = {"Thunder", "Phantom", "Blade"};
    }

    [System.Serializable]
    public class VipSet {
        public float carBuyOff;     // added to 1 as the price factor: -0.1 is 10% off
        public int extraGetDiamond; // given when the level is bought
    }

    [System.Serializable]
    class ExtraData {
        /// <summary>
        /// The field names match the keys of the server's JSON, because JsonUtility maps fields by
        /// name.
        /// </summary>
        public XGameConfigs.Match[] events;
        public string notice;
        public string promotionUrl;
        public string promotionImgUrl;
    }

    public static int screenW, screenH;
    public static bool fullNitroStart;
    public static int curBigLv, curSubLv;
    public static bool eventRacing;
    public static int curEventIdx;
    public static List<XGameConfigs.Match> eventsMatchList = new List<XGameConfigs.Match>();
    public static bool canGetRank;
    public static bool hasNotice;
    public static string notice;
    public static int curFreeTrialCarIdx = -1;
    public static int curFreeColorCarIdx = -1, curFreeColorIdx = -1;
    public static int missionRewardNoGettedCount, curCompleteAchieveCount;
    public static bool isPlayerHappy;
    /// <summary>
    /// The diamond count taken just before a purchase, set by ShopDlg.onBuy.
    /// </summary>
    public static int beforeBillingDiamond;

    public XGameConfigs.Match curCfgMatch;
    /// <summary>
    /// The guide match races one lap of a help scene with car 0, Falcon.
    /// </summary>
    public XGameConfigs.Match guideMatch = new XGameConfigs.Match {type = XGameConfigs.MatchType.Race, lap = 1, scene = "LV1_01_City_Help", needCarIdx = 0};

    /// <summary>
    /// There are four VIP levels; at carBuyOff -0.1 a price of 1000 becomes 900. ShopDlg shows
    /// vipLv + 1, so vipLv 0 reads VIP 1.
    /// </summary>
    public VipSet[] vipSet = {
        new VipSet {carBuyOff = -0.05f, extraGetDiamond = 50},
        new VipSet {carBuyOff = -0.1f, extraGetDiamond = 150},
        new VipSet {carBuyOff = -0.15f, extraGetDiamond = 400},
        new VipSet {carBuyOff = -0.2f, extraGetDiamond = 1000},
    };

    // colour indices 10 and 11 are the car's decals
    public Color[] carColors = {
        Color.white, Color.black, Color.red, new Color(1f, 0.5f, 0f), Color.yellow,
        Color.green, Color.blue, new Color(0.5f, 0f, 1f), new Color(1f, 0.4f, 0.7f), Color.gray,
    };

    void Awake() {
        instance = this;
        // Static fields outlive scene loads, so the screen size is read only on the first Awake,
        // while screenW is still 0, and later instances keep it.
        if (screenW == 0) {
            screenW = Screen.width;
            screenH = Screen.height;
        }
    }

    public string getCarNameByIdx(int idx) {
        var cars = XGameConfigs.instance.cars;
        // Returns null for an index outside cars.
        return idx >= 0 && idx < cars.Count ? cars[idx].name : null;
    }

    public int getCarIdxByName(string name) {
        // Returns -1 when no car has that name.
        return XGameConfigs.instance.cars.FindIndex(c => c.name == name);
    }

    // the performance figure before upgrades, weighted as the upgrade steps add to it
    public float getCarBasePerformance(int idx) {
        var car = XGameConfigs.instance.cars[idx];
        // acc is subtracted because fewer seconds is better: Falcon gives 180 + (3 - 6.5) + 3 ×
        // 220 + 6 × 5 = 866.5.
        return car.topSpeed + (3f - car.acc) + 3f * car.nosSpeed + 6f * car.handle;
    }

    public bool isCarUpgradeFull(int idx) {
        // Each car built by newCar has five price levels, so all four stats must reach level 5.
        int max = XGameConfigs.instance.cars[idx].upgradePrices.Length;
        return LocalDB.getCarTopSpeedLevel(idx) >= max && LocalDB.getCarAccLevel(idx) >= max
            && LocalDB.getCarNosSpeedLevel(idx) >= max && LocalDB.getCarHandleLevel(idx) >= max;
    }

    public int getAchieveMissionTypeIdx(XGameConfigs.MissionType type) {
        return System.Array.FindIndex(XGameConfigs.instance.achieveMissions, m => m.type == type);
    }

    public void updateUpgradeCarMission() {
        int idx = System.Array.FindIndex(XGameConfigs.instance.dailyMissions, m => m.type == XGameConfigs.MissionType.UpgradeCar);
        // Adds one to the UpgradeCar daily mission's stored progress, then recounts the pending
        // rewards.
        int progress = LocalDB.getMissionProgress(XGameConfigs.MissionType.UpgradeCar, MissionDlg.ContentType.Daily, idx);
        LocalDB.updateMissionProgress(XGameConfigs.MissionType.UpgradeCar, MissionDlg.ContentType.Daily, idx, progress + 1);
        checkMissionProgress();
    }

    // brings the counted achievements up to date and counts the missions done, whose rewards wait
    public void checkMissionProgress() {
        int carCount = 0;
        for (int i = 0; i < XGameConfigs.instance.cars.Count; i++) {
            // LocalDB.isCarUnlocked is given both the car's index and its name.
            if (LocalDB.isCarUnlocked(i, getCarNameByIdx(i))) {
                carCount++;
            }
        }
        var achieve = MissionDlg.ContentType.Achieve;
        // Only TotalCar and TotalStar are recomputed here; TotalMatch and the daily missions keep
        // their stored progress.
        LocalDB.updateMissionProgress(XGameConfigs.MissionType.TotalCar, achieve, getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalCar), carCount);
        LocalDB.updateMissionProgress(XGameConfigs.MissionType.TotalStar, achieve, getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalStar), LocalDB.totalStar);

        curCompleteAchieveCount = countDone(XGameConfigs.instance.achieveMissions, achieve);
        // The pending count is the finished achievements plus the finished daily missions, so 2
        // and 1 give 3; MissionDlg shows its New marker while this is above 0.
        missionRewardNoGettedCount = curCompleteAchieveCount + countDone(XGameConfigs.instance.dailyMissions, MissionDlg.ContentType.Daily);
        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNewMissionRewardTip);
    }

    static int countDone(XGameConfigs.Mission[] missions, MissionDlg.ContentType content) {
        int count = 0;
        for (int i = 0; i < missions.Length; i++) {
            // A mission counts as done once its progress reaches target, and any progress above
            // target counts the same.
            if (LocalDB.getMissionProgress(missions[i].type, content, i) >= missions[i].target) {
                count++;
            }
        }
        return count;
    }

    public void setUMPage(UM_PAGE page) {
        // Reports the page's enum name as a Page event through the SDK.
        RiseSdk.Instance.UM_onEvent("Page", page.ToString());
    }

    // the events, notice and promotion that the server's extra data gives
    public void parseExtraData() {
        string data = IvyCloudNew.Instance.extraData;
        // Empty data leaves the events, notice and promotion as they were and sends no message.
        if (string.IsNullOrEmpty(data)) {
            return;
        }
        ExtraData extra = JsonUtility.FromJson<ExtraData>(data);
        // A missing events field gives an empty list, which turns canGetRank off.
        eventsMatchList = new List<XGameConfigs.Match>(extra.events ?? new XGameConfigs.Match[0]);
        canGetRank = eventsMatchList.Count > 0;
        // NoticeDlg falls back to this notice when it is given no text of its own.
        notice = extra.notice;
        hasNotice = !string.IsNullOrEmpty(notice);
        LocalDB.updatePromotion(extra.promotionUrl ?? string.Empty, extra.promotionImgUrl ?? string.Empty);
        MsgFacade.sendMsg(MsgFacade.MsgType.GetExtraDataSuccess);
    }

    public static void getFreeColor(int carIdx, int colorIdx) {
        showRewardAd("free_color", carIdx, colorIdx, MsgFacade.MsgType.GetFreeColorSuccess);
    }

    public static void getFreeWheel(int carIdx, int wheelIdx) {
        showRewardAd("free_wheel", carIdx, wheelIdx, MsgFacade.MsgType.GetFreeWheelSuccess);
    }

    public static void getFreeTail(int carIdx, int tailIdx) {
        showRewardAd("free_tail", carIdx, tailIdx, MsgFacade.MsgType.GetFreeTailSuccess);
    }

    static void showRewardAd(string tag, int carIdx, int itemIdx, MsgFacade.MsgType successMsg) {
        // These two fields hold the car and item for colour, wheel and tail alike, and they are
        // set before the ad shows.
        curFreeColorCarIdx = carIdx;
        curFreeColorIdx = itemIdx;
        showRewardAd(tag, successMsg, null);
    }

    // a rewarded ad: only its reward runs onReward, then sends successMsg
    public static void showRewardAd(string tag, MsgFacade.MsgType successMsg, System.Action onReward) {
        // A false answer does nothing; onReward may be null, and then only the message is sent.
        RiseSdk.Instance.ShowRewardAd(tag, rewarded => {
            if (rewarded) {
                if (onReward != null) {
                    onReward();
                }
                MsgFacade.sendMsg(successMsg);
            }
        });
    }
}
