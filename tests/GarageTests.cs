/*
 * Builds the example garage afresh for each test and drives it the way a player would. click()
 * calls a named handler through GarageExample and fails if it is refused; msg() sends a named
 * message. Both then run the engine for a second before the asserts. start() resets the engine and
 * the static game state, runs an optional setup on the fresh save data, then builds and runs the
 * scene. garage() also marks today's login as taken and turns off the forced guide, and text(),
 * shown() and logOf() read labels, visibility and Debug output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The garage's jobs, through the scene the example builds.
public class GarageTests {
    // a fresh world and game; `before` runs on the fresh save data, before the garage loads
    internal static GarageScene start(bool firstStart, Action before = null) {
        // Each of these statics is set back to its starting value here. That way, what one test
        // set (an event race, a free-trial car, the cloud's sign-in and data, a rewarded ad) is
        // not seen by the next.
        Engine.Reset();
        GarageScene.firstStart = firstStart;
        XGlobal.eventRacing = false;
        XGlobal.curBigLv = XGlobal.curSubLv = XGlobal.curEventIdx = 0;
        XGlobal.eventsMatchList = new List<XGameConfigs.Match>();
        XGlobal.curFreeTrialCarIdx = -1;
        XGlobal.canGetRank = XGlobal.hasNotice = false;
        LocalDB.eventSyncSuccess = false;
        IvyCloudNew.Instance.signedIn = false;
        IvyCloudNew.Instance.extraData = null;
        RiseSdk.Instance.rewardAd = false;
        SceneManager.loadedScene = null;
        // The setup runs after the resets but before GarageExample.build, so it can change the
        // save data the garage reads as it loads.
        if (before != null) {
            before();
        }
        GarageScene g = GarageExample.build();
        // One second of engine time lets start-up finish, so dialogs opened at start, such as the
        // login reward, are already up when the test looks.
        Engine.Run(1f);
        return g;
    }

    // a later visit, today's login reward already taken
    static GarageScene garage(Action before = null) {
        return start(false, () => {
            LocalDB.updateLoginDay();
            LocalDB.updateForceGuide(false);
            if (before != null) {
                before();
            }
        });
    }

    /// <summary>
    /// The line is split on spaces into a handler name and its arguments, for example "onUpgradeCar
    /// 0". callHandler returns null on success or a refusal text such as "no button Btn-FreeWheel
    /// on the screen", and the refusal text makes the assert fail.
    /// </summary>
    internal static void click(GarageScene g, string line) {
        Assert.Null(GarageExample.callHandler(g, line.Split(' ')));
        Engine.Run(1f);
    }

    static void msg(string line) {
        // The "msg" prefix makes the words read like the example's own input, so "ShowCarSaleDlg
        // 0" becomes msg, ShowCarSaleDlg, 0.
        GarageExample.sendMsg(("msg " + line).Split(' '));
        Engine.Run(1f);
    }

    static string text(GarageScene g, string path) {
        // A path that does not exist gives null from Find and then an exception, so a wrong path
        // fails the test instead of reading as empty.
        return g.transform.Find(path).GetComponent<Text>().text;
    }

    static bool shown(GarageScene g, string path) {
        // activeInHierarchy treats an object under a hidden parent as hidden, even when the object
        // itself is active.
        return g.transform.Find(path).gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Debug.output is swapped only while the action runs and is restored in finally, even if an
    /// assert inside the action throws.
    /// </summary>
    static string logOf(Action action) {
        TextWriter old = Debug.output;
        var log = new StringWriter();
        Debug.output = log;
        try {
            action();
        } finally {
            Debug.output = old;
        }
        return log.ToString();
    }

    const string Name = "Garage/CarTitle/BG-CarName/Name";
    /// <summary>
    /// A prefix: the stat's name and the element are appended, as in Up + "TopSpeed/Lab-Level".
    /// </summary>
    const string Up = "Garage/OperateUpgrade/UpgradeList/Btn-";

    [Fact]
    public void firstStartOpensTheMainMenu() {
        // With firstStart true the main menu opens instead of the garage. The counters show the
        // fresh save's values, and TotalStar, set in PlayerPrefs before the build, shows as 7.
        GarageScene g = start(true, () => PlayerPrefs.SetInt("TotalStar", 7));
        Assert.True(g.uiMainMenu.isShow);
        Assert.False(g.uiGarage.activeSelf);
        Assert.Equal("50000", g.goldNum.text);
        Assert.Equal("100", g.diamondNum.text);
        Assert.Equal("0", g.vipNum.text);
        Assert.Equal("7", g.totalStar.text);
    }

    [Fact]
    public void theExampleTakesOnlyTheButtonsOnTheScreenWhileTheGarageIsLoaded() {
        var output = new StringWriter();
        // Seven lines are fed to the example. Splitting the output on "refused: " gives one more
        // piece than there are refusals, so 6 refusals are expected. The asserts name two reasons,
        // and the guide scene still loads.
        GarageExample.run(new StringReader("OnRight\nSendMessage paySuccess\nstartRacing\nonUpgradeCar top\nmsg ShowGuideScene\nOnBack\nmsg ShowGarage\n"), output);
        string log = output.ToString();
        Assert.Equal(6, log.Split("refused: ").Length - 1);
        Assert.Contains("refused: no button Btn-Right on the screen", log);
        Assert.Contains("refused: the garage's scene is gone", log);
        Assert.DoesNotContain("Pay Success", log);
        Assert.Contains("scene loaded: LV1_01_City_Help", log);
    }

    [Fact]
    public void laterStartOpensTheCurrentCarThenTheLoginRewardThenTheNameDialog() {
        // The login reward is not yet taken, so start shows it first, with the gold already at
        // 51000, 1000 above the fresh 50000. The name dialog opens only when the reward is closed,
        // and the operate menu only when the name dialog is.
        GarageScene g = start(false, () => {
            LocalDB.updateForceGuide(false);
            LocalDB.updateCarUnlocked(1, null, true);
            LocalDB.updateCurCarIdx(1);
        });
        Assert.Equal(1, g.curCarIdx);
        Assert.Equal("Vortex", text(g, Name));
        Assert.True(g.loginRewardDlg.isShow);
        Assert.Equal("51000", g.goldNum.text);
        Assert.False(g.changeNameDlg.isShow);
        click(g, "OnBack");
        Assert.False(g.loginRewardDlg.isShow);
        Assert.True(g.changeNameDlg.isShow);
        click(g, "OnBack");
        Assert.False(g.changeNameDlg.isShow);
        Assert.True(g.uiOperateMenu.activeSelf);
    }

    [Fact]
    public void startUnlocksTheCarsThatLoginRewardsGave() {
        // Seven login days are taken before the build, so no reward dialog opens. Start must
        // unlock the Storm GT (3) but not the Blade (2).
        GarageScene g = start(false, () => {
            for (int i = 0; i < 7; i++) {
                LocalDB.updateLoginDay();
            }
        });
        Assert.False(g.loginRewardDlg.isShow);
        Assert.True(LocalDB.isCarUnlocked(3, "Storm GT"));
        Assert.False(LocalDB.isCarUnlocked(2, "Blade"));
    }

    [Fact]
    public void browsingStepsThroughTheCarsAndWraps() {
        // From car 0, one OnRight shows the Vortex and its stats, while the saved car stays 0. Two
        // OnLeft then wrap from 1 to 0 to 5 (the Thunder, sold for diamonds), and two more reach
        // car 3, a daily car. Three OnRight go 3 to 4 to 5 to 0, and only one car model stays
        // under carRoot.
        GarageScene g = garage();
        Assert.Equal("Falcon", text(g, Name));
        Assert.True(shown(g, "Garage/OperateMenu/MenuList"));
        click(g, "OnRight");
        Assert.Equal("Vortex", text(g, Name));
        Assert.Equal("[ A ]", text(g, "Garage/CarTitle/BG-CarValue/Text-Range"));
        Assert.Equal("195km/h", text(g, "Garage/CarArgument/TopSpeed/Text-Num"));
        Assert.Equal("6s", text(g, "Garage/CarArgument/Acc/Text-Num"));
        Assert.Equal("930.0", text(g, "Garage/CarTitle/BG-CarValue/Text-Value"));
        // The fill's x scale is the top speed over 300: 195 / 300 = 0.65, checked to three decimal
        // places.
        Assert.Equal(195f / 300f, g.uiTopSpd.transform.Find("Fill").localScale.x, 3);
        Assert.True(shown(g, "Garage/OperateMenu/CarLocked/Btn-BuyGold"));
        Assert.Equal("20000", text(g, "Garage/OperateMenu/CarLocked/Btn-BuyGold/Text"));
        Assert.Equal(0, LocalDB.curCarIdx);
        click(g, "OnLeft");
        click(g, "OnLeft");
        Assert.Equal(5, g.curCarIdx);
        Assert.Equal("Thunder", text(g, Name));
        // A "(Clone)" suffix is removed before comparing, so the check holds whether or not the
        // shown model is a clone.
        Assert.Equal("Car_Thunder", g.currentCar.name.Replace("(Clone)", string.Empty));
        Assert.True(shown(g, "Garage/OperateMenu/CarLocked/Btn-BuyDiamond"));
        Assert.False(shown(g, "Garage/OperateMenu/CarLocked/Btn-BuyGold"));
        click(g, "OnLeft");
        click(g, "OnLeft");
        Assert.True(shown(g, "Garage/OperateMenu/CarLocked/Btn-DailyCar"));
        click(g, "OnRight");
        click(g, "OnRight");
        click(g, "OnRight");
        Assert.Equal(0, g.curCarIdx);
        Assert.Equal(1, g.carRoot.childCount);
    }

    [Fact]
    public void buyingPaysAndUnlocksOrOpensTheShopOrTheLoginReward() {
        // The Vortex costs 20000 gold, so 50000 falls to 30000 and the Vortex becomes the saved
        // car. The Blade needs more diamonds than the 100 held, so it stays locked and the shop
        // opens on its diamond tab. The daily car, Storm GT, opens the login reward instead of
        // selling.
        GarageScene g = garage();
        click(g, "OnRight");
        click(g, "onBuyCar");
        Assert.Equal(30000, LocalDB.gold);
        Assert.True(LocalDB.isCarUnlocked(1, "Vortex"));
        Assert.Equal(1, LocalDB.curCarIdx);
        Assert.True(shown(g, "Garage/OperateMenu/MenuList"));
        click(g, "OnRight");
        click(g, "onBuyCar");
        Assert.False(LocalDB.isCarUnlocked(2, "Blade"));
        Assert.Equal(100, LocalDB.diamond);
        Assert.True(g.shopDlg.isShow);
        Assert.True(shown(g, "Shop/Diamond"));
        click(g, "OnBack");
        click(g, "OnRight");
        click(g, "onBuyCar");
        Assert.True(g.loginRewardDlg.isShow);
        Assert.False(LocalDB.isCarUnlocked(3, "Storm GT"));
    }

    [Fact]
    public void goldAndDiamondsArePaidOnlyWhenThereIsEnough() {
        // The setup leaves 15000 gold and 150 diamonds. The Vortex at 20000 is refused: the shop
        // opens and nothing is spent. The Blade at 150 diamonds takes all of them, leaving 0, and
        // unlocks.
        GarageScene g = garage(() => {
            LocalDB.updateGold(-35000);
            LocalDB.updateDiamond(50);
        });
        click(g, "OnRight");
        click(g, "onBuyCar");
        Assert.Equal(15000, LocalDB.gold);
        Assert.False(LocalDB.isCarUnlocked(1, "Vortex"));
        Assert.True(g.shopDlg.isShow);
        click(g, "OnBack");
        click(g, "OnRight");
        click(g, "onBuyCar");
        Assert.Equal(0, LocalDB.diamond);
        Assert.Equal(15000, LocalDB.gold);
        Assert.True(LocalDB.isCarUnlocked(2, "Blade"));
        Assert.False(g.shopDlg.isShow);
    }

    [Fact]
    public void theVipDiscountAndTheTwentyPercentOfferSetThePrices() {
        // At VIP level 1 the prices drop by a tenth: 20000 becomes 18000 and 150 becomes 135.
        // Buying the Vortex leaves 32000. The tip then asks 14400, which is 18000 × 0.8, and
        // GetNow pays it: 32000 − 14400 = 17600.
        GarageScene g = garage();
        LocalDB.updateVipLevel(1);
        click(g, "OnRight");
        Assert.Equal("18000", text(g, "Garage/OperateMenu/CarLocked/Btn-BuyGold/Text"));
        click(g, "OnRight");
        Assert.Equal("135", text(g, "Garage/OperateMenu/CarLocked/Btn-BuyDiamond/Text"));
        click(g, "OnLeft");
        click(g, "onBuyCar");
        Assert.Equal(32000, LocalDB.gold);
        Assert.Equal("2", g.vipNum.text);
        msg("ShowBuyCarTip");
        Assert.Equal("14400", text(g, "BuyCarTip/Price"));
        Assert.True(shown(g, "BuyCarTip/Gold"));
        Assert.False(shown(g, "BuyCarTip/Diamond"));
        click(g, "commonClick GetNow");
        Assert.Equal(17600, LocalDB.gold);
        Assert.False(shown(g, "BuyCarTip"));
    }

    [Fact]
    public void upgradesGoALevelAtATimeToMaxAndAllAtOnce() {
        // Level 0 shows as "1". Six presses on top speed stop at level 5: the sixth press spends
        // nothing, the labels turn to "6" and "Max", and the price icon hides. Top speed climbs by
        // 5 a level, from 180 to 205. The handle level plus the full upgrade take 20500 more, and
        // the full upgrade sets every stat to 5.
        GarageScene g = garage();
        click(g, "OnOperateUpgrade");
        Assert.Equal("1", text(g, Up + "TopSpeed/Lab-Level"));
        Assert.Equal("1000", text(g, Up + "TopSpeed/Icon-Gold/Lab-Price"));
        Assert.Equal("180", text(g, Up + "TopSpeed/Max/Lab-Before"));
        Assert.Equal("185", text(g, Up + "TopSpeed/Lab- After"));
        for (int i = 0; i < 6; i++) {
            click(g, "onUpgradeCar 0");
        }
        Assert.Equal(5, LocalDB.getCarTopSpeedLevel(0));
        Assert.Equal(50000 - 15000, LocalDB.gold);
        Assert.Equal("6", text(g, Up + "TopSpeed/Lab-Level"));
        Assert.Equal("Max", text(g, Up + "TopSpeed/Lab- After"));
        Assert.False(shown(g, Up + "TopSpeed/Icon-Gold"));
        Assert.False(shown(g, Up + "TopSpeed/Max"));
        Assert.Equal("205km/h", text(g, "Garage/CarArgument/TopSpeed/Text-Num"));
        click(g, "onUpgradeCar 3");
        Assert.Equal(1, LocalDB.getCarHandleLevel(0));
        Assert.Equal(0, LocalDB.getCarAccLevel(0));
        Assert.False(LocalDB.isCarFullLv(0));
        click(g, "onUpgradeFull");
        Assert.Equal(50000 - 15000 - 500 - 20000, LocalDB.gold);
        Assert.Equal(5, LocalDB.getCarAccLevel(0));
        Assert.Equal(5, LocalDB.getCarNosSpeedLevel(0));
        Assert.Equal("5.25s", text(g, "Garage/CarArgument/Acc/Text-Num"));
        Assert.Equal("Max", text(g, Up + "Handle/Lab- After"));
        Assert.False(shown(g, "Garage/OperateUpgrade/Btn-FullUpgrade"));
        Assert.True(LocalDB.isCarFullLv(0));
    }

    [Fact]
    public void diamondUpgradesShowTheirDiamondPrice() {
        // The Thunder's acceleration upgrade is priced in diamonds, so the diamond icon shows with
        // 10, and one press leaves 90 of the 100.
        GarageScene g = garage(() => {
            LocalDB.updateCarUnlocked(5, null, true);
            LocalDB.updateCurCarIdx(5);
        });
        click(g, "OnOperateUpgrade");
        Assert.True(shown(g, Up + "Acc/Icon-Diamond"));
        Assert.False(shown(g, Up + "Acc/Icon-Gold"));
        Assert.Equal("10", text(g, Up + "Acc/Icon-Diamond/Lab-Price"));
        click(g, "onUpgradeCar 1");
        Assert.Equal(90, LocalDB.diamond);
        Assert.Equal(1, LocalDB.getCarAccLevel(5));
    }

    [Fact]
    public void theViewsOpenAndBackClosesThem() {
        // The upgrade view switches the stand to manual rotation at 145 degrees about y and hides
        // the drag region. Back restores both. The paint, maintain and car-sale views each close
        // on Back, and the car sale also hides and then restores the TOP bar.
        GarageScene g = garage();
        DragRotate stand = g.carRoot.GetComponent<DragRotate>();
        click(g, "OnOperateUpgrade");
        Assert.True(stand.manualRot);
        Assert.Equal(145f, g.carRoot.localEulerAngles.y, 2);
        Assert.False(stand.dragRegion.gameObject.activeSelf);
        click(g, "OnBack");
        Assert.False(stand.manualRot);
        Assert.True(stand.dragRegion.gameObject.activeSelf);
        Assert.True(g.uiOperateMenu.activeSelf);
        click(g, "OnOperateColor");
        Assert.True(g.modShopDlg.isShow);
        click(g, "OnBack");
        Assert.False(g.modShopDlg.isShow);
        click(g, "OnOperateMaintain");
        Assert.True(g.maintainDlg.isShow);
        click(g, "OnBack");
        Assert.False(g.maintainDlg.isShow);
        msg("ShowCarSaleDlg 0");
        Assert.True(g.carSaleDlg.isShow);
        Assert.False(shown(g, "TOP"));
        click(g, "OnBack");
        Assert.False(g.carSaleDlg.isShow);
        Assert.True(shown(g, "TOP"));
        Assert.True(g.uiOperateMenu.activeSelf);
    }

    [Fact]
    public void backGoesUpFromEachState() {
        // Walks Back up from each state in turn: the shop, the name dialog, the wait mask (the
        // garage stays up), a tip panel, level select, and the ad panel over match select. It ends
        // by going from the garage to the main menu, where one more Back only logs
        // Application.Quit and the menu stays.
        GarageScene g = garage();
        click(g, "commonClick BtnShop");
        click(g, "OnBack");
        Assert.False(g.shopDlg.isShow);
        Assert.True(g.uiGarage.activeSelf);
        msg("ShowChangeNameDlg");
        click(g, "OnBack");
        Assert.False(g.changeNameDlg.isShow);
        Assert.True(g.uiGarage.activeSelf);
        msg("ShowWaitMask");
        click(g, "OnBack");
        Assert.True(g.uiGarage.activeSelf);
        msg("HideWaitMask");
        TipManager.showTip(TipManager.TipMode.RatePush);
        click(g, "OnBack");
        Assert.False(TipManager.instance.tipPanel.activeSelf);
        Assert.True(g.uiGarage.activeSelf);
        click(g, "OnNext");
        Assert.True(g.uiSelectLevel.isShow);
        Assert.False(g.uiGarage.activeSelf);
        click(g, "OnBack");
        Assert.True(g.uiGarage.activeSelf);
        Assert.False(g.uiSelectLevel.isShow);
        msg("ShowSelectMatch");
        msg("ShowAdToolPanel");
        Assert.True(g.adToolPanel.gameObject.activeSelf);
        click(g, "OnBack");
        Assert.False(g.adToolPanel.gameObject.activeSelf);
        Assert.True(g.uiSelectMatch.isShow);
        click(g, "OnBack");
        Assert.True(g.uiSelectLevel.isShow);
        Assert.False(g.uiSelectMatch.isShow);
        msg("ShowGarage");
        click(g, "OnBack");
        Assert.True(g.uiMainMenu.isShow);
        Assert.False(g.uiGarage.activeSelf);
        Assert.Contains("Application.Quit", logOf(() => click(g, "OnBack")));
        Assert.True(g.uiMainMenu.isShow);
    }

    [Fact]
    public void popupsOpenOverTheGarageAndCloseBackToIt() {
        // A first start with the login taken. Missions hide the operate menu while open. The same
        // handler opens and closes the driver info. The shop opened over the upgrade view hides
        // that view, and the CD-key button closes the shop to open its own dialog.
        GarageScene g = start(true, () => LocalDB.updateLoginDay());
        click(g, "commonClick BtnMission");
        Assert.True(g.missionDlg.isShow);
        Assert.True(g.uiGarage.activeSelf);
        Assert.False(g.uiMainMenu.isShow);
        Assert.False(g.uiOperateMenu.activeSelf);
        click(g, "OnBack");
        Assert.False(g.missionDlg.isShow);
        Assert.True(g.uiOperateMenu.activeSelf);
        click(g, "onDriverInfo");
        Assert.True(g.driverInfo.isShow);
        Assert.True(g.uiOperateMenu.activeSelf);
        click(g, "onDriverInfo");
        Assert.False(g.driverInfo.isShow);
        click(g, "OnOperateUpgrade");
        msg("ShowShopDlg 1");
        Assert.True(g.shopDlg.isShow);
        Assert.True(shown(g, "Shop/Vip"));
        Assert.False(g.uiOperateUpgrade.activeSelf);
        click(g, "commonClick GIFTS");
        Assert.True(shown(g, "Shop/Vip"));
        click(g, "commonClick Btn-CDKEY");
        Assert.False(g.shopDlg.isShow);
        Assert.True(g.cdKeyDlg.isShow);
        msg("HideCDKeyDlg");
        Assert.False(g.cdKeyDlg.isShow);
        msg("ShowFreeCoinDlg");
        Assert.True(g.freeCoinDlg.isShow);
        msg("HideFreeCoinDlg");
        Assert.False(g.freeCoinDlg.isShow);
    }

    [Fact]
    public void raceNowLoadsThePickedMatchSceneOrTheGuide() {
        // Picking level 0, match 1 loads LV1_02_Desert, sets that match's config, hides the garage
        // and shows the loading canvas. After a first start, the same presses load the guide's
        // help scene instead.
        GarageScene g = garage();
        click(g, "OnNext");
        Assert.Null(GarageExample.pickMatch(g, "level 0 1".Split(' ')));
        click(g, "OnRaceNow");
        Assert.Equal("LV1_02_Desert", SceneManager.loadedScene);
        Assert.Same(XGameConfigs.instance.matchLevels[0].matches[1], XGlobal.instance.curCfgMatch);
        Assert.False(g.gameObject.activeSelf);
        Assert.True(g.uiLoadingCanvas.activeSelf);

        g = start(true, () => LocalDB.updateLoginDay());
        msg("ShowGarage");
        click(g, "OnNext");
        click(g, "OnRaceNow");
        Assert.Equal("LV1_01_City_Help", SceneManager.loadedScene);
    }

    /// <summary>
    /// Two events and a notice. The list shows them as "1. Race EV1 2 laps" and "2. Elimination EV2
    /// 3 laps", so type 0 reads as Race and type 1 as Elimination. The rank test looks up its saved
    /// board under the tag ev1.
    /// </summary>
    const string eventData = "{\"events\":[{\"type\":0,\"lap\":2,\"scene\":\"EV1\",\"needCarRange\":1,\"newRankTag\":\"ev1\"},"
        + "{\"type\":1,\"lap\":3,\"scene\":\"EV2\",\"needCarRange\":2,\"newRankTag\":\"ev2\"}],\"notice\":\"Events are open\"}";

    [Fact]
    public void anEventRaceUsesTheEventPickedFromTheListAndTheChosenCar() {
        // The Blade is owned and the event data is set before the build. The two OnRight presses
        // on the event screen turn the chosen car from 0 to the Blade, which the detail shows as
        // "Blade [ B ]" and the race saves as car 2.
        GarageScene g = garage(() => {
            LocalDB.updateCarUnlocked(2, null, true);
            IvyCloudNew.Instance.extraData = eventData;
        });
        Engine.Run(5f);
        click(g, "OnNext");
        click(g, "OnBack");
        Assert.Equal("Events are open", text(g, "Notice/Content"));
        click(g, "commonClick Btn-Event");
        Assert.Equal("1. Race EV1 2 laps\n2. Elimination EV2 3 laps", text(g, "EventRacing/List/Events"));
        click(g, "OnRight");
        click(g, "OnRight");
        Assert.Null(GarageExample.pickEvent(g, "event 2".Split(' ')));
        Engine.Run(1f);
        Assert.Equal("Elimination EV2 3 laps", text(g, "EventRacing/Detail/Match"));
        Assert.Equal("Blade [ B ]", text(g, "EventRacing/Detail/Car"));
        click(g, "OnBack");
        Assert.True(shown(g, "EventRacing/List"));
        msg("ShowEventRewardDlg");
        click(g, "OnBack");
        Assert.True(shown(g, "EventRacing/Reward"));
        click(g, "startEventRacing");
        Assert.Equal("EV2", SceneManager.loadedScene);
        Assert.Equal("EV2", XGlobal.instance.curCfgMatch.scene);
        Assert.Equal(2, LocalDB.curCarIdx);
    }

    [Fact]
    public void theRankAsksTheServerAndFallsBackToTheSavedBoard() {
        // Signed out, ShowRankDlg first shows the wait mask, and the dialog with the board saved
        // under ev1 opens only after 4.5 seconds. Signed in, the dialog opens at once with "No
        // records", and the saved board becomes "[]".
        GarageScene g = garage(() => LocalDB.updateCurRankData(XGlobal.RankType.Global, 0, "ev1", "[{\"name\":\"Ann\",\"score\":300}]", false));
        IvyCloudNew.Instance.extraData = eventData;
        XGlobal.instance.parseExtraData();
        msg("ShowRankDlg");
        Assert.True(g.waitMask.activeSelf);
        Assert.False(g.rankDlg.isShow);
        Engine.Run(4.5f);
        Assert.True(g.rankDlg.isShow);
        Assert.False(g.waitMask.activeSelf);
        Assert.Equal("1. Ann 300", text(g, "Rank/List"));
        click(g, "OnBack");
        Assert.False(g.rankDlg.isShow);
        Assert.True(g.eventRacingDlg.isShow);

        IvyCloudNew.Instance.signedIn = true;
        msg("ShowRankDlg");
        Assert.True(g.rankDlg.isShow);
        Assert.Equal("No records", text(g, "Rank/List"));
        Assert.Equal("[]", LocalDB.getCurRankData(XGlobal.RankType.Global, "ev1"));
    }

    [Fact]
    public void theTopButtonsOpenTheirPopups() {
        // With a daily upgrade mission at progress 1, opening missions logs an ad and shows the
        // New mark. Once the free-ad flag is set, no ad is logged. Gift1 reads Owned after car 4
        // is unlocked, and Promotion opens the URL taken from the cloud data.
        GarageScene g = garage(() => LocalDB.updateMissionProgress(XGameConfigs.MissionType.UpgradeCar, MissionDlg.ContentType.Daily, 0, 1));
        Assert.Contains("ShowAd(passlevel)", logOf(() => click(g, "commonClick BtnMission")));
        Assert.True(g.missionDlg.isShow);
        Assert.True(shown(g, "TOP/BG/BG-Bottom/BtnMission/New"));
        click(g, "OnBack");
        LocalDB.updateFreeAd(true);
        Assert.DoesNotContain("ShowAd", logOf(() => click(g, "commonClick BtnMission")));
        click(g, "OnBack");
        click(g, "commonClick vip");
        Assert.True(shown(g, "Shop/Vip"));
        Assert.False(shown(g, "Shop/Diamond"));
        click(g, "OnBack");
        LocalDB.updateCarUnlocked(4, null, true);
        click(g, "commonClick GIFTS");
        Assert.True(shown(g, "Shop/CarGift"));
        Assert.Equal("Owned", text(g, "Shop/CarGift/Gift1"));
        Assert.Equal("Buy", text(g, "Shop/CarGift/Gift2"));
        click(g, "OnBack");
        click(g, "commonClick Btn-MoneyAdd");
        Assert.True(shown(g, "Shop/Diamond"));
        click(g, "OnBack");
        click(g, "commonClick BtnDailyLogin");
        Assert.True(g.loginRewardDlg.isShow);
        click(g, "OnBack");
        IvyCloudNew.Instance.extraData = "{\"promotionUrl\":\"https://example.com/promo\"}";
        XGlobal.instance.parseExtraData();
        Assert.Contains("OpenURL https://example.com/promo", logOf(() => click(g, "commonClick Promotion")));
    }

    [Fact]
    public void getNowThatFailsOpensTheShopThenTheBuyTip() {
        // The Blade is current and the tip asks 120 diamonds (80% of 150). With only 100 held,
        // GetNow opens the shop and spends nothing. Back returns to the tip, still at 120, and
        // Later closes it.
        GarageScene g = garage(() => {
            LocalDB.updateCarUnlocked(2, null, true);
            LocalDB.updateCurCarIdx(2);
        });
        msg("ShowBuyCarTip");
        click(g, "commonClick GetNow");
        Assert.True(g.shopDlg.isShow);
        Assert.Equal(100, LocalDB.diamond);
        click(g, "OnBack");
        Assert.True(shown(g, "BuyCarTip"));
        Assert.Equal("120", text(g, "BuyCarTip/Price"));
        Assert.True(shown(g, "BuyCarTip/Diamond"));
        click(g, "commonClick Later");
        Assert.False(shown(g, "BuyCarTip"));
    }

    [Fact]
    public void theAdCardStartsTheRaceWithFullNitro() {
        GarageScene g = garage();
        click(g, "OnNext");
        msg("ShowSelectMatch");
        msg("ShowAdToolPanel");
        Assert.False(XGlobal.fullNitroStart);
        Assert.True(shown(g, "AdToolPanel/Panel/Guide "));
        click(g, "commonClick ADcard");
        Assert.Equal(1, g.adToolPanel.Find("Panel/ADcard").GetComponent<Animator>().integers["State"]);
        Assert.False(shown(g, "AdToolPanel/Panel/Guide "));
        Assert.True(XGlobal.fullNitroStart);
        click(g, "OnBack");
        Assert.False(XGlobal.fullNitroStart);
        msg("ShowAdToolPanel");
        click(g, "commonClick ADcard");
        click(g, "OnRaceNow");
        Assert.Equal("LV1_01_City", SceneManager.loadedScene);
        Assert.True(XGlobal.fullNitroStart);
    }

    [Fact]
    public void freeColourWheelAndTailComeOnlyWithARewardedAdInThePaintingView() {
        GarageScene g = garage();
        click(g, "OnOperateColor");
        g.curColorIdx = 2;
        click(g, "onGetFreeColor");
        Assert.False(LocalDB.isCarStateUnlocked(0, 2, LocalDB.UpStateCar.COLOR));
        RiseSdk.Instance.rewardAd = true;
        click(g, "onGetFreeColor");
        Assert.True(LocalDB.isCarStateUnlocked(0, 2, LocalDB.UpStateCar.COLOR));
        Assert.Equal(Color.red, g.currentCar.bodyRenderer.material.color);
        Assert.Equal("Color 2", text(g, "ModShop/Color"));
        g.curWheelsIdx = 1;
        RiseSdk.Instance.rewardAd = true;
        click(g, "onGetFreeWheel");
        Assert.True(LocalDB.isCarStateUnlocked(0, 1, LocalDB.UpStateCar.WHEEL));
        Assert.True(g.currentCar.transform.Find("Wheel1").gameObject.activeSelf);
        Assert.False(g.currentCar.transform.Find("Wheel0").gameObject.activeSelf);
        g.curTailsIdx = 2;
        RiseSdk.Instance.rewardAd = true;
        click(g, "onGetFreeTail");
        Assert.Equal(2, LocalDB.getCarCurState(0, LocalDB.UpStateCar.TAIL));
        Assert.True(g.currentCar.transform.Find("Tail2").gameObject.activeSelf);
        click(g, "OnBack");
        Assert.Equal("no button Btn-FreeWheel on the screen", GarageExample.callHandler(g, new[] {"onGetFreeWheel"}));
    }

    [Fact]
    public void theCarSaleShowsTheCarOfEachSource() {
        GarageScene g = garage();
        msg("ShowCarSaleDlg 0");
        Assert.Equal("Blade", text(g, "CarSale/Name"));
        Assert.Equal("150 Diamond", text(g, "CarSale/Price"));
        Assert.Equal(2, g.curCarIdx);
        click(g, "onBuyCar");
        Assert.True(g.shopDlg.isShow);
        click(g, "OnBack");
        XGlobal.instance.curCfgMatch = XGameConfigs.instance.matchLevels[1].matches[2];
        msg("ShowCarSaleDlg 2");
        Assert.Equal("Thunder", text(g, "CarSale/Name"));
        click(g, "OnBack");
        click(g, "OnRight");
        click(g, "OnNext");
        Assert.Null(GarageExample.pickMatch(g, "level 2 0".Split(' ')));
        click(g, "OnRaceNow");
        Assert.True(g.carSaleDlg.isShow);
        Assert.Equal("Thunder", text(g, "CarSale/Name"));
        Assert.Null(SceneManager.loadedScene);
        click(g, "onBuyCar");
        Assert.True(LocalDB.isCarUnlocked(5, null));
        Assert.Equal(0, LocalDB.diamond);
    }

    [Fact]
    public void messagesUpdateTheGarage() {
        GarageScene g = garage(() => {
            LocalDB.updateCarReducedMaintainNum(0, 100);
            LocalDB.updateCarStartMaintainTime(0, 5);
        });
        Assert.True(g.maintainTimerDlg.isShow);
        Assert.False(g.eventBtn.interactable);
        LocalDB.updateGold(500);
        msg("UpdateNums");
        Assert.Equal("50500", g.goldNum.text);
        msg("GetFreeRepairSuccess 0");
        Assert.False(g.maintainTimerDlg.isShow);
        Assert.Equal(0, LocalDB.getCarReducedMaintainNum(0));
        Assert.Equal(0, LocalDB.getCarStartMaintainTime(0));
        msg("ShowWaitMask");
        Assert.True(g.waitMask.activeSelf);
        msg("HideWaitMask");
        Assert.False(g.waitMask.activeSelf);
        XGlobal.notice = "Servers down";
        msg("ShowNoticeDlg");
        Assert.Equal("Servers down", text(g, "Notice/Content"));
        msg("ShowNoticeDlg Hi");
        Assert.Equal("Hi", text(g, "Notice/Content"));
        Engine.Run(2f);
        Assert.True(LocalDB.eventSyncSuccess);
        Assert.True(g.eventBtn.interactable);
        Assert.False(shown(g, "Garage/Btn-Event/Network"));
        click(g, "onFreeGold");
        click(g, "onGetFreeMoney");
        Assert.Equal(50500, LocalDB.gold);
        RiseSdk.Instance.rewardAd = true;
        click(g, "onGetFreeMoney");
        Assert.Equal(51000, LocalDB.gold);
        msg("ShowGuideScene");
        Assert.Equal("LV1_01_City_Help", SceneManager.loadedScene);
        Assert.Same(XGlobal.instance.guideMatch, XGlobal.instance.curCfgMatch);
    }
}
