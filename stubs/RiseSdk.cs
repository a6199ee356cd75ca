// Stands in for the RiseSdk service (ads, analytics, billing): logs each call; a rewarded ad answers "not rewarded", a payment "not paid".
using System;
using UnityEngine;

public class RiseSdk {
    static RiseSdk instance;
    public static RiseSdk Instance { get { return instance ?? (instance = new RiseSdk()); } }

    // only a test sets this, to have the next rewarded ad reward
    public bool rewardAd;
    // only a test sets this, to have the next payment pay
    public bool payNext;

    void log(string call) {
        Debug.Log("RiseSdk." + call);
    }

    public void TrackEvent(string category, string action, string label, int value) { log("TrackEvent(" + category + ", " + action + ", " + label + ", " + value + ")"); }
    public void UM_buy(string item, int num, double price) { log("UM_buy(" + item + ", " + num + ", " + price + ")"); }
    public void UM_bonus(string item, int num, double price, int source) { log("UM_bonus(" + item + ", " + num + ", " + price + ", " + source + ")"); }
    public void UM_use(string item, int num, double price) { log("UM_use(" + item + ", " + num + ", " + price + ")"); }
    public void UM_onEvent(string eventId, string label) { log("UM_onEvent(" + eventId + ", " + label + ")"); }
    public void UM_startLevel(string level) { log("UM_startLevel(" + level + ")"); }
    public void Toast(string text) { log("Toast(" + text + ")"); }
    public void ShowAd(string tag) { log("ShowAd(" + tag + ")"); }
    public void CloseBanner() { log("CloseBanner()"); }

    public void ShowRewardAd(string tag, Action<bool> onResult) {
        bool rewarded = rewardAd;
        rewardAd = false;
        log("ShowRewardAd(" + tag + ") -> " + (rewarded ? "rewarded" : "not rewarded"));
        onResult(rewarded);
    }

    public void Pay(int billingId, Action<bool> onResult) {
        bool paid = payNext;
        payNext = false;
        log("Pay(" + billingId + ") -> " + (paid ? "paid" : "not paid"));
        onResult(paid);
    }
}
