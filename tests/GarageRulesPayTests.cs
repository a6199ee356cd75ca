/*
 * Checks the garage's payment and car-choice rules by building a fresh garage, pressing its
 * buttons and sending its messages, then reading the saved values in LocalDB. garage() starts a
 * later visit and clears the recorded scene. pay() opens the shop on the tab for a billing id,
 * makes the billing service pay the next purchase, and presses that id's buy button. raceNow()
 * sets the current level and match, presses race now, and returns the scene name SceneManager
 * recorded. Each test rebuilds the world through GarageTests.start before it acts.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The garage's rules over the saved data: payments, unlocking cars, and the car that "race now" takes.
public class GarageRulesPayTests {
    /// <summary>
    /// The recorded scene is cleared after the start, so any later non-null loadedScene can only
    /// come from what the test itself did.
    /// </summary>
    static GarageScene garage() {
        GarageScene g = GarageTests.start(false);
        SceneManager.loadedScene = null;
        return g;
    }

    // the shop's buy button of that billing id, on its tab; the billing service pays
    static void pay(GarageScene g, int billingId) {
        // Ids above 10 open tab 1, ids 7 to 10 open tab 2, and ids up to 6 open tab 0. For
        // example, 77 and 88 go to tab 1, 8 goes to tab 2, and 4 goes to tab 0.
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, billingId > 10 ? 1 : billingId > 6 ? 2 : 0);
        // Without this flag the purchase fails, as
        // theShopsBuyButtonGivesOnlyWhatTheBillingServicePays shows with a plain click.
        RiseSdk.Instance.payNext = true;
        // click fails the test if the handler is refused, for example when the buy button is not
        // on the screen.
        GarageTests.click(g, "buy " + billingId);
    }

    /// <summary>
    /// Each row pairs a billing id with the diamonds its pack must add. Every pack must also leave
    /// hasFreeAd set.
    /// </summary>
    [Theory]
    [InlineData(1, 20)]
    [InlineData(2, 60)]
    [InlineData(3, 140)]
    [InlineData(4, 300)]
    [InlineData(5, 650)]
    [InlineData(6, 2000)]
    public void eachDiamondPackGivesItsDiamondsAndRemovesAds(int billingId, int diamonds) {
        GarageScene g = garage();
        int before = LocalDB.diamond;
        pay(g, billingId);
        Assert.Equal(before + diamonds, LocalDB.diamond);
        // The top bar's label must show the new saved total right after the payment.
        Assert.Equal(LocalDB.diamond.ToString(), g.diamondNum.text);
        Assert.True(LocalDB.hasFreeAd);
    }

    [Fact]
    public void vipPaymentsRaiseTheLevelWithItsDiamondsUpToTheLast() {
        GarageScene g = garage();
        int before = LocalDB.diamond;
        pay(g, 77);
        Assert.Equal(0, LocalDB.vipLv);
        Assert.Equal(before + 50, LocalDB.diamond);
        pay(g, 88);
        Assert.Equal(1, LocalDB.vipLv);
        Assert.Equal(before + 50 + 150, LocalDB.diamond);
        Assert.Equal("2", g.vipNum.text);
        for (int i = 0; i < 4; i++) {
            pay(g, 77);
        }
        Assert.Equal(XGlobal.instance.vipSet.Length - 1, LocalDB.vipLv);
    }

    [Theory]
    [InlineData(7)]
    [InlineData(8)]
    [InlineData(9)]
    [InlineData(10)]
    public void carGiftPacksUnlockTheirCarsByNameAndShowTheFirst(int billingId) {
        GarageScene g = garage();
        // Id 7 names a single car, CarGift1Name. Ids 8 to 10 give arrays of names, and the garage
        // must turn to the first car in the array.
        string[] names = billingId == 7 ? new[] {XGlobal.XReadOnly.CarGift1Name} : billingId == 8 ? XGlobal.XReadOnly.CarGift2Name
            : billingId == 9 ? XGlobal.XReadOnly.CarGift3Name : XGlobal.XReadOnly.CarGift4Name;
        pay(g, billingId);
        foreach (string name in names) {
            // The null name makes the lookup go by the index found for the car's name.
            Assert.True(LocalDB.isCarUnlocked(XGlobal.instance.getCarIdxByName(name), null), name);
        }
        Assert.Equal(XGlobal.instance.getCarIdxByName(names[0]), g.curCarIdx);
        Assert.Equal(g.curCarIdx, LocalDB.curCarIdx);
        // MenuList showing, rather than CarLocked, is how these tests tell that the car on display
        // counts as owned.
        Assert.True(g.uiOperateMenu.transform.Find("MenuList").gameObject.activeSelf);
        Assert.True(LocalDB.hasFreeAd);
    }

    [Fact]
    public void theShopsBuyButtonGivesOnlyWhatTheBillingServicePays() {
        GarageScene g = garage();
        var log = new StringWriter();
        TextWriter console = Debug.output;
        // Debug output goes to a buffer so the asserts can search it. The finally block puts the
        // console back even when an assert throws.
        Debug.output = log;
        try {
            int before = LocalDB.diamond;
            GarageTests.click(g, "commonClick BtnShop");
            GarageTests.click(g, "buy 4");
            Assert.Equal(before, LocalDB.diamond);
            Assert.False(LocalDB.hasFreeAd);
            Assert.Contains("TrackEvent(FailedBilling, BillingId, 4, 0)", log.ToString());
            Assert.DoesNotContain("Abnormal", log.ToString());
            pay(g, 4);
            Assert.Equal(before + 300, LocalDB.diamond);
            Assert.Contains("UM_bonus(Gold, 150000, 1, 1)", log.ToString());
        } finally {
            Debug.output = console;
        }
    }

    [Fact]
    public void carsUnlockByIndexOrByNameWhereTheIndexIsMinusOne() {
        GarageScene g = garage();
        LocalDB.updateCarUnlocked(-1, "Thunder", true);
        Assert.True(LocalDB.isCarUnlocked(5, null));
        Assert.True(LocalDB.isCarUnlocked(-1, "Thunder"));
        // the index wins over the name
        LocalDB.updateCarUnlocked(2, "Thunder", false);
        Assert.True(LocalDB.isCarUnlocked(5, null));
        Assert.False(LocalDB.isCarUnlocked(2, "Thunder"));
        LocalDB.updateCarUnlocked(-1, "No such car", true);
        Assert.False(LocalDB.isCarUnlocked(-1, "No such car"));

        // OnLeft from car 0 wraps to the last car, 5, which must now show as owned.
        g.OnLeft();
        Engine.Run(1f);
        Assert.Equal(5, g.curCarIdx);
        Assert.True(g.uiOperateMenu.transform.Find("MenuList").gameObject.activeSelf);
        Assert.False(g.uiOperateMenu.transform.Find("CarLocked").gameObject.activeSelf);
    }

    // "race now" on level bigLv's match subLv: the scene loaded, or null where the garage kept the player
    static string raceNow(GarageScene g, int bigLv, int subLv) {
        // Levels and matches count from 0, so raceNow(g, 1, 1) is level 2's second match.
        XGlobal.curBigLv = bigLv;
        XGlobal.curSubLv = subLv;
        g.OnRaceNow();
        // One second of engine time lets the press take effect before the scene name is read.
        Engine.Run(1f);
        return SceneManager.loadedScene;
    }

    [Fact]
    public void aMatchNeedingACarSendsToItsSaleUntilItIsOwned() {
        // level 2's elimination needs the Blade (2)
        GarageScene g = garage();
        // The Blade is not owned, so nothing loads. The sale dialog turns the garage to car 2, but
        // the saved current car stays 0.
        Assert.Null(raceNow(g, 1, 1));
        Assert.True(g.carSaleDlg.isShow);
        Assert.Equal(2, g.curCarIdx);
        Assert.Equal(0, LocalDB.curCarIdx);

        // In a fresh garage with the Blade owned, the match scene loads, car 2 is saved, and
        // curCfgMatch is the very config object of that match.
        g = garage();
        LocalDB.updateCarUnlocked(2, null, true);
        Assert.Equal("LV2_02_Harbor", raceNow(g, 1, 1));
        Assert.Equal(2, LocalDB.curCarIdx);
        Assert.Same(XGameConfigs.instance.matchLevels[1].matches[1], XGlobal.instance.curCfgMatch);
    }

    [Fact]
    public void aCarInMaintenanceOrWornOutCannotRace() {
        // A maintenance start at the server's current time blocks the race without opening the
        // sale dialog. A reduced-maintain count of 100 also blocks it and shows NeedsMaintain
        // instead.
        GarageScene g = garage();
        LocalDB.updateCarUnlocked(2, null, true);
        LocalDB.updateCarStartMaintainTime(2, LocalDB.serverTime);
        Assert.Null(raceNow(g, 1, 1));
        Assert.False(g.carSaleDlg.isShow);
        Assert.Equal(2, g.curCarIdx);

        g = garage();
        LocalDB.updateCarUnlocked(2, null, true);
        LocalDB.updateCarReducedMaintainNum(2, 100);
        Assert.Null(raceNow(g, 1, 1));
        Assert.True(g.uiOperateMenu.transform.Find("NeedsMaintain").gameObject.activeSelf);
    }

    [Fact]
    public void aRangeMatchTakesTheCurrentCarWhenItFitsAndIsSound() {
        // level 1's elimination needs range A: the Falcon (0) and the Vortex (1)
        GarageScene g = garage();
        LocalDB.updateCarUnlocked(1, null, true);
        Assert.Equal("LV1_02_Desert", raceNow(g, 0, 1));
        Assert.Equal(0, LocalDB.curCarIdx);

        g = garage();
        LocalDB.updateCarUnlocked(1, null, true);
        LocalDB.updateCarReducedMaintainNum(0, 100);
        Assert.Equal("LV1_02_Desert", raceNow(g, 0, 1));
        Assert.Equal(1, LocalDB.curCarIdx);
    }

    [Fact]
    public void aRangeMatchElseTakesTheLastUnlockedOfTheRangeElseTheBest() {
        // level 2's race needs range B: the Blade (2) and the Storm GT (3, the daily gift); both owned, the last is taken
        GarageScene g = garage();
        LocalDB.updateCarUnlocked(2, null, true);
        LocalDB.updateCarUnlocked(3, null, true);
        Assert.Equal("LV2_01_Canyon", raceNow(g, 1, 0));
        Assert.Equal(3, LocalDB.curCarIdx);

        // none of range B owned: the best, a daily gift, is shown in the garage, not for sale
        g = garage();
        Assert.Null(raceNow(g, 1, 0));
        Assert.Equal(3, g.curCarIdx);
        Assert.False(g.carSaleDlg.isShow);

        // none of range C owned: the best, the Thunder (5), is put on sale
        g = garage();
        Assert.Null(raceNow(g, 2, 0));
        Assert.Equal(5, g.curCarIdx);
        Assert.True(g.carSaleDlg.isShow);
    }

    [Fact]
    public void aFreeTrialCarOrATestDriveRacesWithoutOwningTheCar() {
        // level 3's race needs range C: the Thunder (5) on sale, lent for an ad
        GarageScene g = garage();
        // Without a rewarded ad, the trial button loads nothing. With one, it loads level 3's
        // first race and saves car 5 as current, and curFreeTrialCarIdx reads -1 again afterwards.
        Assert.Null(raceNow(g, 2, 0));
        GarageTests.click(g, "onGetFreeTrialCar");
        Assert.Null(SceneManager.loadedScene);
        Assert.Equal(-1, XGlobal.curFreeTrialCarIdx);
        RiseSdk.Instance.rewardAd = true;
        GarageTests.click(g, "onGetFreeTrialCar");
        Assert.Equal("LV3_01_Night", SceneManager.loadedScene);
        Assert.Equal(5, LocalDB.curCarIdx);
        Assert.Equal(-1, XGlobal.curFreeTrialCarIdx);

        // level 1's test drive lends the Phantom (4)
        g = garage();
        // Level 1's third match loads with car 4 saved as current, while car 4 stays locked.
        Assert.Equal("LV1_03_Snow", raceNow(g, 0, 2));
        Assert.Equal(4, LocalDB.curCarIdx);
        Assert.False(LocalDB.isCarUnlocked(4, null));
    }
}
