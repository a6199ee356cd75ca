/*
 * Keeps the player's data in PlayerPrefs under string keys. Getters return a default when a key is
 * missing and never write. Updates write straight through, and save() flushes them. Per-car and
 * per-item keys are built by joining a name, enum names and indices. The day-based login reward
 * uses serverTime, the device's UTC clock plus an in-memory offset from updateServerTime. That
 * offset and eventSyncSuccess are the only values not kept in PlayerPrefs.
 */
using System;
using UnityEngine;

// The player's saved data, over PlayerPrefs.
public static class LocalDB {
    /// <summary>
    /// Concatenated into keys by enum name, as in "Car3COLOR2", so renaming a member changes its
    /// key.
    /// </summary>
    public enum UpStateCar {COLOR, WHEEL, TAIL}

    // a new player's purse
    const int START_GOLD = 50000;
    const int START_DIAMOND = 100;

    /// <summary>
    /// Stays 0 until updateServerTime is called, so serverTime is the device clock until then.
    /// </summary>
    static long serverTimeOffset;
    // the server has signed us in this session
    public static bool eventSyncSuccess;

    public static int gold { get { return PlayerPrefs.GetInt("Gold", START_GOLD); } }
    public static int diamond { get { return PlayerPrefs.GetInt("Diamond", START_DIAMOND); } }
    /// <summary>
    /// -1 stands for no VIP level.
    /// </summary>
    public static int vipLv { get { return PlayerPrefs.GetInt("VipLv", -1); } }
    public static int curCarIdx { get { return PlayerPrefs.GetInt("CurCarIdx", 0); } }
    public static int totalStar { get { return PlayerPrefs.GetInt("TotalStar", 0); } }
    public static bool hasForceGuide { get { return PlayerPrefs.GetInt("ForceGuide", 1) == 1; } }
    public static bool hasFreeAd { get { return PlayerPrefs.GetInt("FreeAd", 0) == 1; } }
    public static bool musicOn { get { return PlayerPrefs.GetInt("MusicOn", 1) == 1; } }
    public static bool soundOn { get { return PlayerPrefs.GetInt("SoundOn", 1) == 1; } }
    public static float musicVolume { get { return PlayerPrefs.GetFloat("MusicVolume", 1f); } }
    public static float soundVolume { get { return PlayerPrefs.GetFloat("SoundVolume", 1f); } }
    /// <summary>
    /// Stored as the enum's int value; 0 when unset.
    /// </summary>
    public static XGlobal.ControlMode controlMode { get { return (XGlobal.ControlMode)PlayerPrefs.GetInt("ControlMode", 0); } }
    public static string promotionUrl { get { return PlayerPrefs.GetString("PromotionUrl", string.Empty); } }
    public static string promotionImgUrl { get { return PlayerPrefs.GetString("PromotionImgUrl", string.Empty); } }

    // the day of the login rewards, from 1; the rewards of the days before it are given
    public static int loginDay { get { return PlayerPrefs.GetInt("LoginDay", 1); } }
    /// <summary>
    /// True whenever the stored day differs from today, including -1 when no reward was ever given.
    /// </summary>
    public static bool hasLoginReward { get { return PlayerPrefs.GetInt("LoginRewardDay", -1) != today; } }

