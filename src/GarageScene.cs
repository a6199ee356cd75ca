/*
 * Runs the garage scene as a message mediator, keeping three nested state machines: top-level
 * screens (State), garage sub-modes (GarageState) and popup dialogs (PopupState). Each machine
 * changes only through a leave/enter pair of methods. Button handlers, messages arriving in
 * handleMsg and delayed callbacks all lead into SetState, SetGarageState and setPopupState, which
 * show and hide dialogs, blur the background and move the camera. updateCurCar builds the
 * displayed car from its config prefab and saved customisation, and purchases go through doBuy,
 * which debits gold or diamonds in LocalDB before running a success callback. OnRaceNow decides
 * which car may race, and startRacing then enters Loading, which saves, unregisters the mediator
 * and loads the match scene.
 */
using System.Collections.Generic;
using UnityEngine;
using XUtils;

using System;
using UnityEngine.UI;

public class GarageScene : MonoBehaviour, MsgMediator {
    public AntiAliasingLevel antiLevel = AntiAliasingLevel.X0;
    public static AntiAliasingLevel curAntiLevel = AntiAliasingLevel.X0;

    public enum AntiAliasingLevel {X0, X2, X4, X8}
    public enum State {Garage, SelectMatch, Loading, SelectLevel, MainMenu, AdToolPanel}
    public enum PopupState {None, Mission, Shop, DriverInfo, LoginReward, FreeCoin, BuyCarTip, CDKey, ModShop, EventRacing, EventRank, EventDetail, EventReward}
    public enum GarageState {CarList, Painting, Upgrade, Maintain, CarSale}
    private enum UpgradeType {TopSpeed, Acc, NosSpeed, Handle}
    /// <summary>
    /// Guards the "ADcard" button in commonClick so further taps are ignored once the delayed ad
    /// action is scheduled. Entering or leaving the AdToolPanel state clears it again.
    /// </summary>
    private bool adStarting = false;

    public GameObject sceneRoot;
    public Transform carRoot;

    public GameObject uiGarage;
    public UISelectMatch uiSelectMatch;
    public UISelectLevel uiSelectLevel;
    public GameObject uiLoadingCanvas;
    public UIMainMenu uiMainMenu;
    public DriverInfo driverInfo;
    public MaintainTimerDlg maintainTimerDlg;
    public MissionDlg missionDlg;
    public ShopDlg shopDlg;
    public LoginRewardDlg loginRewardDlg;
    public FreeCoinDlg freeCoinDlg;
    public SettingDlg setting;
    public RankDlg rankDlg;
    public ChangeNameDlg changeNameDlg;
    public MaintainDlg maintainDlg;
    public NoticeDlg noticeDlg;
    public CDKeyDlg cdKeyDlg;
    public ActiveSaleDlg activeSaleDlg;
    public CarSaleDlg carSaleDlg;
    public ModShopDlg modShopDlg;

    public GameObject uiOperateMenu;
    public GameObject uiOperateUpgrade;
    public GameObject uiCarArgument;
    public GameObject uiCarTitle;
    public Transform carPagePanel;
    public Transform carPage0;

    public UIProgressBar uiTopSpd, uiAcc, uiNosSpd, uiHandle;
    public UIProgressBar upgradeTopSpd, upgradeAcc, upgradeNosSpd, upgradeHandle;

    public Text goldNum;
    public Text diamondNum;
    public Text totalStar;
    public Text vipNum;

    public GameObject carUnlockEffect;
    public GameObject waitMask;
    public GameObject rewardAdBtn;

    public RawImage promotionRawImg;

    public GameObject BlurBG;

    public Camera Maincam;


    public string bgMusicName = "BGM-Garage";

    /// <summary>
    /// Holds which popup is open. setPopupState compares against it and returns early on a match,
    /// so requesting the open popup again does nothing, even when different data such as a shop tab
    /// is passed.
    /// </summary>
    [HideInInspector] public PopupState curPopupState = PopupState.None;
    [HideInInspector] public CarInGarage currentCar;
	/// <summary>
	/// The cur*Idx fields stay -1 until updateCurCar runs. The onGetFree* handlers do nothing while
	/// their index is negative, and enterGarageState(CarList) falls back to LocalDB.curCarIdx while
	/// curCarIdx is still -1.
	/// </summary>
	[HideInInspector] public int curColorIdx = -1;
	[HideInInspector] public int curWheelsIdx = -1;
	[HideInInspector] public int curTailsIdx = -1;
	[HideInInspector] public int curCarIdx = -1;

    /// <summary>
    /// Static, so it keeps its value when the scene is reloaded. The delayed player-state tracking
    /// batch in enterState(Garage) is therefore queued at most once while the static keeps its
    /// value.
    /// </summary>
    static bool playerStateSent = false;
    /// <summary>
    /// currentCarTrans is the model on display. lastCarTrans holds the outgoing model while it
    /// slides away, and it is destroyed when the slide completes or when the next updateCurCar call
    /// starts.
    /// </summary>
    Transform currentCarTrans = null;
    State curState = State.Garage;
    GarageState curGarageState = GarageState.CarList;
    Transform lastCarTrans;
    /// <summary>
    /// Set while a slide between cars runs. Non-forced updateCurCar calls from OnLeft and OnRight
    /// are rejected until it clears, so fast taps cannot stack several slides.
    /// </summary>
    bool carTweening = false;
    GameObject buyCarTip;
    Transform topUiPanel;
    public Transform adToolPanel;

    /// <summary>
    /// One page marker per configured car, cloned from carPage0. List index i matches car index i,
    /// which updateCurCarPage relies on to tick the right page.
    /// </summary>
    List<Transform> carPageList = new List<Transform>();

    public EventRacingDlg eventRacingDlg;

    public Button eventBtn;

    /// <summary>
    /// Serializable so camera poses can be set in the inspector. setCamera reads localPos and
    /// localAngle as values local to the camera's parent.
    /// </summary>
    [Serializable]
    public class GarageCameraSet {
        public Vector3 localPos;
        public Vector3 localAngle;
    }

    public GarageCameraSet normalCam;
    public GarageCameraSet upgradeCarCam;
    public GarageCameraSet eventRacingCam;
    public GarageCameraSet eventDetailtCam;

    /// <summary>
    /// Static flag that is true only until the first init call. It sends that first visit to the
    /// main menu, and it gates the resolution change and the delayed server-time request in Start,
    /// which run only on later visits.
    /// </summary>
    public static bool firstStart = true;

    void Awake() {
        // Registers in Awake, so messages that other components send from their own Start methods
        // already reach handleMsg.
        MsgFacade.registorMediator(this);

        var sysTip = transform.Find("SystemTip");
        if (sysTip != null) {
            sysTip.gameObject.SetActive(true);
        }
    }

    void Start() {
        Application.runInBackground = false;
        if (!firstStart) {
            // Only on visits after the first, the resolution is set to 90% of the stored screen
            // size, rounded: for example 1920×1080 becomes 1728×972, fullscreen.
            Screen.SetResolution(Mathf.RoundToInt(XGlobal.screenW * 0.9f), Mathf.RoundToInt(XGlobal.screenH * 0.9f), true);
        }
        Application.targetFrameRate = 30;
        QualitySettings.antiAliasing = 0;
        Time.timeScale = 1f;

        // Marks car index 0 unlocked (with no name) on every start, so at least that car is always
        // available in the list.
        LocalDB.updateCarUnlocked(0, null, true);

        if (!firstStart) {
            // On returning visits, a server-time request is made after a 5f delay. A non-empty
            // reply is parsed as a long and stored. If event sync has not yet succeeded, extra
            // data is parsed again and a cloud sign-in is retried. long.Parse throws if the reply
            // is not numeric.
            DelayInvoke.delayDo(() => {
                IvyCloudNew.Instance.RequestServerSecTime(dataStr => {
                    if(!string.IsNullOrEmpty(dataStr)) {
                        LocalDB.updateServerTime(long.Parse(dataStr));
                        if (!LocalDB.eventSyncSuccess) {
                            XGlobal.instance.parseExtraData();
                            LocalDB.signInIvyCloud(3);
                        }
                    }
                });
            }, 5f);
        }

        // init must run before the event button lines below, because it sets the initial state and
        // may change LocalDB.curCarIdx for the forced guide.
        init();
        
        RiseSdk.Instance.CloseBanner();

        XGlobal.eventRacing = false;
        // The event button is shown only when the saved current car is unlocked. It is clickable
        // only after event sync succeeded, and its "Network" child is shown while sync is still
        // missing. syncServerSuccess applies the same rule later.
        eventBtn.transform.Find("Network").gameObject.SetActive(!LocalDB.eventSyncSuccess);
        eventBtn.gameObject.SetActive(LocalDB.isCarUnlocked(LocalDB.curCarIdx, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx)));
        eventBtn.interactable = LocalDB.eventSyncSuccess;
    }

    void init() {
        AudioPlayer.Instance.updateMusicState(LocalDB.musicOn);
        AudioPlayer.Instance.updateSoundState(LocalDB.soundOn);
        AudioPlayer.Instance.setMusicVolume(LocalDB.musicVolume);
        AudioPlayer.Instance.setSoundVolume(LocalDB.soundVolume);
        AudioPlayer.Instance.playMusic(bgMusicName);
        // Each bar pair shares a MaxValue. The acceleration bars store 27.78 divided by the time
        // value, so a smaller time gives a longer bar and Value/MaxValue equals maxAcc/acc. For
        // example, with maxAcc 3 and a car acc of 6, the bar is half full.
        uiTopSpd.MaxValue = upgradeTopSpd.MaxValue = XGameConfigs.instance.maxTopSpeed;
        uiAcc.MaxValue = upgradeAcc.MaxValue = 27.78f / XGameConfigs.instance.maxAcc;
        uiNosSpd.MaxValue = upgradeNosSpd.MaxValue = XGameConfigs.instance.maxNosSpeed;
        uiHandle.MaxValue = upgradeHandle.MaxValue = XGameConfigs.instance.maxHandle;

        // Currency labels and the star total are filled before any state is entered, so the first
        // screen already shows current numbers.
        updateNums();
        uiLoadingCanvas.SetActive(false);
        totalStar.text = LocalDB.totalStar.ToString();

        // The first visit of the process opens the main menu. Later visits, such as returning from
        // a race, force the garage car list so the enter code runs even though curState already
        // starts as Garage.
        if (firstStart) {
            firstStart = false;
            SetState(State.MainMenu);
        } else {
            // Finishing the forced guide switches back to car 0 and clears the guide flag, so the
            // next race loads the normal match scene rather than the guide level.
            if(LocalDB.hasForceGuide) {
                LocalDB.updateCurCarIdx(0);
                LocalDB.updateForceGuide(false);
            }

            SetState(State.Garage, true);
            SetGarageState(GarageState.CarList, true);

            // Catches up car rewards from the login calendar. Every slot i whose first reward is a
            // car counts once loginDay - 1 > i. For example, with loginDay 4, slots 0, 1 and 2
            // qualify, and any car among them not yet unlocked is unlocked now.
            LoginRewardDlg.LoginRewardSet[] rewardSet = loginRewardDlg.rewardSet;
            for (int i = 0, count = rewardSet.Length; i < count; i++) {
                if(rewardSet[i].reward1Type == LoginRewardDlg.LoginRewardType.Car && (LocalDB.loginDay - 1) > i) {
                    int rewardIdx = loginRewardDlg.rewardSet[i].reward1Num;
                    string rewardCarName = loginRewardDlg.rewardSet[i].rewardCarName;
                    if(!LocalDB.isCarUnlocked(rewardIdx, rewardCarName)) {
                        LocalDB.updateCarUnlocked(rewardIdx, rewardCarName, true);
                    }
                }
            }
        }

        // These lookups run after the SetState calls above. The CarSale garage state and the
        // BuyCarTip popup use them, so those paths need init to have finished.
        topUiPanel = transform.Find("TOP");
        buyCarTip = transform.Find("BuyCarTip").gameObject;

        initCarPage();

        // Hands ModShopDlg this scene and the camera transform. updateCurCar later pushes colour,
        // wheel and tail indexes into the same dialog.
        modShopDlg.setGarageInstance(this, Maincam.transform);
    }

    void initCarPage() {
        // The template page is activated so its clones start active, and it is hidden again once
        // cloning is done. Clear only empties the list, so the loop rebuilds it from scratch on
        // each call.
        if (carPagePanel != null && carPage0 != null) {
            carPage0.gameObject.SetActive(true);

            carPageList.Clear();
            Vector3 pos;
            Transform page = null;
            for (int i = 0, count = XGameConfigs.instance.cars.Count; i < count; i++) {
                page = (Transform)Instantiate(carPage0);
                page.SetParent(carPagePanel);
                carPageList.Add(page);
                page.name = "Page" + i;
                // Scale, rotation and local z are reset because parenting a clone can carry over
                // the template's transform values.
                page.localScale = Vector3.one;
                page.localRotation = Quaternion.identity;
                pos = page.localPosition;
                pos.z = 0f;
                page.localPosition = pos;
            }

            carPage0.gameObject.SetActive(false);
        }
    }

    #region Btn Events
    public void OnOperateColor() {
        SetGarageState(GarageState.Painting);
    }

    public void OnOperateUpgrade() {
        SetGarageState(GarageState.Upgrade);
    }

    public void OnOperateMaintain() {
        SetGarageState(GarageState.Maintain);
    }

    public void OnLeft() {
        // Index wrapping at both ends is done inside updateCurCar, and leftBtn chooses the slide
        // direction. The call is non-forced, so it is ignored while a slide is still running.
        updateCurCar(curCarIdx - 1, false, true, true);
    }

    public void OnRight() {
        updateCurCar(curCarIdx + 1, false, false, true);
    }

    public void OnBack() {
        // Back is ignored while the canvas raycaster is off (the blur transition in BgBlurOrReset
        // turns it off for 0.35f), while the wait mask is up, or when TipManager handles the press
        // itself.
        if(!GetComponent<GraphicRaycaster>().enabled || (waitMask != null && waitMask.activeSelf) || TipManager.instance.onBack()) {
            return;
        }

        // An open popup takes priority over screen navigation. EventDetail goes back to the event
        // list and its camera, EventRank closes through rankDlg and removes the blur, and any
        // other popup closes to None.
        if(curPopupState != PopupState.None) {
            switch (curPopupState) {
                case PopupState.EventDetail:
                    setPopupState(PopupState.EventRacing);
                    setCamera(eventRacingCam);
                    break;
                case PopupState.EventReward:
                    // Back does nothing while the event reward popup is open. It has to be closed
                    // by its own controls.
                    break;
                case PopupState.EventRank:
                    rankDlg.onBack();
                    BgBlurOrReset(false);
                    break;
                default:
                    setPopupState(PopupState.None);
                    break;
            }
        } else {
            switch (curState) {
                case State.Garage:
                    // In the garage, an open rename dialog is closed first. Otherwise a sub-mode
                    // goes back to the car list, and the car list itself goes back to the main
                    // menu.
                    if (changeNameDlg.isShow) {
                        changeNameDlg.hide(null);
                        break;
                    }

                    switch (curGarageState) {
                        case GarageState.CarList:
                            SetState(State.MainMenu);
                            break;
                        default:
                            SetGarageState(GarageState.CarList);
                            break;
                    }
                    break;
                    
                // Back moves along the chain SelectMatch → SelectLevel → Garage, and AdToolPanel →
                // SelectMatch. The main menu handles back itself.
                case State.SelectMatch:
                    SetState(State.SelectLevel);
                    break;
                case State.SelectLevel:
                    SetState(State.Garage);
                    break;
                case State.AdToolPanel:
                    SetState(State.SelectMatch);
                    break;
                case State.MainMenu:
                    uiMainMenu.onBack();
                    break;
            }
        }
    }

    public void OnNext() {
        // Only an unlocked car can continue to level selection, and progress is saved at that
        // point.
        if(LocalDB.isCarUnlocked(curCarIdx, XGlobal.instance.getCarNameByIdx(curCarIdx))) {
            SetState(State.SelectLevel);
            LocalDB.save();
        }
    }

    public void OnRaceNow() {
        // The saved current car is the default candidate, and the rules below may replace it.
        int idx = LocalDB.curCarIdx;
        XGameConfigs.Match curMatch = null;
        // In event mode with a valid event index, the event's match is used and the displayed car
        // becomes the candidate. The match is also stored as the configured match here, because
        // startRacing sets it only for campaign races.
        if (XGlobal.eventRacing && XGlobal.curEventIdx < XGlobal.eventsMatchList.Count) {
            curMatch = XGlobal.eventsMatchList[XGlobal.curEventIdx];
            if(curMatch != null) {
                idx = curCarIdx;
                XGlobal.instance.curCfgMatch = curMatch;
            }
        }

        // Without an event match, the event flag is dropped and the campaign match at
        // curBigLv/curSubLv is used.
        if(null == curMatch) {
            XGlobal.eventRacing = false;
            curMatch = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].matches[XGlobal.curSubLv];
        }

        // A fixed car requirement (needCarIdx >= 0) overrides every other choice. A class
        // requirement (needCarRange) uses the displayed car in events and otherwise searches for a
        // fitting car.
        if (curMatch.needCarIdx >= 0) {
            idx = curMatch.needCarIdx;
        } else if (curMatch.needCarRange != XGameConfigs.CarRange.None) {
            if (XGlobal.eventRacing) {
                idx = curCarIdx;
            } else {
                List<XGameConfigs.Car> cars = XGameConfigs.instance.cars;
                int biggestIdx = -1;
                int lowestIdx = cars.Count;
                int lastUnlockedIdx = -1;
                // Scans from the highest index down. biggestIdx becomes the first in-class car
                // met, which is the highest. The loop stops at the first in-class car that is
                // unlocked, not in maintenance and has a reduced-maintain count below 100. For
                // example, with class cars 3, 5 and 8, where 8 is locked and 5 is usable,
                // biggestIdx is 8 and lastUnlockedIdx is 5.
                for (int i = cars.Count - 1; i >= 0; i--) {
                    if (cars[i].carRangeId == curMatch.needCarRange) {
                        if (i > biggestIdx) {
                            biggestIdx = i;
                        }
                        if (i < lowestIdx) {
                            lowestIdx = i;
                        }
                        if (LocalDB.isCarUnlocked(i, XGlobal.instance.getCarNameByIdx(i)) && LocalDB.getCarStartMaintainTime(i) <= 0 && LocalDB.getCarReducedMaintainNum(i) < 100) {
                            lastUnlockedIdx = i;
                            break;
                        }
                    }
                }

                bool canMaintain = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) < 100;
                bool inMaintain = LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx) > 0;
                // Preference order: the saved current car if it is in the class, not worn to 100
                // and not in maintenance; then the highest usable class car; then the highest
                // class car at all. That last choice fails the check below and sends the player to
                // the garage to get it.
                if (XGameConfigs.instance.cars[LocalDB.curCarIdx].carRangeId == curMatch.needCarRange && canMaintain && !inMaintain) {
                    idx = LocalDB.curCarIdx;
                } else if (lastUnlockedIdx >= 0) {
                    idx = lastUnlockedIdx;
                } else {
                    idx = biggestIdx;
                }
            }
        }

        // A car can race when it is unlocked, its reduced-maintain count is under 100 and no
        // maintenance timer is running. TestDrive matches skip all three checks, and a campaign
        // race may also use the active free-trial car.
        bool maintaNeeded = LocalDB.getCarReducedMaintainNum(idx) >= 100;
        bool inMainta = LocalDB.getCarStartMaintainTime(idx) > 0;
        if((LocalDB.isCarUnlocked(idx, XGlobal.instance.getCarNameByIdx(idx)) && !maintaNeeded && !inMainta) || curMatch.type == XGameConfigs.MatchType.TestDrive) {
            LocalDB.updateCurCarIdx(idx);
        } else if(XGlobal.curFreeTrialCarIdx >= 0 && XGlobal.curFreeTrialCarIdx == idx && !XGlobal.eventRacing) {
            LocalDB.updateCurCarIdx(XGlobal.curFreeTrialCarIdx);
        } else {
            // Otherwise the race is abandoned and the garage is shown. Event races, unlocked cars
            // and daily-gift cars show the car list with the chosen car. Other locked cars open
            // the car sale dialog from SelectMatch, and the dialog is filled for idx after the
            // chosen car is shown. The event flag is cleared in both cases.
            SetState(State.Garage);
            if (XGlobal.eventRacing || LocalDB.isCarUnlocked(idx, XGlobal.instance.getCarNameByIdx(idx)) || XGameConfigs.instance.cars[idx].unlockPrice.priceType == XGameConfigs.PriceType.DailyGift) {
                SetGarageState(GarageState.CarList);
                setPopupState(PopupState.None);
                updateCurCar(idx, true, false, false);
            } else {
                MsgFacade.sendMsg(MsgFacade.MsgType.ShowCarSaleDlg, CarSaleDlg.CarSaleFrom.SelectMatch);
                updateCurCar(idx, true, false, false);
                carSaleDlg.updateContent(CarSaleDlg.CarSaleFrom.SelectMatch, idx);
            }
            XGlobal.eventRacing = false;
            return;
        }

        startRacing();
    }

    public void startRacing() {
        // Reports the level start. Event levels are reported with a 1-based event number.
        if (XGlobal.eventRacing) {
            RiseSdk.Instance.TrackEvent("EventRacing", "LevelId", XGlobal.curEventIdx + string.Empty, 0);
            RiseSdk.Instance.UM_startLevel("event-" + (XGlobal.curEventIdx + 1));
        } else {
            RiseSdk.Instance.TrackEvent("StartLevel", "LevelId", XGlobal.curBigLv + "_" + XGlobal.curSubLv, 0);
            int levelNum = 0;
            // Campaign level numbers are counted across groups: every match in earlier groups,
            // plus curSubLv, plus 1. For example, with groups of 5 and 6 matches, curBigLv 2 and
            // curSubLv 3, this gives 5 + 6 + 3 + 1 = 15, reported as "level-15".
            for (int i = XGlobal.curBigLv - 1; i >= 0; i--) {
                levelNum += XGameConfigs.instance.matchLevels[i].matches.Length;
            }
            RiseSdk.Instance.UM_startLevel("level-" + (levelNum + XGlobal.curSubLv + 1));
            XGlobal.instance.curCfgMatch = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].matches[XGlobal.curSubLv];
        }

        // The free trial lasts for this one race. The car-use report runs after a 5f delay, with
        // spaces removed from the car name, for example "Car_" followed by the name without
        // spaces.
        XGlobal.curFreeTrialCarIdx = -1;
        DelayInvoke.delayDo(() => {
            RiseSdk.Instance.UM_use("Car_" + XGameConfigs.instance.cars[LocalDB.curCarIdx].name.Replace(" ", string.Empty), 1, 0);
        }, 5f);
        SetState(State.Loading);
    }

    public void startEventRacing() {
        // The flag must be set before OnRaceNow, which reads it to choose the event match and the
        // displayed car.
        XGlobal.eventRacing = true;
        OnRaceNow();
    }

    public void onBuyCar() {
		// Only locked cars can be bought. Cars priced with PriceType.Money are not handled here,
		// and daily-gift cars open the login reward popup instead of a purchase.
		if(!LocalDB.isCarUnlocked(curCarIdx, XGlobal.instance.getCarNameByIdx(curCarIdx))) {
            XGameConfigs.CarPrice price = XGameConfigs.instance.cars[curCarIdx].unlockPrice;
            if(price.priceType != XGameConfigs.PriceType.Money) {
                if (price.priceType == XGameConfigs.PriceType.DailyGift) {
                    setPopupState(PopupState.LoginReward);
                    return;
                }

                float vipOff = 0;
                // vipLv -1 means no VIP, so there is no price change. Otherwise carBuyOff from
                // that level's entry is added to 1 and multiplies the price. For example, a
                // carBuyOff of -0.1 on a price of 1000 gives 900 after rounding.
                if(LocalDB.vipLv >= 0) {
                    vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
                }
                // The success callback runs only after doBuy has deducted the currency. It plays
                // the unlock effect, records the unlock and forces a refresh so the buy buttons
                // give way to the car's menu.
                doBuy(price.priceType, Mathf.RoundToInt(price.price * (1f + vipOff)), () => {
                        showCarEffect();
                        LocalDB.updateCarUnlocked(curCarIdx, XGlobal.instance.getCarNameByIdx(curCarIdx), true);
                        updateCurCar(curCarIdx, true, false, false);
                });
            }
        }
    }

    public void onDriverInfo() {
        if(curPopupState == PopupState.DriverInfo) {
            setPopupState(PopupState.None);
        } else {
            setPopupState(PopupState.DriverInfo);
        }
    }

    // 0: TopSpeed; 1: Acc; 2: NosSpeed; 3: Handle
    public void onUpgradeCar(int itemType) {
        float vipOff = 0;
        if(LocalDB.vipLv >= 0) {
            vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }
        int curLevel = 0;
        int maxLevel = XGameConfigs.instance.cars[curCarIdx].upgradePrices.Length;
        // price starts from the first upgrade slot so it is assigned for every itemType. For a
        // value outside 0–3 the switch leaves priceNum at 0 and buySuccess null, so no upgrade is
        // recorded.
        XGameConfigs.Price price = XGameConfigs.instance.cars[curCarIdx].upgradePrices[curLevel];
        int priceNum = 0;
        System.Action buySuccess = null;
        switch (itemType) {
            case 0:
                // Each case reads the stat's saved level. The number of upgradePrices entries is
                // the level cap, and the entry at the current level prices the next step. For
                // example, with 5 entries a car at level 5 returns without buying.
                curLevel = LocalDB.getCarTopSpeedLevel(curCarIdx);
                if (curLevel >= maxLevel) {
                    return;
                }
                price = XGameConfigs.instance.cars[curCarIdx].upgradePrices[curLevel];
                priceNum = Mathf.RoundToInt(price.topSpeed * (1f + vipOff));
                // The callback captures curLevel and saves curLevel + 1. Diamond purchases are
                // reported multiplied by 500 and gold ones at face value. The labels, upgrade
                // mission and stat effect are then refreshed.
                buySuccess = () => {
				        if(price.priceType == XGameConfigs.PriceType.Diamond) {
                            RiseSdk.Instance.UM_buy("Upgrade_TopSpd", 1, priceNum * 500);
                        } else if (price.priceType == XGameConfigs.PriceType.Gold) {
                            RiseSdk.Instance.UM_buy("Upgrade_TopSpd", 1, priceNum);
                        }
				        showCarEffect();
                        LocalDB.updateCarTopSpeedLevel(curCarIdx, curLevel + 1);
                        updateUpgradeLabs();
                        XGlobal.instance.updateUpgradeCarMission();
                        resetUpgradeAnim(UpgradeType.TopSpeed, true);
                };
                break;
            case 1:
                curLevel = LocalDB.getCarAccLevel(curCarIdx);
                if (curLevel >= maxLevel) {
                    return;
                }
                price = XGameConfigs.instance.cars[curCarIdx].upgradePrices[curLevel];
                priceNum = Mathf.RoundToInt(price.acc * (1f + vipOff));
                buySuccess = () => {
				        if(price.priceType == XGameConfigs.PriceType.Diamond) {
                            RiseSdk.Instance.UM_buy("Upgrade_Acc", 1, priceNum * 500);
                        } else if (price.priceType == XGameConfigs.PriceType.Gold) {
                            RiseSdk.Instance.UM_buy("Upgrade_Acc", 1, priceNum);
                        }
				        showCarEffect();
                        LocalDB.updateCarAccLevel(curCarIdx, curLevel + 1);
                        updateUpgradeLabs();
                        XGlobal.instance.updateUpgradeCarMission();
                        resetUpgradeAnim(UpgradeType.Acc, true);
                };
                break;
            case 2:
                curLevel = LocalDB.getCarNosSpeedLevel(curCarIdx);
                if (curLevel >= maxLevel) {
                    return;
                }
                price = XGameConfigs.instance.cars[curCarIdx].upgradePrices[curLevel];
                priceNum = Mathf.RoundToInt(price.nosSpeed * (1f + vipOff));
                buySuccess = () => {
				        if(price.priceType == XGameConfigs.PriceType.Diamond) {
                            RiseSdk.Instance.UM_buy("Upgrade_NosSpd", 1, priceNum * 500);
                        } else if (price.priceType == XGameConfigs.PriceType.Gold) {
                            RiseSdk.Instance.UM_buy("Upgrade_NosSpd", 1, priceNum);
                        }
				        showCarEffect();
                        LocalDB.updateCarNosSpeedLevel(curCarIdx, curLevel + 1);
                        updateUpgradeLabs();
                        XGlobal.instance.updateUpgradeCarMission();
                        resetUpgradeAnim(UpgradeType.NosSpeed, true);
                };
                break;
            case 3:
                curLevel = LocalDB.getCarHandleLevel(curCarIdx);
                if (curLevel >= maxLevel) {
                    return;
                }
                price = XGameConfigs.instance.cars[curCarIdx].upgradePrices[curLevel];
                priceNum = Mathf.RoundToInt(price.handle * (1f + vipOff));
                buySuccess = () => {
				        if(price.priceType == XGameConfigs.PriceType.Diamond) {
                            RiseSdk.Instance.UM_buy("Upgrade_Handle", 1, priceNum * 500);
                        } else if (price.priceType == XGameConfigs.PriceType.Gold) {
                            RiseSdk.Instance.UM_buy("Upgrade_Handle", 1, priceNum);
                        }
                        showCarEffect();
                        LocalDB.updateCarHandleLevel(curCarIdx, curLevel + 1);
                        updateUpgradeLabs();
                        XGlobal.instance.updateUpgradeCarMission();
                        resetUpgradeAnim(UpgradeType.Handle, true);
                };
                break;
        }
        doBuy(price.priceType, priceNum, buySuccess);
    }

    public void onUpgradeFull() {
        float vipOff = 0;
        if(LocalDB.vipLv >= 0) {
            vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }
        // A full upgrade sets all four stats to the number of upgradePrices entries, the same cap
        // onUpgradeCar checks. It is priced with fullUpgradePrice and the same VIP factor, and no
        // failure callback is passed.
        int level = XGameConfigs.instance.cars[curCarIdx].upgradePrices.Length;
        XGameConfigs.CarPrice price = XGameConfigs.instance.cars[curCarIdx].fullUpgradePrice;
        // The four levels are saved before updateUpgradeLabs runs, so the labels read the maxed
        // values and the full-upgrade button hides.
        doBuy(price.priceType, Mathf.RoundToInt(price.price * (1f + vipOff)), () => {
                if(price.priceType == XGameConfigs.PriceType.Diamond) {
                    RiseSdk.Instance.UM_buy("Upgrade_AllMax", 1, Mathf.RoundToInt(price.price * (1f + vipOff) * 500));
                } else if (price.priceType == XGameConfigs.PriceType.Gold) {
                    RiseSdk.Instance.UM_buy("Upgrade_AllMax", 1, Mathf.RoundToInt(price.price * (1f + vipOff)));
                }
                LocalDB.updateCarAccLevel(curCarIdx, level);
                LocalDB.updateCarHandleLevel(curCarIdx, level);
                LocalDB.updateCarNosSpeedLevel(curCarIdx, level);
                LocalDB.updateCarTopSpeedLevel(curCarIdx, level);
                updateUpgradeLabs();
                showCarEffect();
                resetUpgradeAnim(UpgradeType.Acc, true);
                resetUpgradeAnim(UpgradeType.Handle, true);
                resetUpgradeAnim(UpgradeType.NosSpeed, true);
                resetUpgradeAnim(UpgradeType.TopSpeed, true);
        },
        null
        );
    }

    public void onCommingSoon() {
    }

    public void onFreeGold() {
        setPopupState(PopupState.FreeCoin);
    }

    //color
    public void onGetFreeColor() {
        // Nothing happens until updateCurCar has set both the car and the colour index. The same
        // guard is used for wheels and tails below.
        if(curCarIdx >= 0 && curColorIdx >= 0) {
            XGlobal.getFreeColor(curCarIdx, curColorIdx);
        }
    }

    //wheel
    public void onGetFreeWheel() {
        if(curCarIdx >= 0 && curWheelsIdx >= 0) {
            XGlobal.getFreeWheel(curCarIdx, curWheelsIdx);
        }
    }

    //tail
    public void onGetFreeTail() {
        if(curCarIdx >= 0 && curTailsIdx >= 0) {
            XGlobal.getFreeTail(curCarIdx, curTailsIdx);
        }
    }

    public void commonClick(GameObject btn) {
        // Dispatch uses the clicked GameObject's name, so renaming a button in the scene silently
        // unhooks it here.
        switch (btn.name) {
            case "BtnMission":
                // Opening missions shows an ad only when rewards are unclaimed, the mission popup
                // is not already open and the player has not earned ad-free status.
                if(XGlobal.missionRewardNoGettedCount > 0 && curPopupState != PopupState.Mission && !LocalDB.hasFreeAd) {
                    RiseSdk.Instance.ShowAd("passlevel");
                }
                setPopupState(PopupState.Mission);
                break;
            case "BtnShop":
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Diamond);
                break;
            case "BtnDailyLogin":
                setPopupState(PopupState.LoginReward);
                break;
            case "vip":
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Vip);
                break;
            case "GIFTS":
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.CarGift);
                break;
            // "GetNow" is the BuyCarTip offer. It uses the VIP-adjusted unlock price of the saved
            // current car, cut to 80% and rounded. For example, a price of 1000 with no VIP gives
            // 800. The same figure is shown on the tip by enterPopupState.
            case "GetNow":
                float vipOff = 0;
                if(LocalDB.vipLv >= 0) {
                    vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
                }
                XGameConfigs.CarPrice price = XGameConfigs.instance.cars[LocalDB.curCarIdx].unlockPrice;
                int priceNum = Mathf.RoundToInt(price.price * (1f + vipOff));
                priceNum = Mathf.RoundToInt(priceNum * 0.8f);
                doBuy(price.priceType, priceNum, () => {
                    showCarEffect();
                    LocalDB.updateCarUnlocked(LocalDB.curCarIdx, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx), true);
                    updateCurCar(curCarIdx, true, false, false);
                    setPopupState(PopupState.None);
                }, () => {
                    shopDlg.setHideEvent(() => {
                            DelayInvoke.delayDo(() => {
                                    setPopupState(PopupState.BuyCarTip);
                            }, 0.1f);
                    });
                });
                break;
            case "Later":
                setPopupState(PopupState.None);
                break;
            case "Btn-MoneyAdd":
            case "Btn-DiamondAdd":
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Diamond);
                break;
            case "Btn-CDKEY":
                setPopupState(PopupState.CDKey);
                break;
            case "Promotion":
                Application.OpenURL(LocalDB.promotionUrl);
                break;
			// The first tap plays the card animation and hides the guide. After 1f it sets
			// fullNitroStart and shows an ad, except on the very first level (group 0, match 0).
			// adStarting is set at once, so later taps exit early.
			case "ADcard":
                if (adStarting) {
                    break;
                }
                adToolPanel.Find("Panel/ADcard").GetComponent<Animator>().SetInteger("State", 1);
                adToolPanel.Find("Panel/Guide ").gameObject.SetActive(false);
                if (!adStarting) {
                    StartCoroutine(DelayInvoke.start(() => {
                        adStarting = true;
                        XGlobal.fullNitroStart = true;

                        if (XGlobal.curBigLv > 0 || XGlobal.curSubLv > 0) {
                            RiseSdk.Instance.ShowAd("custom");
                        }
                    }, 1f));
                }
                adStarting = true;
                break;
            case "Btn-Event":
                setPopupState(PopupState.EventRacing);
                break;
        }
    }
    #endregion

    void SetState(State st, bool force = false) {
        // Re-entering the current state only happens with force. leaveState gets the next state
        // before curState changes, so leave code can look at both.
        if (curState == st && !force) {
            return;
        }
        leaveState(st);
        curState = st;
        enterState();
    }

    void enterState() {
        switch (curState) {
            case State.Garage:
                // Entering the garage removes the blur and sends GetExtraDataSuccess, which
                // handleMsg also handles to refresh the promotion image now that the state is
                // Garage.
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.Garage);
                BgBlurOrReset(false);
                MsgFacade.sendMsg(MsgFacade.MsgType.GetExtraDataSuccess);
                setCamera(normalCam);
                uiGarage.SetActive(true);
                sceneRoot.SetActive(true);
                XGlobal.instance.checkMissionProgress();
                if (XGlobal.hasNotice) {
                    MsgFacade.sendMsg(MsgFacade.MsgType.ShowNoticeDlg);
                }

                // A pending login reward opens its popup after 0.2f. On the first start of a new
                // version, the rename dialog is chained 0.2f after that popup hides, and the start
                // time is recorded so this happens once.
                if(LocalDB.hasLoginReward) {
                    StartCoroutine(DelayInvoke.start(() => {
                        setPopupState(PopupState.LoginReward);

                        if (LocalDB.getNewVersionFirstStartTime() < 0) {
                            loginRewardDlg.setHideEvent(() => {
                                DelayInvoke.delayDo(() => {
                                    changeNameDlg.show(null);
                                }, 0.2f);
                            });
                            LocalDB.updateNewVersionFirstStartTime();
                        }
                    }, 0.2f));
                } else {
                    // Without a login reward, the rating prompt is shown once after a flagged good
                    // result, unless the player already rated.
                    if(XGlobal.isPlayerHappy) {
                        XGlobal.isPlayerHappy = false;
                        if(!LocalDB.getPlayerRated()) {
                            TipManager.showTip(TipManager.TipMode.RatePush);
                        }
                    }

                    if(!playerStateSent) {
                        playerStateSent = true;
                        // The tracking batch runs 5f later. Gold and diamonds are reported in
                        // buckets by integer division, for example 25000 gold gives "2" for
                        // Gold_10000 and 250 diamonds gives "2" for Diamond_100.
                        DelayInvoke.delayDo(() => {
                            XGlobal.instance.checkMissionProgress();
                            RiseSdk.Instance.UM_onEvent("PlayerVipLevel", string.Empty + LocalDB.vipLv);
                            RiseSdk.Instance.UM_onEvent("PlayerTotalCar", string.Empty + LocalDB.getMissionProgress(XGameConfigs.MissionType.TotalCar, MissionDlg.ContentType.Achieve, XGlobal.instance.getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalCar)));

                            RiseSdk.Instance.TrackEvent("PlayerState", "Gold_10000", (Mathf.RoundToInt(LocalDB.gold) / 10000).ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "Diamond_100", (Mathf.RoundToInt(LocalDB.diamond) / 100).ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "VipLevel", LocalDB.vipLv.ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "TotalCar", LocalDB.getMissionProgress(XGameConfigs.MissionType.TotalCar, MissionDlg.ContentType.Achieve, XGlobal.instance.getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalCar)).ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "TotalStar", LocalDB.getMissionProgress(XGameConfigs.MissionType.TotalStar, MissionDlg.ContentType.Achieve, XGlobal.instance.getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalStar)).ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "TotalMatch", LocalDB.getMissionProgress(XGameConfigs.MissionType.TotalMatch, MissionDlg.ContentType.Achieve, XGlobal.instance.getAchieveMissionTypeIdx(XGameConfigs.MissionType.TotalMatch)).ToString(), 0);
                            RiseSdk.Instance.TrackEvent("PlayerState", "CompleteAchieve", XGlobal.curCompleteAchieveCount.ToString(), 0);
                        }, 5f);
                    }
                }
                break;
            case State.SelectMatch:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.SelectMatch);
                BgBlurOrReset(true);
                uiSelectMatch.show(null);
                break;
            case State.Loading:
                // Progress is saved and the mediator removed before this object is disabled, so no
                // message reaches the scene after it starts loading. A pending forced guide loads
                // the guide level instead of the configured match.
                LocalDB.save();
                MsgFacade.removeMediator(this);
                uiMainMenu.removeMsgListener();
                uiLoadingCanvas.SetActive(true);
                gameObject.SetActive(false);
                if(LocalDB.hasForceGuide) {
                    UILoading.LoadGameLevel("LV1_01_City_Help");
                } else {
                    UILoading.LoadGameLevel(XGlobal.instance.curCfgMatch.scene);
                }

                break;
            case State.MainMenu:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.MainMenu);
                uiMainMenu.show(null);
                break;
            case State.SelectLevel:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.SelectLevel);
                BgBlurOrReset(true);
                uiSelectLevel.show(null);
                break;
            case State.AdToolPanel:
                // Resets the card animation, shows the guide only on the first level and the card
                // text only on later levels, and clears both ad flags for a fresh choice.
                adToolPanel.Find("Panel/ADcard").GetComponent<Animator>().SetInteger("State", 0);
                adToolPanel.gameObject.SetActive(true);
                adToolPanel.Find("Panel/Guide ").gameObject.SetActive(XGlobal.curBigLv == 0 && XGlobal.curSubLv == 0);
                adToolPanel.Find("Panel/ADcard/Front/Text").gameObject.SetActive(XGlobal.curBigLv > 0 || XGlobal.curSubLv > 0);
                adStarting = false;
                XGlobal.fullNitroStart = false;
                break;
        }
    }

    void leaveState(State nextState) {
        switch (curState) {
            case State.Garage:
                uiGarage.SetActive(false);
                sceneRoot.SetActive(false);
                break;
            case State.SelectMatch:
                uiSelectMatch.hide(null);
                break;
            case State.MainMenu:
                uiMainMenu.hide(null);
                break;
            case State.SelectLevel:
                uiSelectLevel.hide(null);
                break;
            case State.AdToolPanel:
                // Leaving the panel for anything but Loading clears fullNitroStart, so the choice
                // made on the card carries only into the race it was made for.
                adStarting = false;
                if (nextState != State.Loading) {
                    XGlobal.fullNitroStart = false;
                }
                adToolPanel.gameObject.SetActive(false);
                break;
        }
    }

    void SetGarageState(GarageState st, bool force = false) {
        // The previous sub-state is passed to enterGarageState so the car-list entry can pick the
        // right panel animation.
        if (curGarageState == st && !force) {
            return;
        }
        leaveGarageState();
        GarageState prevSt = curGarageState;
        curGarageState = st;
        enterGarageState(prevSt);
    }

    void leaveGarageState() {
        switch (curGarageState) {
            case GarageState.CarList:
                uiOperateMenu.SetActive(false);
                uiCarArgument.SetActive(false);
                break;
            case GarageState.Painting:
                modShopDlg.LeaveModShop();
                break;
            case GarageState.Upgrade:
                uiOperateUpgrade.SetActive(false);
                uiCarArgument.SetActive(false);
                // Upgrade and CarSale turn the drag region off and rotate the car to a fixed angle
                // on entry. Leaving them gives drag control back to the player.
                carRoot.GetComponent<DragRotate>().manualRot = false;
                carRoot.GetComponent<DragRotate>().dragRegion.gameObject.SetActive(true);
                break;
            case GarageState.Maintain:
                maintainDlg.hide(null);
                break;
            case GarageState.CarSale:
                carSaleDlg.hide(null);
                uiCarArgument.SetActive(false);
                topUiPanel.gameObject.SetActive(true);
                carRoot.GetComponent<DragRotate>().manualRot = false;
                carRoot.GetComponent<DragRotate>().dragRegion.gameObject.SetActive(true);
                break;
        }
    }

    void enterGarageState(GarageState from) {
        switch (curGarageState) {
            case GarageState.CarList:
                uiOperateMenu.SetActive(true);
                uiCarArgument.SetActive(true);
                // Coming back from Upgrade or CarSale plays the panel's move-down animation, the
                // reverse of the move-up played on entering CarSale.
                if(from == GarageState.Upgrade || from == GarageState.CarSale) {
                    if (uiCarArgument.GetComponent<Animator>() != null) {
                        uiCarArgument.GetComponent<Animator>().Play("CarArgMoveDown");
                    }
                }
                // Forces a rebuild of the displayed car. Before any car has been shown, curCarIdx
                // is -1 and the saved current car is used.
                updateCurCar(curCarIdx >= 0 ? curCarIdx : LocalDB.curCarIdx, true, false, false);
                XGlobal.instance.checkMissionProgress();
                setCamera(normalCam);
                break;
            case GarageState.Painting:
                modShopDlg.show(null);
                maintainTimerDlg.hide(null);
                break;
            case GarageState.Upgrade:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.UpgradeCar);
                uiOperateUpgrade.SetActive(true);
                uiCarArgument.SetActive(false);
                setCamera(upgradeCarCam);
                // The upgrade view shows the car at 145 degrees with dragging disabled, under the
                // upgrade camera pose.
                carRoot.GetComponent<DragRotate>().RotateToEulerAngle(145f);
                carRoot.GetComponent<DragRotate>().dragRegion.gameObject.SetActive(false);
                updateUpgradeLabs();
                maintainTimerDlg.hide(null);
                resetUpgradeAnim(UpgradeType.Acc, false);
                resetUpgradeAnim(UpgradeType.Handle, false);
                resetUpgradeAnim(UpgradeType.NosSpeed, false);
                resetUpgradeAnim(UpgradeType.TopSpeed, false);
                // updateUpgradeLabs already filled the bars with its own performance total. This
                // call recomputes them from the same stored levels, because performance -1 makes
                // updateCarProperty rebuild the figure.
                updateCarProperty(XUser.instance.GetCarData(curCarIdx));
                break;
            case GarageState.Maintain:
                maintainDlg.show(null);
                maintainTimerDlg.hide(null);
                break;
            case GarageState.CarSale:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.CarSale);
                carSaleDlg.show(null);
                topUiPanel.gameObject.SetActive(false);
                uiCarArgument.SetActive(true);
                if(uiCarArgument.GetComponent<Animator>() != null) {
                    uiCarArgument.GetComponent<Animator>().Play("CarArgMoveUp");
                }
                maintainTimerDlg.hide(null);
                setCamera(upgradeCarCam);
                carRoot.GetComponent<DragRotate>().RotateToEulerAngle(145f);
                carRoot.GetComponent<DragRotate>().dragRegion.gameObject.SetActive(false);
                break;
        }
    }

    public void setPopupState(PopupState popupSt, object data = null) {
        if (curPopupState == popupSt) {
            return;
        }

        // SetOtherInGarageUi runs before the leave step, while curPopupState still names the
        // outgoing popup, because its rules depend on both the old and the new popup.
        SetOtherInGarageUi(popupSt);

        leavePopupState();
        curPopupState = popupSt;
        enterPopupState(data);
    }

    void leavePopupState() {
        switch (curPopupState) {
            case PopupState.DriverInfo:
                driverInfo.hide(null);
                break;
            case PopupState.Mission:
                missionDlg.hide(null);
                break;
            case PopupState.None:
                break;
            case PopupState.Shop:
                // Closing the shop hands car rotation back to dragging.
                carRoot.GetComponent<DragRotate>().manualRot = false;
                shopDlg.hide(null);
                break;
            case PopupState.LoginReward:
                loginRewardDlg.hide(null);
                break;
            case PopupState.FreeCoin:
                freeCoinDlg.hide(null);
                break;
            case PopupState.BuyCarTip:
                buyCarTip.SetActive(false);
                break;
            case PopupState.CDKey:
                cdKeyDlg.hide(null);
                break;
            case PopupState.ModShop:
                // Leaving ModShop calls InitModShop on the dialog rather than hiding it.
                modShopDlg.InitModShop();
                break;
            case PopupState.EventRacing:
                eventRacingDlg.hide(null);
                break;
            case PopupState.EventRank:
                rankDlg.hide(null);
                break;
            case PopupState.EventDetail:
                eventRacingDlg.hide(null);
                break;
            case PopupState.EventReward:
                eventRacingDlg.hide(null);
                break;
        }
    }

    void enterPopupState(object data) {
        // Closing all popups re-checks the maintenance timer for the displayed car, and opening
        // any popup hides the timer.
        if (curPopupState == PopupState.None) {
            checkCarMaintainState(curCarIdx);
        } else {
            maintainTimerDlg.hide(null);
        }

        switch (curPopupState) {
            case PopupState.None:
                break;
            case PopupState.DriverInfo:
                driverInfo.show(null);
                break;
            case PopupState.Mission:
                // Missions and login rewards always open over the garage car list. The screen or
                // sub-mode is switched first, then the operate menu and stat panel are hidden.
                if (curState != State.Garage) {
                    SetState(State.Garage);
                } else if (curGarageState != GarageState.CarList) {
                    SetGarageState(GarageState.CarList, true);
                }
                uiOperateMenu.SetActive(false);
                uiCarArgument.SetActive(false);
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.Mission);
                missionDlg.show(null);
                break;
            case PopupState.Shop:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.Shop);
                shopDlg.show(null);
                // data carries the shop tab as a boxed ShopTabState. If it is null, the Diamond
                // tab opens.
                shopDlg.setShopTab(data == null ? ShopDlg.ShopTabState.Diamond : (ShopDlg.ShopTabState)data);
                break;
            case PopupState.LoginReward:
                if (curState != State.Garage) {
                    SetState(State.Garage);
                } else if (curGarageState != GarageState.CarList) {
                    SetGarageState(GarageState.CarList, true);
                }
                uiOperateMenu.SetActive(false);
                uiCarArgument.SetActive(false);
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.DailyGift);
                loginRewardDlg.show(null);
                break;
            case PopupState.FreeCoin:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.FreeCoin);
                freeCoinDlg.show(null);
                break;
            case PopupState.BuyCarTip:
                buyCarTip.SetActive(true);
                // Shows the discounted offer. The VIP-adjusted unlock price is cut to 80% and
                // rounded, matching what "GetNow" charges, and only the icon for the car's
                // currency is shown.
                float vipOff = 0;
                if(LocalDB.vipLv >= 0) {
                    vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
                }
                XGameConfigs.CarPrice price = XGameConfigs.instance.cars[LocalDB.curCarIdx].unlockPrice;
                int priceNum = Mathf.RoundToInt(price.price * (1f + vipOff));
                priceNum = Mathf.RoundToInt(priceNum * 0.8f);
                buyCarTip.transform.Find("Diamond").gameObject.SetActive(price.priceType == XGameConfigs.PriceType.Diamond);
                buyCarTip.transform.Find("Gold").gameObject.SetActive(price.priceType == XGameConfigs.PriceType.Gold);
                buyCarTip.transform.Find("Price").GetComponent<UnityEngine.UI.Text>().text = priceNum.ToString();
                break;
            case PopupState.CDKey:
                cdKeyDlg.show(null);
                break;
            case PopupState.EventRank:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.EventRank);
                showRankDlg();
                break;
            case PopupState.EventRacing:
                uiCarArgument.SetActive(false);
                uiOperateMenu.SetActive(false);
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.EventList);
                eventRacingDlg.show(null);
                eventRacingDlg.showEventList();
                setCamera(eventRacingCam);
                break;
            case PopupState.EventDetail:
                uiCarArgument.SetActive(false);
                uiOperateMenu.SetActive(false);
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.EventDetail);
                eventRacingDlg.show(null);
                eventRacingDlg.showEventDetail(XGlobal.curEventIdx);
                setCamera(eventDetailtCam);
                break;
            case PopupState.EventReward:
                XGlobal.instance.setUMPage(XGlobal.UM_PAGE.EventReward);
                eventRacingDlg.show(null);
                eventRacingDlg.showEventReward();
                break;
        }
    }

    void SetOtherInGarageUi(PopupState ps) {
        // Switching to DriverInfo from another popup first resets the view to the garage car list.
        if(curPopupState != PopupState.None && ps == PopupState.DriverInfo) {
            SetState(State.Garage, true);
            SetGarageState(GarageState.CarList, true);
        }

        // Closing ModShop leaves screen, blur and layout as they are.
        if(curPopupState == PopupState.ModShop && ps == PopupState.None) {
            return;
        }
            
        // Closing any popup other than DriverInfo removes the blur and forces the garage car list,
        // and nothing else here applies.
        if(curPopupState != PopupState.DriverInfo && ps == PopupState.None) {
            BgBlurOrReset(false);
            SetState(State.Garage, true);
            SetGarageState(GarageState.CarList, true);
            return;
        }

        // DriverInfo opens and closes without touching blur or layout.
        if (ps == PopupState.DriverInfo || (curPopupState == PopupState.DriverInfo && ps == PopupState.None)) {
            return;
        }

        // Every other popup blurs the background, except EventReward and EventDetail.
        if (ps != PopupState.EventReward && ps != PopupState.EventDetail) {
            BgBlurOrReset(true);
        }

        // The shop always opens over the garage car list, switching screen or sub-mode first if
        // needed.
        if (curState != State.Garage && ps == PopupState.Shop) {
            SetState(State.Garage, true);
            SetGarageState(GarageState.CarList, true);
        }

        if (ps == PopupState.Shop && curGarageState != GarageState.CarList) {
            SetGarageState(GarageState.CarList, true);
        }

        // Outside the car list the sub-mode keeps its own panels. In the car list, EventDetail
        // brings back the operate menu and stat panel, and other popups hide them.
        if (curGarageState != GarageState.CarList) {
            return;
        }

        if (ps == PopupState.DriverInfo) {
            return;
        }

        if (ps == PopupState.None || ps == PopupState.EventDetail) {
            BgBlurOrReset(false);

            if(uiOperateMenu.activeSelf && uiCarArgument.activeSelf) {
                return;
            }
            uiOperateMenu.SetActive(true);
            uiCarArgument.SetActive(true);
        } else {
            uiOperateMenu.SetActive(false);
            uiCarArgument.SetActive(false);
        }
    }

    void showRankDlg() {
        // rankGetting blocks a second request while one is pending. It is shared by the response
        // callback and the timeout below, and whichever runs first shows the dialog.
        if(rankGetting) {
            return;
        }

        XGameConfigs.Match match = null;
        if (XGlobal.curEventIdx < XGlobal.eventsMatchList.Count) {
            match = XGlobal.eventsMatchList[XGlobal.curEventIdx];
            if (match != null) {
                rankGetting = true;
                if (waitMask != null) {
                    waitMask.SetActive(true);
                }

                // Requests leaderboard entries 0 to 99 for the event's rank tag. The callback
                // checks for a destroyed component, using Unity's overloaded null comparison,
                // because the reply can arrive after the scene is gone. The reply is cached in
                // LocalDB before it is shown.
                IvyCloudNew.Instance.RequestLeaderBoardsData(match.newRankTag, 0, 99, (dataStr) => {
                    if(null == this || null == gameObject) {
                        return;
                    }

                    if (rankGetting) {
                        rankGetting = false;
                        if (waitMask != null) {
                            waitMask.SetActive(false);
                        }

                        LocalDB.updateCurRankData(XGlobal.RankType.Global, XGlobal.curEventIdx, match.newRankTag, dataStr, false);
                        rankDlg.setRankInfo(dataStr);
                        rankDlg.show(null);
                    }
                }, string.Empty, string.Empty, string.Empty);

                // After 5f, if no reply has come, the wait mask is removed and the last cached
                // rank data for the tag is shown instead.
                StartCoroutine(DelayInvoke.start(() => {
                    if (null == this || null == gameObject) {
                        return;
                    }

                    if (rankGetting) {
                        rankGetting = false;
                        if (waitMask != null) {
                            waitMask.SetActive(false);
                        }
                        rankDlg.setRankInfo(LocalDB.getCurRankData(XGlobal.RankType.Global, match.newRankTag));
                        rankDlg.show(null);
                    }
                }, 5f));
            }
        }
    }

    void updateCarProperty(XUser.CarData data, float performance = -1) {
        // Fills the garage bars and the upgrade bars together with the same values. The
        // acceleration bars use the inverted 27.78/acc form that init set up, while their label
        // shows the raw time.
        uiTopSpd.Value = upgradeTopSpd.Value = data.TopSpeed;
        uiTopSpd.transform.Find("Text-Num").GetComponent<UnityEngine.UI.Text>().text = data.TopSpeed + "km/h";
        uiAcc.Value = upgradeAcc.Value = 27.78f / data.Acc;
        uiAcc.transform.Find("Text-Num").GetComponent<UnityEngine.UI.Text>().text = data.Acc + "s";
        uiNosSpd.Value = upgradeNosSpd.Value = data.NosSpeed;
        uiNosSpd.transform.Find("Text-Num").GetComponent<UnityEngine.UI.Text>().text = data.NosSpeed + "km/h";
        uiHandle.Value = upgradeHandle.Value = data.Handle;
        uiHandle.transform.Find("Text-Num").GetComponent<UnityEngine.UI.Text>().text = data.Handle + "Ss";

        // A negative performance means the total is computed here: the base value plus
        // topSpeedPerLevel per top-speed level, (3 - accPerLevel) per acceleration level,
        // 3×nosSpeedPerLevel per nitro level and 6×handlePerLevel per handling level. For example,
        // a base of 100 with topSpeedPerLevel 2 at level 3 adds 6. updateUpgradeLabs uses the same
        // weights.
        if (performance < 0) {
            performance = XGlobal.instance.getCarBasePerformance(curCarIdx);
            performance += XGameConfigs.instance.topSpeedPerLevel * LocalDB.getCarTopSpeedLevel(curCarIdx);
            performance += (3f - XGameConfigs.instance.accPerLevel) * LocalDB.getCarAccLevel(curCarIdx);
            performance += 3f * XGameConfigs.instance.nosSpeedPerLevel * LocalDB.getCarNosSpeedLevel(curCarIdx);
            performance += 6f * XGameConfigs.instance.handlePerLevel * LocalDB.getCarHandleLevel(curCarIdx);
        }

        // Shown with one decimal place, for example 106.0.
        uiCarTitle.transform.Find("BG-CarValue/Text-Value").GetComponent<UnityEngine.UI.Text>().text = string.Format("{0:f1}", performance);
    }

    void ShowCarTitle(XGameConfigs.Car cfg, int carIdx) {
        uiCarTitle.transform.Find("BG-CarName/Name").GetComponent<UnityEngine.UI.Text>().text = cfg.name;
        uiCarTitle.transform.Find("BG-CarValue/Text-Range").GetComponent<UnityEngine.UI.Text>().text = "[ " + cfg.carRangeId.ToString() + " ]";

        // The event dialog gets the same name and class text so its own car title stays in step
        // with the garage.
        eventRacingDlg.showCarTitle(cfg.name, cfg.carRangeId.ToString(), carIdx);
    }

    public void updateCurCar(int idx, bool force, bool leftBtn, bool tweenMove) {
        // Unforced calls are ignored for the car already shown or while a slide runs. Forced calls
        // always rebuild the model, even for the same car.
        if (!force) {
            if (idx == curCarIdx || carTweening) {
                return;
            }
        }

        // Out-of-range indexes wrap. With 20 cars, -1 becomes 19 and 20 becomes 0. This is also
        // why ShowCarSaleDlg's -1 shows the last car.
        if (idx < 0) {
            idx = XGameConfigs.instance.cars.Count - 1;
        } else if (idx > XGameConfigs.instance.cars.Count - 1) {
            idx = 0;
        }
        var cfg = XGameConfigs.instance.cars[idx];

        var pfb = cfg.standard;
        // A fresh instance of the car's prefab is created on every call. Its projector stays off
        // until the car has settled.
        Transform newCarTrans = Tools.Instantiate(pfb, carRoot, Vector3.zero).transform;
        newCarTrans.GetComponent<CarInGarage>().resetPosion();
        newCarTrans.GetComponentInChildren<Projector>().enabled = false;
        Vector3 toPosion = newCarTrans.position;
        carTweening = false;
        if (currentCarTrans != null) {
            // Any model still left from an earlier slide is destroyed first. The current model
            // then becomes the outgoing one and is destroyed at once, unless a slide is wanted for
            // a different car.
            if (lastCarTrans != null) {
                DestroyImmediate(lastCarTrans.gameObject);
            }
            lastCarTrans = currentCarTrans;
            if (curCarIdx == idx) {
                if (lastCarTrans != null) {
                    DestroyImmediate(lastCarTrans.gameObject);
                }
            } else if (tweenMove) {
                carTweening = true;
                Vector3 fromPosion = lastCarTrans.position;
                Vector3 oldCarFromPosion = newCarTrans.position;
                // Slides are 15 units along x. With the left button, the old car moves +15 and the
                // new one starts 15 units to its left. The right button mirrors this. Both
                // completion handlers clear carTweening, and the new car's handler turns its
                // projector on.
                if (leftBtn) {
                    fromPosion.x += 15f;
                    oldCarFromPosion.x -= 15f;
                } else {
                    fromPosion.x -= 15f;
                    oldCarFromPosion.x += 15f;
                }
                newCarTrans.position = oldCarFromPosion;
                Go.to(lastCarTrans, 0.5f, new GoTweenConfig().position(fromPosion)).setOnCompleteHandler((c) => {
                    carTweening = false;
                    if (lastCarTrans != null) {
                        DestroyImmediate(lastCarTrans.gameObject);
                    }
                });
                Go.to(newCarTrans, 0.5f, new GoTweenConfig().position(toPosion)).setOnCompleteHandler((c) => {
                    carTweening = false;
                    newCarTrans.GetComponentInChildren<Projector>().enabled = true;
                });
            } else {
                if (lastCarTrans != null) {
                    DestroyImmediate(lastCarTrans.gameObject);
                }
            }
        }
        // Without a slide, the projector comes on immediately.
        newCarTrans.GetComponentInChildren<Projector>().enabled = !carTweening;

        currentCarTrans = newCarTrans;
        curCarIdx = idx;

        currentCar = currentCarTrans.GetComponent<CarInGarage>();
        ShowCarTitle(cfg, idx);

        // Saved wheel and tail choices from LocalDB overwrite the car data's fields, and the
        // colour index is copied into this scene and ModShopDlg.
        XUser.CarData data = XUser.instance.GetCarData(idx);
        initCurWheelAndTail();
        data.carWheel = curWheelsIdx;
        data.carTail = curTailsIdx;
        curColorIdx = data.carColor;
        modShopDlg.ModcarCurColorIndex = data.carColor;
        // Model
        if (data.carColor == 10) {
            currentCar.bodyRenderer.material.mainTexture = XGameConfigs.instance.cars[curCarIdx].bodyDecalTex;
            currentCar.bodyRenderer.material.color = XGameConfigs.instance.cars[curCarIdx].decalColor;
        } else if (data.carColor == 11) {
            currentCar.bodyRenderer.material.mainTexture = XGameConfigs.instance.cars[curCarIdx].bodyDecalTex2;
            currentCar.bodyRenderer.material.color = XGameConfigs.instance.cars[curCarIdx].decalColor2;
        } else {
            currentCar.bodyRenderer.material.color = data.color;
            currentCar.bodyRenderer.material.mainTexture = XGameConfigs.instance.cars[curCarIdx].bodyNormalTex;
        }
        modShopDlg.SetWheelbyIndexInGarage(data.carWheel, newCarTrans.gameObject);
        modShopDlg.SetTailbyIndexInGarage(data.carTail, newCarTrans.gameObject);

        // Unlocked cars show the operate menu list, and locked ones show the purchase panel and a
        // lock icon.
        bool carUnlocked = LocalDB.isCarUnlocked(idx, XGlobal.instance.getCarNameByIdx(idx));
        uiOperateMenu.transform.Find("MenuList").gameObject.SetActive(carUnlocked);
        uiOperateMenu.transform.Find("CarLocked").gameObject.SetActive(!carUnlocked);
        uiOperateMenu.transform.Find("Others/Icon-Lock").gameObject.SetActive(!carUnlocked);

        updateCarProperty(data);
        updateCurCarPage(idx);
        // Showing an unlocked car makes it the saved current car and marks its shown colour, wheel
        // and tail as unlocked, so the defaults count as owned.
        if (carUnlocked) {
            LocalDB.updateCurCarIdx(idx);
            var color = data.carColor;
            if (!LocalDB.isCarStateUnlocked(idx, color, LocalDB.UpStateCar.COLOR)) {
                LocalDB.updateCarStateUnlocked(idx, color, true, LocalDB.UpStateCar.COLOR);
            }
            
            if(!LocalDB.isCarStateUnlocked(idx, data.carWheel, LocalDB.UpStateCar.WHEEL)) {
                LocalDB.updateCarStateUnlocked(idx, data.carWheel, true, LocalDB.UpStateCar.WHEEL);
            }
            
            if(!LocalDB.isCarStateUnlocked(idx, data.carTail, LocalDB.UpStateCar.TAIL)) {
                LocalDB.updateCarStateUnlocked(idx, data.carTail, true, LocalDB.UpStateCar.TAIL);
            }
        } else {
            // For locked cars, only the button for the price's currency is shown. Gold and diamond
            // prices get the VIP factor, and daily-gift cars show their own button without a
            // price.
            float vipOff = 0;
            if(LocalDB.vipLv >= 0) {
                vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
            }
            XGameConfigs.CarPrice carPrice = XGameConfigs.instance.cars[idx].unlockPrice;
            uiOperateMenu.transform.Find("CarLocked/Btn-BuyGold").gameObject.SetActive(carPrice.priceType == XGameConfigs.PriceType.Gold);
            uiOperateMenu.transform.Find("CarLocked/Btn-BuyDiamond").gameObject.SetActive(carPrice.priceType == XGameConfigs.PriceType.Diamond);
            uiOperateMenu.transform.Find("CarLocked/Btn-DailyCar").gameObject.SetActive(carPrice.priceType == XGameConfigs.PriceType.DailyGift);
            
            if (carPrice.priceType == XGameConfigs.PriceType.Gold) {
                uiOperateMenu.transform.Find("CarLocked/Btn-BuyGold/Text").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(carPrice.price * (1f + vipOff)).ToString();
            } else if (carPrice.priceType == XGameConfigs.PriceType.Diamond) {
                uiOperateMenu.transform.Find("CarLocked/Btn-BuyDiamond/Text").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(carPrice.price * (1f + vipOff)).ToString();
            }
        }

        checkCarMaintainState(idx);

        eventBtn.gameObject.SetActive(LocalDB.isCarUnlocked(idx, XGlobal.instance.getCarNameByIdx(idx)));
        eventBtn.interactable = LocalDB.eventSyncSuccess;
        // The maintain badge appears from a reduced-maintain count of 50. Racing and the
        // "NeedsMaintain" marker only react at 100.
        uiOperateMenu.transform.Find("MenuList/Btn-Maintain/New").gameObject.SetActive(LocalDB.getCarReducedMaintainNum(idx) >= 50);
        uiOperateMenu.transform.Find("MenuList/Btn-Upgrade/New").gameObject.SetActive(!XGlobal.instance.isCarUpgradeFull(idx));
    }

    void updateCurCarPage(int idx) {
        // Only runs when a page exists for idx. With no pages built, nothing changes.
        if(null != carPageList && carPageList.Count > idx) {
            for(int i = 0, count = carPageList.Count; i < count; i++) {
                carPageList[i].Find("Check").gameObject.SetActive(i == idx);
            }
        }
    }

    void checkCarMaintainState(int carIdx) {
		// Event popups always hide the maintenance timer, whatever the car's state.
		if(curPopupState == PopupState.EventRacing || curPopupState == PopupState.EventDetail || curPopupState == PopupState.EventReward || curPopupState == PopupState.EventRank) {
			maintainTimerDlg.hide(null);
			return;
		}

        // A running maintenance timer hides the "needs maintenance" marker. Otherwise the marker
        // shows once the reduced-maintain count reaches 100.
        if (LocalDB.getCarStartMaintainTime(carIdx) > 0) {
            maintainTimerDlg.show(null);
            uiOperateMenu.transform.Find("NeedsMaintain").gameObject.SetActive(false);
        } else {
            maintainTimerDlg.hide(null);
            bool needMaintain = LocalDB.getCarReducedMaintainNum(carIdx) >= 100;
            uiOperateMenu.transform.Find("NeedsMaintain").gameObject.SetActive(needMaintain);
        }
    }

    public static int getColorIdx(Color color) {
        int idx = -1;
        // Finds the first palette colour whose red, green and blue each differ by less than 0.02,
        // ignoring alpha. For example, 0.50 against 0.51 matches. It returns -1 when none match.
        for (int i = 0, count = XGlobal.instance.carColors.Length; i < count; i++) {
            Color it = XGlobal.instance.carColors[i];
            if(Mathf.Abs(color.r - it.r) < 0.02f && Mathf.Abs(color.g - it.g) < 0.02f && Mathf.Abs(color.b - it.b) < 0.02f) {
                idx = i;
                break;
            }
        }

        return idx;
    }

    public void updateNums() {
        goldNum.text = LocalDB.gold.ToString();
        diamondNum.text = LocalDB.diamond.ToString();
        // VIP is shown one higher than the stored level, so no VIP (-1) shows "0" and level 0
        // shows "1".
        vipNum.text = (LocalDB.vipLv + 1).ToString();
    }

    #region mediator
    public void handleMsg(MsgFacade.MsgType msgId, object body, System.Action action) {
        switch (msgId) {
            case MsgFacade.MsgType.ShowMainMenu:
                SetState(State.MainMenu);
                break;
            case MsgFacade.MsgType.ShowSelectLevel:
                SetState(State.SelectLevel);
                break;
            case MsgFacade.MsgType.ShowSelectMatch:
                SetState(State.SelectMatch);
                break;
            case MsgFacade.MsgType.ShowGarage:
                // body is an optional boxed bool that forces the garage screen to be re-entered.
                // The car list is always forced.
                SetState(State.Garage, body != null ? ((bool)body) : false);
                SetGarageState(GarageState.CarList, true);
                break;
            case MsgFacade.MsgType.UpdateNums:
                updateNums();
                break;
            case MsgFacade.MsgType.UpdateCurCar:
                updateCurCar(curCarIdx, true, false, false);
                break;
            case MsgFacade.MsgType.PaySuccess:
                // PaySuccess and PayFailed carry the billing id as a boxed int.
                paySuccess((int)body);
                break;
            case MsgFacade.MsgType.PayFailed:
                payFailed((int)body);
                break;
            case MsgFacade.MsgType.ShowLoginRewardDlg:
                setPopupState(PopupState.LoginReward);
                break;
            case MsgFacade.MsgType.HideLoginRewardDlg:
                setPopupState(PopupState.None);
                break;
            case MsgFacade.MsgType.ShowShopDlg:
                // The shop cannot open over the car sale view, so that view goes back to the car
                // list first. A non-null body is a boxed int cast to the shop tab.
                if(curGarageState == GarageState.CarSale) {
                    SetGarageState(GarageState.CarList);
                }

                if (body == null) {
                    setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Diamond);
                } else {
                    setPopupState(PopupState.Shop, (ShopDlg.ShopTabState)((int)body));
                }
                break;
            case MsgFacade.MsgType.ShowFreeCoinDlg:
                setPopupState(PopupState.FreeCoin);
                break;
            case MsgFacade.MsgType.HideFreeCoinDlg:
                setPopupState(PopupState.None);
                break;
            case MsgFacade.MsgType.ShowBuyCarTip:
                setPopupState(PopupState.BuyCarTip);
                break;
            case MsgFacade.MsgType.ShowGuideScene:
                // Starts the guide race. Its car is applied only when needCarIdx is above 0, so an
                // index of 0 or below keeps the current car.
                XGlobal.instance.curCfgMatch = XGlobal.instance.guideMatch;
                int carIdx = XGlobal.instance.guideMatch.needCarIdx;
                if (carIdx > 0) {
                    LocalDB.updateCurCarIdx(carIdx);
                }

                RiseSdk.Instance.UM_startLevel("level-0");
                SetState(State.Loading);
                break;
            case MsgFacade.MsgType.ShowSettingDlg:
                setting.show(null);
                break;
            case MsgFacade.MsgType.ShowRankDlg:
                if(XGlobal.canGetRank) {
                    setPopupState(PopupState.EventRank);
                }
                break;
            case MsgFacade.MsgType.ShowChangeNameDlg:
                changeNameDlg.show(null);
                break;
            case MsgFacade.MsgType.GetFreeRepairSuccess:
                maintainTimerDlg.repairComplete((int)body);
                maintainDlg.repairComplete((int)body);
                break;
            case MsgFacade.MsgType.ShowNoticeDlg:
                noticeDlg.show(null);
                noticeDlg.setNoticeData((string)body);
                break;
            case MsgFacade.MsgType.UpdateNewMissionRewardTip:
                transform.Find("TOP/BG/BG-Bottom/BtnMission/New").gameObject.SetActive(XGlobal.missionRewardNoGettedCount > 0);
                missionDlg.updateNewRewardState();
                break;
            case MsgFacade.MsgType.HideCDKeyDlg:
                setPopupState(PopupState.None);
                break;
            case MsgFacade.MsgType.MissionDlgScrollToReward:
                missionDlg.scrollToRewardItem();
                break;
            case MsgFacade.MsgType.ShowActiveSaleDlg:
                activeSaleDlg.show(action);
                break;
            case MsgFacade.MsgType.ShowCarSaleDlg:
                int theCarIdx = 0;
                // Chooses the car the sale view shows. LastLevel uses the sale car of the current
                // level group, SelectMatch passes -1 (which updateCurCar wraps to the last car)
                // and TestDrive uses the match's required car. The car is shown before entering
                // CarSale.
                switch ((CarSaleDlg.CarSaleFrom)(int)body) {
                    case CarSaleDlg.CarSaleFrom.LastLevel:
                        theCarIdx = XGlobal.instance.getCarIdxByName(XGameConfigs.instance.matchLevels[XGlobal.curBigLv].saleCarName);
                        break;
                    case CarSaleDlg.CarSaleFrom.SelectMatch:
                        theCarIdx = -1;
                        break;
                    case CarSaleDlg.CarSaleFrom.TestDrive:
                        theCarIdx = XGlobal.instance.curCfgMatch.needCarIdx;
                        break;
                }
                updateCurCar(theCarIdx, true, false, false);
                SetGarageState(GarageState.CarSale);
                carSaleDlg.updateContent((CarSaleDlg.CarSaleFrom)(int)body, theCarIdx);
                break;
            case MsgFacade.MsgType.GetFreeMoneySuccess:
                freeCoinDlg.getFreeMoneySuccess();
                break;
            case MsgFacade.MsgType.OnBack:
                OnBack();
                break;
            case MsgFacade.MsgType.GetFreeColorSuccess:
                if (curGarageState == GarageState.Painting) {
                    // Free unlocks are recorded only while the mod shop view is open. The wheel
                    // and tail cases below read the same colour fields for car and index.
                    LocalDB.updateCarStateUnlocked(XGlobal.curFreeColorCarIdx, XGlobal.curFreeColorIdx, true, LocalDB.UpStateCar.COLOR);
                    modShopDlg.onPaintColor();
                }
                break;
            case MsgFacade.MsgType.GetFreeWheelSuccess:
                if (curGarageState == GarageState.Painting) {
                    LocalDB.updateCarStateUnlocked(XGlobal.curFreeColorCarIdx, XGlobal.curFreeColorIdx, true, LocalDB.UpStateCar.WHEEL);
                    modShopDlg.onFixWheelFree();
                }
                break;
            case MsgFacade.MsgType.GetFreeTailSuccess:
                if (curGarageState == GarageState.Painting) {
                    LocalDB.updateCarStateUnlocked(XGlobal.curFreeColorCarIdx, XGlobal.curFreeColorIdx, true, LocalDB.UpStateCar.TAIL); 
                    modShopDlg.onFixTailFree();
                }
                break;
            case MsgFacade.MsgType.GetFreeTrialCarSuccess:
                // A free trial granted here starts the race at once through OnRaceNow, which
                // accepts the trial car for campaign races.
                if (XGlobal.curFreeTrialCarIdx >= 0) {
                    OnRaceNow();
                }
                break;
            case MsgFacade.MsgType.GetExtraDataSuccess:
                if(null != promotionRawImg) {
                    // The promotion image is shown only when a promotion URL exists. The image is
                    // downloaded at 128×128 only while in the garage, which is why entering the
                    // garage re-sends this message.
                    promotionRawImg.gameObject.SetActive(LocalDB.promotionUrl.Length > 0);
                }
                if (curState == State.Garage) {
                    AsyncImageDownload.Instance.downloadImage(LocalDB.promotionImgUrl, (filePath, texture) => {
                        if(null != texture && null != promotionRawImg) {
                            promotionRawImg.texture = texture;
                        }
                    }, 128, 128);
                }
                break;
            case MsgFacade.MsgType.ShowAdToolPanel:
                SetState(State.AdToolPanel);
                break;
			case MsgFacade.MsgType.ShowWaitMask:
				waitMask.SetActive(true);
				break;
			case MsgFacade.MsgType.HideWaitMask:
				waitMask.SetActive(false);
				break;
            case MsgFacade.MsgType.SyncServerSuccess:
                syncServerSuccess();
                break;
            case MsgFacade.MsgType.ShowEventRacingDlg:
                setPopupState(PopupState.EventRacing, body);
                break;
            case MsgFacade.MsgType.ShowEventDetailDlg:
                setPopupState(PopupState.EventDetail, body);
                break;
            case MsgFacade.MsgType.ShowEventRewardDlg:
                // Event rewards are shown only over the garage and ignored on other screens.
                if(curState == State.Garage) {
                    setPopupState(PopupState.EventReward, body);
                }
                break;
        }
    }
    #endregion mediator

    void syncServerSuccess() {
        // Applies the same rule as Start: clickable only after event sync, with the "Network"
        // marker shown while sync is missing.
        if(null != eventBtn) {
            eventBtn.interactable = LocalDB.eventSyncSuccess;
            eventBtn.transform.Find("Network").gameObject.SetActive(!LocalDB.eventSyncSuccess);
        }
    }

    void doBuy(XGameConfigs.PriceType priceType, int price, System.Action buySuccess, System.Action buyFailed = null) {
        // Only gold and diamond prices can succeed. Any other price type fails without opening the
        // shop. Short funds open the shop on its Diamond tab before buyFailed runs. For example,
        // 500 gold against a price of 800 opens the shop.
        bool canBuy = false;

        if (priceType == XGameConfigs.PriceType.Gold) {
            if(LocalDB.gold >= price) {
                canBuy = true;
                // The currency is deducted and the labels refreshed before buySuccess runs, so
                // callbacks already see the new balance.
                LocalDB.updateGold(-price);
                updateNums();
            } else {
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Diamond);
            }
        } else if (priceType == XGameConfigs.PriceType.Diamond) {
            if(LocalDB.diamond >= price) {
                canBuy = true;
                LocalDB.updateDiamond(-price);
                updateNums();
            } else {
                setPopupState(PopupState.Shop, ShopDlg.ShopTabState.Diamond);
            }
        }

        if (canBuy) {
            if(null != buySuccess) {
                buySuccess();
            }
        } else {
            if(null != buyFailed) {
                buyFailed();
            }
        }
    }

    /// <summary>
    /// Set while a leaderboard request is pending in showRankDlg.
    /// </summary>
    bool rankGetting = false;
    /// <summary>
    /// Rebuilds the four upgrade rows from saved levels. Each row shows level + 1 and either "Max"
    /// with no price icon or the VIP-adjusted price of the next step with before and after values.
    /// Meanwhile carPer gathers the performance total with the same weights as updateCarProperty.
    /// </summary>
    void updateUpgradeLabs() {
        float vipOff = 0;
        if(LocalDB.vipLv >= 0) {
            vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }

        Transform tran = uiOperateUpgrade.transform;
        int idx = LocalDB.getCarTopSpeedLevel(curCarIdx);
        int maxLevel = XGameConfigs.instance.cars[curCarIdx].upgradePrices.Length;
        bool isMaxLv = idx >= maxLevel;
        bool isFullLv = true;
        float before = 0;
        float after = 0;
        float carPer = XGlobal.instance.getCarBasePerformance(curCarIdx);

        carPer += XGameConfigs.instance.topSpeedPerLevel * idx;
        tran.Find("UpgradeList/Btn-TopSpeed/Lab-Level").GetComponent<UnityEngine.UI.Text>().text = (idx + 1).ToString();
        XGameConfigs.PriceType priceType = XGameConfigs.PriceType.Gold;
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-TopSpeed/Lab- After").GetComponent<UnityEngine.UI.Text>().text = "Max";
        } else {
            isFullLv = false;
            priceType = XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].priceType;
            if (priceType == XGameConfigs.PriceType.Gold) {
                tran.Find("UpgradeList/Btn-TopSpeed/Icon-Gold/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].topSpeed * (1f + vipOff)).ToString();
            } else if (priceType == XGameConfigs.PriceType.Diamond) {
                tran.Find("UpgradeList/Btn-TopSpeed/Icon-Diamond/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].topSpeed * (1f + vipOff)).ToString();
            }
            // Before and after are the base stat plus the per-level step times the level. For
            // example, a base top speed of 200 with a step of 5 at level 2 shows 210 before and
            // 215 after.
            before = (XGameConfigs.instance.cars[curCarIdx].topSpeed + idx * XGameConfigs.instance.topSpeedPerLevel);
            tran.Find("UpgradeList/Btn-TopSpeed/Icon-Gold").gameObject.SetActive(priceType == XGameConfigs.PriceType.Gold);
            tran.Find("UpgradeList/Btn-TopSpeed/Icon-Diamond").gameObject.SetActive(priceType == XGameConfigs.PriceType.Diamond);
            after = (XGameConfigs.instance.cars[curCarIdx].topSpeed + (idx + 1) * XGameConfigs.instance.topSpeedPerLevel);
            tran.Find("UpgradeList/Btn-TopSpeed/Max/Lab-Before").GetComponent<UnityEngine.UI.Text>().text = before.ToString();
            tran.Find("UpgradeList/Btn-TopSpeed/Lab- After").GetComponent<UnityEngine.UI.Text>().text = after.ToString();
        }
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-TopSpeed/Icon-Gold").gameObject.SetActive(false);
            tran.Find("UpgradeList/Btn-TopSpeed/Icon-Diamond").gameObject.SetActive(false);
        }
        tran.Find("UpgradeList/Btn-TopSpeed/Max").gameObject.SetActive(!isMaxLv);

        idx = LocalDB.getCarAccLevel(curCarIdx);
        carPer += (3f - XGameConfigs.instance.accPerLevel) * idx;
        tran.Find("UpgradeList/Btn-Acc/Lab-Level").GetComponent<UnityEngine.UI.Text>().text = (idx + 1).ToString();
        isMaxLv = idx >= maxLevel;
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-Acc/Lab- After").GetComponent<UnityEngine.UI.Text>().text = "Max";
        } else {
            isFullLv = false;
            priceType = XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].priceType;
            if (priceType == XGameConfigs.PriceType.Gold) {
                tran.Find("UpgradeList/Btn-Acc/Icon-Gold/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].acc * (1f + vipOff)).ToString();
            } else if (priceType == XGameConfigs.PriceType.Diamond) {
                tran.Find("UpgradeList/Btn-Acc/Icon-Diamond/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].acc * (1f + vipOff)).ToString();
            }
            tran.Find("UpgradeList/Btn-Acc/Icon-Gold").gameObject.SetActive(priceType == XGameConfigs.PriceType.Gold);
            tran.Find("UpgradeList/Btn-Acc/Icon-Diamond").gameObject.SetActive(priceType == XGameConfigs.PriceType.Diamond);
            before = (XGameConfigs.instance.cars[curCarIdx].acc + idx * XGameConfigs.instance.accPerLevel);
            after = (XGameConfigs.instance.cars[curCarIdx].acc + (idx + 1) * XGameConfigs.instance.accPerLevel);
            tran.Find("UpgradeList/Btn-Acc/Max/Lab-Before").GetComponent<UnityEngine.UI.Text>().text = before.ToString();
            tran.Find("UpgradeList/Btn-Acc/Lab- After").GetComponent<UnityEngine.UI.Text>().text = after.ToString();
        }
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-Acc/Icon-Gold").gameObject.SetActive(false);
            tran.Find("UpgradeList/Btn-Acc/Icon-Diamond").gameObject.SetActive(false);
        }
        tran.Find("UpgradeList/Btn-Acc/Max").gameObject.SetActive(!isMaxLv);

        idx = LocalDB.getCarNosSpeedLevel(curCarIdx);
        carPer += 3f * XGameConfigs.instance.nosSpeedPerLevel * idx;
        tran.Find("UpgradeList/Btn-NosSpeed/Lab-Level").GetComponent<UnityEngine.UI.Text>().text = (idx + 1).ToString();
        isMaxLv = idx >= maxLevel;
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-NosSpeed/Lab- After").GetComponent<UnityEngine.UI.Text>().text = "Max";
        } else {
            isFullLv = false;
            priceType = XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].priceType;
            if (priceType == XGameConfigs.PriceType.Gold) {
                tran.Find("UpgradeList/Btn-NosSpeed/Icon-Gold/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].nosSpeed * (1f + vipOff)).ToString();
            } else if (priceType == XGameConfigs.PriceType.Diamond) {
                tran.Find("UpgradeList/Btn-NosSpeed/Icon-Diamond/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].nosSpeed * (1f + vipOff)).ToString();
            }
            tran.Find("UpgradeList/Btn-NosSpeed/Icon-Gold").gameObject.SetActive(priceType == XGameConfigs.PriceType.Gold);
            tran.Find("UpgradeList/Btn-NosSpeed/Icon-Diamond").gameObject.SetActive(priceType == XGameConfigs.PriceType.Diamond);
            before = (XGameConfigs.instance.cars[curCarIdx].nosSpeed + idx * XGameConfigs.instance.nosSpeedPerLevel);
            after = (XGameConfigs.instance.cars[curCarIdx].nosSpeed + (idx + 1) * XGameConfigs.instance.nosSpeedPerLevel);
            tran.Find("UpgradeList/Btn-NosSpeed/Max/Lab-Before").GetComponent<UnityEngine.UI.Text>().text = before.ToString();
            tran.Find("UpgradeList/Btn-NosSpeed/Lab- After").GetComponent<UnityEngine.UI.Text>().text = after.ToString();
        }
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-NosSpeed/Icon-Gold").gameObject.SetActive(false);
            tran.Find("UpgradeList/Btn-NosSpeed/Icon-Diamond").gameObject.SetActive(false);
        }
        tran.Find("UpgradeList/Btn-NosSpeed/Max").gameObject.SetActive(!isMaxLv);

        idx = LocalDB.getCarHandleLevel(curCarIdx);
        carPer += 6f * XGameConfigs.instance.handlePerLevel * idx;
        tran.Find("UpgradeList/Btn-Handle/Lab-Level").GetComponent<UnityEngine.UI.Text>().text = (idx + 1).ToString();
        isMaxLv = idx >= maxLevel;
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-Handle/Lab- After").GetComponent<UnityEngine.UI.Text>().text = "Max";
        } else {
            isFullLv = false;
            priceType = XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].priceType;
            if (priceType == XGameConfigs.PriceType.Gold) {
                tran.Find("UpgradeList/Btn-Handle/Icon-Gold/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].handle * (1f + vipOff)).ToString();
            } else if (priceType == XGameConfigs.PriceType.Diamond) {
                tran.Find("UpgradeList/Btn-Handle/Icon-Diamond/Lab-Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].upgradePrices[idx].handle * (1f + vipOff)).ToString();
            }
            tran.Find("UpgradeList/Btn-Handle/Icon-Gold").gameObject.SetActive(priceType == XGameConfigs.PriceType.Gold);
            tran.Find("UpgradeList/Btn-Handle/Icon-Diamond").gameObject.SetActive(priceType == XGameConfigs.PriceType.Diamond);
            before = (XGameConfigs.instance.cars[curCarIdx].handle + idx * XGameConfigs.instance.handlePerLevel);
            after = (XGameConfigs.instance.cars[curCarIdx].handle + (idx + 1) * XGameConfigs.instance.handlePerLevel);
            tran.Find("UpgradeList/Btn-Handle/Max/Lab-Before").GetComponent<UnityEngine.UI.Text>().text = before.ToString();
            tran.Find("UpgradeList/Btn-Handle/Lab- After").GetComponent<UnityEngine.UI.Text>().text = after.ToString();
        }
        if (isMaxLv) {
            tran.Find("UpgradeList/Btn-Handle/Icon-Gold").gameObject.SetActive(false);
            tran.Find("UpgradeList/Btn-Handle/Icon-Diamond").gameObject.SetActive(false);
        }
        tran.Find("UpgradeList/Btn-Handle/Max").gameObject.SetActive(!isMaxLv);

        // isFullLv stays true only if all four stats are at the cap. The full flag is then stored
        // for the saved current car, and otherwise the full-upgrade price is shown.
        if(isFullLv) {
            if(!LocalDB.isCarFullLv(LocalDB.curCarIdx)) {
                LocalDB.updateCarFullLv(LocalDB.curCarIdx, true);
            }
        } else {
            tran.Find("Icon/Price").GetComponent<UnityEngine.UI.Text>().text = Mathf.RoundToInt(XGameConfigs.instance.cars[curCarIdx].fullUpgradePrice.price * (1f + vipOff)).ToString();
        }

        tran.Find("Btn-FullUpgrade").gameObject.SetActive(!isFullLv);
        tran.Find("Icon").gameObject.SetActive(!isFullLv);

        // The car data recomputes its stats from the new levels before the bars are filled with
        // them and with carPer.
        XUser.CarData data = XUser.instance.GetCarData(curCarIdx);
        data.updateCarProperty();
        updateCarProperty(data, carPer);
    }

    void resetUpgradeAnim(UpgradeType type, bool show) {
        GameObject upgradeEffect = null;
        switch (type) {
            case UpgradeType.TopSpeed:
                upgradeEffect = uiOperateUpgrade.transform.Find("UpgradeList/Btn-TopSpeed/upgrade").gameObject;
                break;
            case UpgradeType.Acc:
                upgradeEffect = uiOperateUpgrade.transform.Find("UpgradeList/Btn-Acc/upgrade").gameObject;
                break;
            case UpgradeType.NosSpeed:
                upgradeEffect = uiOperateUpgrade.transform.Find("UpgradeList/Btn-NosSpeed/upgrade").gameObject;
                break;
            case UpgradeType.Handle:
                upgradeEffect = uiOperateUpgrade.transform.Find("UpgradeList/Btn-Handle/upgrade").gameObject;
                break;
        }

        // Earlier runs on the effect are dropped first. Showing turns the object off and on again
        // so its effect restarts, and the completion handler hides it after 1.0f. Passing false
        // just hides it.
        Go.killAllTweensWithTarget(upgradeEffect);
        if (show) {
            upgradeEffect.SetActive(false);
            upgradeEffect.SetActive(true);
            Go.to(upgradeEffect, 1.0f, new GoTweenConfig()).setOnCompleteHandler((c) => {
                upgradeEffect.SetActive(false);
            });
        } else {
            upgradeEffect.SetActive(false);
        }
    }

    void showCarEffect() {
        // The unlock effect is spawned under carRoot at its origin with unit scale. Nothing
        // happens if no effect is assigned.
        if(null != carUnlockEffect) {
            Tools.Instantiate(carUnlockEffect, carRoot, Vector3.zero, Quaternion.identity, Vector3.one);
        }
    }

    void setCamera(GarageCameraSet camSet) {
        // A null set leaves the camera where it is. Otherwise earlier camera moves on the
        // transform are dropped, then position and rotation are each given 0.2f toward the set's
        // values.
        if (camSet != null) {
            Go.killAllTweensWithTarget(Maincam.transform);
            Go.to(Maincam.transform, 0.2f, new GoTweenConfig().localPosition(camSet.localPos));
            Go.to(Maincam.transform, 0.2f, new GoTweenConfig().localRotation(Quaternion.Euler(camSet.localAngle)));
        }
    }

    void initCurWheelAndTail() {
        // A stored -1 means no choice was saved, so the first wheel and tail (index 0) are used.
        // The results are also written to ModShopDlg.
        curWheelsIdx = LocalDB.getCarCurState(curCarIdx, LocalDB.UpStateCar.WHEEL);
        if (curWheelsIdx == -1) {
            curWheelsIdx = 0;
        }

        curTailsIdx = LocalDB.getCarCurState(curCarIdx, LocalDB.UpStateCar.TAIL);
        if (curTailsIdx == -1) {
            curTailsIdx = 0;
        }

        modShopDlg.ModcarCurWheelIndex = curWheelsIdx;
        modShopDlg.ModcarCurTailIndex = curTailsIdx;
    }


    void BgBlurOrReset(bool blur) {
        // Removing the blur takes effect immediately. Adding it is staged: the raycaster goes off,
        // the camera blur comes on, BlurBG appears at 0.05f, the camera blur goes off at 0.2f and
        // the raycaster comes back at 0.35f. OnBack is ignored during that window.
        if(!blur) {
            Maincam.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled = false;
            BlurBG.SetActive(false);
        } else {
            GetComponent<GraphicRaycaster>().enabled = false;
            Maincam.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled = true;
            StartCoroutine(DelayInvoke.start(() => {
                BlurBG.SetActive(true);
            }, 0.05f));
            StartCoroutine(DelayInvoke.start(() => {
                Maincam.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled = false;
            }, 0.2f));
            StartCoroutine(DelayInvoke.start(() => {
                GetComponent<GraphicRaycaster>().enabled = true;
            }, 0.35f));
        }
    }

    void paySuccess(int billingId) {
        // Billing ids 1 to 6 each add a fixed number of diamonds and report a matching Gold bonus
        // figure. Only the report mentions gold, and no gold is credited here.
        switch (billingId) {
            case 1:
                RiseSdk.Instance.UM_bonus("Gold", 10000, 1, 1);
                LocalDB.updateDiamond(20);
                break;
            case 4:
                RiseSdk.Instance.UM_bonus("Gold", 150000, 1, 1);
                LocalDB.updateDiamond(300);
                break;
            case 6:
                RiseSdk.Instance.UM_bonus("Gold", 1000000, 1, 1);
                LocalDB.updateDiamond(2000);
                break;
            case 2:
                RiseSdk.Instance.UM_bonus("Gold", 30000, 1, 1);
                LocalDB.updateDiamond(60);
                break;
            case 5:
                RiseSdk.Instance.UM_bonus("Gold", 325000, 1, 1);
                LocalDB.updateDiamond(650);
                break;
            case 3:
                RiseSdk.Instance.UM_bonus("Gold", 70000, 1, 1);
                LocalDB.updateDiamond(140);
                break;
            case 77:
            case 88:
                // Ids 77 and 88 raise VIP by one level and then add the extraGetDiamond of the new
                // level's entry.
                LocalDB.updateVipLevel(LocalDB.vipLv + 1);
                LocalDB.updateDiamond(XGlobal.instance.vipSet[LocalDB.vipLv].extraGetDiamond);
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);

                if (null != shopDlg) {
                    shopDlg.buyVipSuccess();
                }

                break;
            case 7:
                // Ids 7 to 10 unlock gift cars by name only (index -1), refresh the shop's gift
                // state and show the first gift car after 0.2f.
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift1Name, true);
                shopDlg.checkCarGiftState();
                DelayInvoke.delayDo(() => {
                    updateCurCar(XGlobal.instance.getCarIdxByName(XGlobal.XReadOnly.CarGift1Name), true, false, false);
                }, 0.2f);
                break;
            case 8:
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift2Name[0], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift2Name[1], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift2Name[2], true);
                shopDlg.checkCarGiftState();
                DelayInvoke.delayDo(() => {
                    updateCurCar(XGlobal.instance.getCarIdxByName(XGlobal.XReadOnly.CarGift2Name[0]), true, false, false);
                }, 0.2f);
                break;
            case 9:
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift3Name[0], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift3Name[1], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift3Name[2], true);
                shopDlg.checkCarGiftState();
                DelayInvoke.delayDo(() => {
                    updateCurCar(XGlobal.instance.getCarIdxByName(XGlobal.XReadOnly.CarGift3Name[0]), true, false, false);
                }, 0.2f);
                break;
            case 10:
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift4Name[0], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift4Name[1], true);
                LocalDB.updateCarUnlocked(-1, XGlobal.XReadOnly.CarGift4Name[2], true);
                shopDlg.checkCarGiftState();
                DelayInvoke.delayDo(() => {
                    updateCurCar(XGlobal.instance.getCarIdxByName(XGlobal.XReadOnly.CarGift4Name[0]), true, false, false);
                }, 0.2f);
                break;
        }

        // Every non-negative id, including ids not listed above, sets the free-ad flag. The banner
        // is closed when the flag reads as set.
        if (billingId >= 0) {
            LocalDB.updateFreeAd(true);
            if (LocalDB.hasFreeAd) {
                RiseSdk.Instance.CloseBanner();
            }
        }
        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        RiseSdk.Instance.TrackEvent("SuccessBilling", "BillingId", billingId.ToString(), 0);
        RiseSdk.Instance.UM_onEvent("DoBilling_" + billingId, "Success");
        RiseSdk.Instance.Toast("Pay Success");
    }

    void payFailed(int billingId) {
        // After 0.2f, diamonds above the amount recorded before billing are tracked as abnormal
        // together with the difference. Otherwise a plain failure is tracked, and a toast is shown
        // in both cases.
        DelayInvoke.delayDo(() => {
            if (LocalDB.diamond > XGlobal.beforeBillingDiamond) {
                RiseSdk.Instance.TrackEvent("FailedBilling", "BillingId_" + billingId + "_DiamondAbnormal", (LocalDB.diamond - XGlobal.beforeBillingDiamond).ToString(), 0);
                RiseSdk.Instance.UM_onEvent("DoBilling_" + billingId, "Abnormal");
            } else {
                RiseSdk.Instance.TrackEvent("FailedBilling", "BillingId", billingId.ToString(), 0);
                RiseSdk.Instance.UM_onEvent("DoBilling_" + billingId, "Failed");
            }

            RiseSdk.Instance.Toast("Pay Failed");
        }, 0.2f);
    }
}