    public static long serverTime { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + serverTimeOffset; } }
    /// <summary>
    /// Whole UTC days since the Unix epoch: 172800 seconds is day 2.
    /// </summary>
    static int today { get { return (int)(serverTime / 86400); } }

    public static void save() {
        PlayerPrefs.Save();
    }

    public static void updateGold(int add) {
        // A negative add spends; the sum is stored as given.
        PlayerPrefs.SetInt("Gold", gold + add);
    }

    public static void updateDiamond(int add) {
        PlayerPrefs.SetInt("Diamond", diamond + add);
    }

    // no higher than the last VIP level
    public static void updateVipLevel(int lv) {
        // With five VIP levels, 7 is stored as 4.
        PlayerPrefs.SetInt("VipLv", Mathf.Min(lv, XGlobal.instance.vipSet.Length - 1));
    }

    public static void updateCurCarIdx(int idx) {
        PlayerPrefs.SetInt("CurCarIdx", idx);
    }

    public static void updateForceGuide(bool on) {
        PlayerPrefs.SetInt("ForceGuide", on ? 1 : 0);
    }

    public static void updateFreeAd(bool on) {
        PlayerPrefs.SetInt("FreeAd", on ? 1 : 0);
    }

    public static void updatePromotion(string url, string imgUrl) {
        PlayerPrefs.SetString("PromotionUrl", url);
        PlayerPrefs.SetString("PromotionImgUrl", imgUrl);
    }

    // today's login reward is given: the next one comes tomorrow
    public static void updateLoginDay() {
        // Advances by one per call however many days have passed, and marks today so
        // hasLoginReward is false until the day number changes.
        PlayerPrefs.SetInt("LoginDay", loginDay + 1);
        PlayerPrefs.SetInt("LoginRewardDay", today);
    }

    public static void updateServerTime(long sec) {
        // Server time minus device time: server 1000 against device 990 gives offset 10, and
        // serverTime then follows the device clock plus 10.
        serverTimeOffset = sec - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static long getNewVersionFirstStartTime() {
        // Kept as a string because PlayerPrefs has no long; -1 when never set.
        return long.Parse(PlayerPrefs.GetString("NewVersionFirstStart", "-1"));
    }

    public static void updateNewVersionFirstStartTime() {
        PlayerPrefs.SetString("NewVersionFirstStart", serverTime.ToString());
    }

    public static bool getPlayerRated() {
        return PlayerPrefs.GetInt("PlayerRated", 0) == 1;
    }

    // a car by its index, or by its name where the index is -1
    public static bool isCarUnlocked(int idx, string name) {
        // The name is looked up only for a negative index; a lookup below 0 reads as locked.
        idx = idx >= 0 ? idx : XGlobal.instance.getCarIdxByName(name);
        return idx >= 0 && PlayerPrefs.GetInt("CarUnlocked" + idx, 0) == 1;
    }

    public static void updateCarUnlocked(int idx, string name, bool unlocked) {
        idx = idx >= 0 ? idx : XGlobal.instance.getCarIdxByName(name);
        // An unknown name writes nothing.
        if (idx >= 0) {
            PlayerPrefs.SetInt("CarUnlocked" + idx, unlocked ? 1 : 0);
        }
    }

    /// <summary>
    /// Every level starts at 0 and is keyed per car index, as in "AccLv2".
    /// </summary>
    public static int getCarTopSpeedLevel(int idx) { return PlayerPrefs.GetInt("TopSpeedLv" + idx, 0); }
    public static int getCarAccLevel(int idx) { return PlayerPrefs.GetInt("AccLv" + idx, 0); }
    public static int getCarNosSpeedLevel(int idx) { return PlayerPrefs.GetInt("NosSpeedLv" + idx, 0); }
    public static int getCarHandleLevel(int idx) { return PlayerPrefs.GetInt("HandleLv" + idx, 0); }
    public static void updateCarTopSpeedLevel(int idx, int lv) { PlayerPrefs.SetInt("TopSpeedLv" + idx, lv); }
    public static void updateCarAccLevel(int idx, int lv) { PlayerPrefs.SetInt("AccLv" + idx, lv); }
    public static void updateCarNosSpeedLevel(int idx, int lv) { PlayerPrefs.SetInt("NosSpeedLv" + idx, lv); }
    public static void updateCarHandleLevel(int idx, int lv) { PlayerPrefs.SetInt("HandleLv" + idx, lv); }

    public static bool isCarFullLv(int idx) {
        return PlayerPrefs.GetInt("FullLv" + idx, 0) == 1;
    }

    public static void updateCarFullLv(int idx, bool full) {
        PlayerPrefs.SetInt("FullLv" + idx, full ? 1 : 0);
    }

    // colour, wheel or tail of a car: unlocked ones, and the one on it (-1 none)
    public static bool isCarStateUnlocked(int carIdx, int stateIdx, UpStateCar state) {
        return PlayerPrefs.GetInt("Car" + carIdx + state + stateIdx, 0) == 1;
    }

    public static void updateCarStateUnlocked(int carIdx, int stateIdx, bool unlocked, UpStateCar state) {
        PlayerPrefs.SetInt("Car" + carIdx + state + stateIdx, unlocked ? 1 : 0);
    }

    public static int getCarCurState(int carIdx, UpStateCar state) {
        // A separate key with "Cur", as in "Car2CurWHEEL"; -1 means nothing is fitted.
        return PlayerPrefs.GetInt("Car" + carIdx + "Cur" + state, -1);
    }

    public static void updateCarCurState(int carIdx, int stateIdx, UpStateCar state) {
        PlayerPrefs.SetInt("Car" + carIdx + "Cur" + state, stateIdx);
    }

    // the wear of a car, 0..100, and when its repair started (0: not in repair)
    public static int getCarReducedMaintainNum(int idx) {
        return PlayerPrefs.GetInt("Maintain" + idx, 0);
    }

    public static void updateCarReducedMaintainNum(int idx, int num) {
        // Kept within 0..100: 130 is stored as 100, and -5 as 0.
        PlayerPrefs.SetInt("Maintain" + idx, Mathf.Clamp(num, 0, 100));
    }

    public static long getCarStartMaintainTime(int idx) {
        // A string for the same reason as the version start time; 0 means the car is not in
        // repair.
        return long.Parse(PlayerPrefs.GetString("MaintainStart" + idx, "0"));
    }

    public static void updateCarStartMaintainTime(int idx, long time) {
        PlayerPrefs.SetString("MaintainStart" + idx, time.ToString());
    }

    public static int getMissionProgress(XGameConfigs.MissionType type, MissionDlg.ContentType content, int idx) {
        // Keyed by content, then type, then index.
        return PlayerPrefs.GetInt("Mission" + content + type + idx, 0);
    }

    public static void updateMissionProgress(XGameConfigs.MissionType type, MissionDlg.ContentType content, int idx, int progress) {
        PlayerPrefs.SetInt("Mission" + content + type + idx, progress);
    }

    // the last leaderboard the server gave for a rank tag
    public static string getCurRankData(XGlobal.RankType type, string rankTag) {
        return PlayerPrefs.GetString("Rank" + type + rankTag, "[]");
    }

    public static void updateCurRankData(XGlobal.RankType type, int eventIdx, string rankTag, string data, bool dirty) {
        // Written under the same "Rank" + type + tag key that getCurRankData reads, so a read
        // before any write returns "[]".
        PlayerPrefs.SetString("Rank" + type + rankTag, data);
    }

    public static void signInIvyCloud(int tries) {
        // tries counts the total attempts: 3 allows up to three sign-ins, each made from the
        // previous one's callback, so they run one after another. A failure with tries 1 ends
        // without a message.
        IvyCloudNew.Instance.SignIn(success => {
            if (success) {
                eventSyncSuccess = true;
                MsgFacade.sendMsg(MsgFacade.MsgType.SyncServerSuccess);
            } else if (tries > 1) {
                signInIvyCloud(tries - 1);
            }
        });
    }
}
