/*
 * Builds the garage screen as a tree of named GameObjects under one canvas, wires the
 * GarageScene's fields to them, then drives it from text lines and prints what is visible after
 * each line. Every object is made through node, so two paths sharing a prefix share their parent
 * objects. run routes each line to pickMatch, pickEvent, callHandler or sendMsg. Buttons are found
 * by name through findButton, and handlers are invoked by reflection on the garage or on the
 * dialog that holds the button. After each line, Engine.Run(1f) advances the engine and
 * printScreen writes the visible panels, texts, bars and car.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host's part for the garage: builds the garage scene as Unity loads it, feeds it the user's lines and prints the screen.
public static class GarageExample {
    /// <summary>
    /// Stat names in upgrade-row order; index i here matches "onUpgradeCar i" in handlerButtons,
    /// e.g. Btn-NosSpeed is index 2.
    /// </summary>
    static readonly string[] stats = {"TopSpeed", "Acc", "NosSpeed", "Handle"};

    /// <summary>
    /// Walks path one '/'-separated segment at a time, finding each child by exact name or creating
    /// it under the current transform, so "TOP/Gold" then "TOP/Diamond" yields one TOP with two
    /// children. SetParent with false keeps the new child's local values.
    /// </summary>
    static GameObject node(Transform parent, string path, bool active = true) {
        Transform t = parent;
        foreach (string name in path.Split('/')) {
            Transform next = t.Find(name);
            if (next == null) {
                next = new GameObject(name).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        // Only the last object's active flag is set, and it is set even when the object already
        // existed. Parents created along the way start active and are never changed here.
        t.gameObject.SetActive(active);
        return t.gameObject;
    }

    /// <summary>
    /// The node is always left active; printScreen lists the Text only once something gives it a
    /// non-empty text.
    /// </summary>
    static Text text(Transform parent, string path) {
        return node(parent, path).AddComponent<Text>();
    }

    /// <summary>
    /// The root is created hidden and its label Texts are added first, so the BaseDlg subclass is
    /// added last to an inactive object that already holds its labels.
    /// </summary>
    static T dlg<T>(Transform canvas, string name, params string[] texts) where T : BaseDlg {
        GameObject go = node(canvas, name, false);
        foreach (string t in texts) {
            text(go.transform, t);
        }
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A bar is a node with a Fill child and, with withNum, a Text-Num label. The upgrade bars are
    /// built without the label and the car-argument bars with it.
    /// </summary>
    static UIProgressBar bar(Transform parent, string name, bool withNum) {
        GameObject go = node(parent, name);
        node(go.transform, "Fill");
        if (withNum) {
            text(go.transform, "Text-Num");
        }
        return go.AddComponent<UIProgressBar>();
    }

    static GarageScene.GarageCameraSet cam(Vector3 pos, Vector3 angle) {
        return new GarageScene.GarageCameraSet {localPos = pos, localAngle = angle};
    }

    // a blank car model: its body, blob shadow, wheels and tails
    static GameObject carPrefab(string name) {
        GameObject car = new GameObject("Car_" + name);
        // Kept inactive while its components and children are added, then activated before it is
        // handed to Engine.MakePrefab.
        car.SetActive(false);
        var inGarage = car.AddComponent<CarInGarage>();
        inGarage.bodyRenderer = node(car.transform, "Body").AddComponent<MeshRenderer>();
        node(car.transform, "Shadow").AddComponent<Projector>();
        // Three wheel and three tail variants; only index 0 is active, so by default the car line
        // in printScreen shows Wheel0 Tail0.
        for (int i = 0; i < 3; i++) {
            node(car.transform, "Wheel" + i, i == 0);
            node(car.transform, "Tail" + i, i == 0);
        }
        car.SetActive(true);
        Engine.MakePrefab(car);
        return car;
    }

    // the game's global objects (once), then the garage scene, active; the player loop has not run yet
    public static GarageScene build() {
        // Globals are created only while XGlobal.instance is null, so a restart builds no second
        // set. XGameConfigs is added before XGlobal, both on an inactive object, and they are
        // activated together.
        if (XGlobal.instance == null) {
            GameObject global = new GameObject("Global");
            global.SetActive(false);
            global.AddComponent<XGameConfigs>();
            global.AddComponent<XGlobal>();
            UnityEngine.Object.DontDestroyOnLoad(global);
            global.SetActive(true);
        }
        // Every configured car without a standard model gets a blank one. A car that already has
        // one keeps it, so a rebuild does not replace earlier models.
        foreach (XGameConfigs.Car car in XGameConfigs.instance.cars) {
            if (car.standard == null) {
                car.standard = carPrefab(car.name);
            }
        }

        GameObject canvasGo = new GameObject("GarageUI");
        // The canvas stays inactive until the end of build, so every component added below is only
        // activated once all fields are assigned.
        canvasGo.SetActive(false);
        Transform c = canvasGo.transform;
        canvasGo.AddComponent<GraphicRaycaster>();
        GarageScene g = canvasGo.AddComponent<GarageScene>();

        // The 3D side has its own root outside the canvas; printScreen reports the car only while
        // this root is active.
        GameObject sceneRoot = new GameObject("SceneRoot");
        g.sceneRoot = sceneRoot;
        g.carRoot = node(sceneRoot.transform, "CarRoot").transform;
        g.Maincam = node(sceneRoot.transform, "Main Camera").AddComponent<Camera>();
        g.Maincam.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        g.uiLoadingCanvas = new GameObject("LoadingCanvas");

        // the top bar: purse, stars, VIP and the popup buttons
        g.goldNum = text(c, "TOP/Gold");
        g.diamondNum = text(c, "TOP/Diamond");
        g.totalStar = text(c, "TOP/Star");
        g.vipNum = text(c, "TOP/vip/Level");
        node(c, "TOP/Btn-MoneyAdd");
        node(c, "TOP/Btn-DiamondAdd");
        node(c, "TOP/Btn-FreeGold");
        node(c, "TOP/Btn-DriverInfo");
        node(c, "Btn-Back");
        // The mission button's New badge is created hidden. The buttons added next share the same
        // BG-Bottom parent, because node reuses the existing path.
        node(c, "TOP/BG/BG-Bottom/BtnMission/New", false);
        foreach (string btn in new[] {"BtnShop", "BtnDailyLogin", "GIFTS", "Btn-CDKEY"}) {
            node(c, "TOP/BG/BG-Bottom/" + btn);
        }
        g.promotionRawImg = node(c, "TOP/BG/BG-Bottom/Promotion").AddComponent<RawImage>();

        // the garage's views
        Transform garage = node(c, "Garage").transform;
        g.uiGarage = garage.gameObject;
        g.uiOperateMenu = node(garage, "OperateMenu");
        Transform menu = g.uiOperateMenu.transform;
        node(menu, "MenuList/Btn-Color");
        // The New badges under Btn-Upgrade and Btn-Maintain are created active. Creating them also
        // creates the two buttons that findButton looks up by name.
        node(menu, "MenuList/Btn-Upgrade/New");
        node(menu, "MenuList/Btn-Maintain/New");
        node(menu, "MenuList/Btn-Next");
        // Building these Text paths also creates the Btn-BuyGold and Btn-BuyDiamond nodes, which
        // are the first two alternatives callHandler tries for onBuyCar.
        text(menu, "CarLocked/Btn-BuyGold/Text");
        text(menu, "CarLocked/Btn-BuyDiamond/Text");
        node(menu, "CarLocked/Btn-DailyCar");
        node(menu, "Others/Icon-Lock");
        // The maintenance warning starts hidden.
        node(menu, "NeedsMaintain", false);

        // The upgrade view starts hidden, but its rows and bars are built now so the dialogs and
        // handlers can fill them later.
        g.uiOperateUpgrade = node(garage, "OperateUpgrade", false);
        Transform up = g.uiOperateUpgrade.transform;
        // For TopSpeed this makes UpgradeList/Btn-TopSpeed with Lab-Level, Lab- After,
        // Icon-Gold/Lab-Price, Icon-Diamond/Lab-Price and Max/Lab-Before, plus a hidden "upgrade"
        // node. findButton then finds the row by the name Btn-TopSpeed.
        foreach (string st in stats) {
            string b = "UpgradeList/Btn-" + st + "/";
            foreach (string t in new[] {"Lab-Level", "Lab- After", "Icon-Gold/Lab-Price", "Icon-Diamond/Lab-Price", "Max/Lab-Before"}) {
                text(up, b + t);
            }
            node(up, b + "upgrade", false);
        }
        text(up, "Icon/Price");
        node(up, "Btn-FullUpgrade");
        g.upgradeTopSpd = bar(up, "Bars/TopSpeed", false);
        g.upgradeAcc = bar(up, "Bars/Acc", false);
        g.upgradeNosSpd = bar(up, "Bars/NosSpeed", false);
        g.upgradeHandle = bar(up, "Bars/Handle", false);

        // The stat panel carries an Animator and four numbered bars, unlike the unlabelled upgrade
        // bars under Bars.
        g.uiCarArgument = node(garage, "CarArgument");
        g.uiCarArgument.AddComponent<Animator>();
        g.uiTopSpd = bar(g.uiCarArgument.transform, "TopSpeed", true);
        g.uiAcc = bar(g.uiCarArgument.transform, "Acc", true);
        g.uiNosSpd = bar(g.uiCarArgument.transform, "NosSpeed", true);
        g.uiHandle = bar(g.uiCarArgument.transform, "Handle", true);

        g.uiCarTitle = node(garage, "CarTitle");
        text(g.uiCarTitle.transform, "BG-CarName/Name");
        text(g.uiCarTitle.transform, "BG-CarValue/Text-Value");
        text(g.uiCarTitle.transform, "BG-CarValue/Text-Range");

        node(garage, "Btn-Left");
        node(garage, "Btn-Right");
        g.carPagePanel = node(garage, "CarPages").transform;
        // The first page marker, with a hidden Check child.
        g.carPage0 = node(g.carPagePanel, "Page").transform;
        node(g.carPage0, "Check", false);
        g.eventBtn = node(garage, "Btn-Event").AddComponent<Button>();
        node(g.eventBtn.transform, "Network");
        // DragRotate is added to the car root, but its drag region is a node inside the garage
        // view.
        g.carRoot.gameObject.AddComponent<DragRotate>().dragRegion = node(garage, "DragRegion").transform;

        // the other screens and the dialogs, hidden
        g.uiMainMenu = dlg<UIMainMenu>(c, "MainMenu");
        node(g.uiMainMenu.transform, "Btn-CommingSoon");
        g.uiSelectLevel = dlg<UISelectLevel>(c, "SelectLevel");
        g.uiSelectMatch = dlg<UISelectMatch>(c, "SelectMatch");
        // Both select screens get a Btn-RaceNow, and the ad panel gets a third below. findButton
        // takes the first active one in hierarchy order, so the screen that is open decides which
        // one is pressed.
        node(g.uiSelectLevel.transform, "Btn-RaceNow");
        node(g.uiSelectMatch.transform, "Btn-RaceNow");
        // The ad panel is hidden, but its texts are set now, so printScreen shows them as soon as
        // the panel becomes active.
        g.adToolPanel = node(c, "AdToolPanel", false).transform;
        node(g.adToolPanel, "Panel/ADcard").AddComponent<Animator>();
        text(g.adToolPanel, "Panel/ADcard/Front/Text").text = "Watch an ad: full nitro at the start";
        text(g.adToolPanel, "Panel/Guide /Text").text = "Tap the card";
        node(g.adToolPanel, "Panel/Btn-RaceNow");
        g.driverInfo = dlg<DriverInfo>(c, "DriverInfo");
        g.maintainTimerDlg = dlg<MaintainTimerDlg>(c, "MaintainTimer");
        g.missionDlg = dlg<MissionDlg>(c, "Mission");
        node(g.missionDlg.transform, "Content");
        node(g.missionDlg.transform, "New", false);
        g.shopDlg = dlg<ShopDlg>(c, "Shop", "Vip/Level", "CarGift/Gift1", "CarGift/Gift2", "CarGift/Gift3", "CarGift/Gift4");
        node(g.shopDlg.transform, "Diamond");
        // Ids above 10 go under Vip, 7 to 10 under CarGift and the rest under Diamond. For
        // example, 77 becomes Vip/Btn-Buy77, 8 becomes CarGift/Btn-Buy8 and 3 becomes
        // Diamond/Btn-Buy3. The line "buy N" looks them up by these names.
        foreach (int id in new[] {1, 2, 3, 4, 5, 6, 77, 88, 7, 8, 9, 10}) {
            node(g.shopDlg.transform, (id > 10 ? "Vip" : id > 6 ? "CarGift" : "Diamond") + "/Btn-Buy" + id);
        }
        g.loginRewardDlg = dlg<LoginRewardDlg>(c, "LoginReward", "Day", "Reward");
        g.freeCoinDlg = dlg<FreeCoinDlg>(c, "FreeCoin");
        node(g.freeCoinDlg.transform, "Btn-GetFreeMoney");
        g.setting = dlg<SettingDlg>(c, "Setting");
        g.rankDlg = dlg<RankDlg>(c, "Rank", "List");
        g.changeNameDlg = dlg<ChangeNameDlg>(c, "ChangeName");
        g.maintainDlg = dlg<MaintainDlg>(c, "Maintain", "Wear");
        g.noticeDlg = dlg<NoticeDlg>(c, "Notice", "Content");
        g.cdKeyDlg = dlg<CDKeyDlg>(c, "CDKey");
        g.activeSaleDlg = dlg<ActiveSaleDlg>(c, "ActiveSale");
        g.carSaleDlg = dlg<CarSaleDlg>(c, "CarSale", "Name", "Price");
        node(g.carSaleDlg.transform, "Btn-Buy");
        node(g.carSaleDlg.transform, "Btn-FreeTrial");
        g.modShopDlg = dlg<ModShopDlg>(c, "ModShop", "Color", "Wheel", "Tail");
        foreach (string free in new[] {"Btn-FreeColor", "Btn-FreeWheel", "Btn-FreeTail"}) {
            node(g.modShopDlg.transform, free);
        }
        g.eventRacingDlg = dlg<EventRacingDlg>(c, "EventRacing", "List/Events", "Detail/Match", "Detail/Car");
        node(g.eventRacingDlg.transform, "Reward");
        node(g.eventRacingDlg.transform, "Btn-EventRace");

        // The buy-car tip is built hidden, with its price label and its two choices.
        GameObject tip = node(c, "BuyCarTip", false);
        node(tip.transform, "Diamond");
        node(tip.transform, "Gold");
        text(tip.transform, "Price");
        node(tip.transform, "GetNow");
        node(tip.transform, "Later");
        GameObject sysTip = node(c, "SystemTip", false);
        // The tip panel is hidden while its Text child is active, so the text shows only when
        // TipManager turns the panel on.
        TipManager tipMgr = sysTip.AddComponent<TipManager>();
        tipMgr.tipPanel = node(sysTip.transform, "Tip", false);
        tipMgr.tipText = text(tipMgr.tipPanel.transform, "Text");
        g.waitMask = node(c, "WaitMask", false);
        g.BlurBG = node(c, "BlurBG", false);

        // Each camera set is a local position and Euler angles. For example, the upgrade view sits
        // 3 right, 1.5 up and 6 back, turned -25 degrees about y.
        g.normalCam = cam(new Vector3(0f, 2f, -8f), new Vector3(10f, 0f, 0f));
        g.upgradeCarCam = cam(new Vector3(3f, 1.5f, -6f), new Vector3(8f, -25f, 0f));
        g.eventRacingCam = cam(new Vector3(-3f, 2f, -7f), new Vector3(10f, 20f, 0f));
        g.eventDetailtCam = cam(new Vector3(0f, 1f, -5f), new Vector3(5f, 0f, 0f));

        // Activating the canvas last brings up GarageScene and every active child at once. Dialogs
        // and panels built inactive stay hidden.
        canvasGo.SetActive(true);
        return g;
    }

    // the button of that name the player can press: shown, and interactable where it has a Button; else null
    public static GameObject findButton(GarageScene g, string name) {
        // Searches the canvas and every active descendant by exact name and takes the first in
        // hierarchy order. GetComponentsInChildren without includeInactive skips hidden objects,
        // so a button on a closed dialog is not found.
        Transform t = g.GetComponentsInChildren<Transform>().FirstOrDefault(x => x.name == name);
        Button b = t == null ? null : t.GetComponent<Button>();
        // A node without a Button counts as pressable. A node whose Button is not interactable
        // gives null.
        return t == null || b != null && !b.interactable ? null : t.gameObject;
    }

    // the handlers that the garage's buttons call, each with the buttons that call it
    static readonly Dictionary<string, string> handlerButtons = new Dictionary<string, string> {
        {"OnOperateColor", "Btn-Color"}, {"OnOperateUpgrade", "Btn-Upgrade"}, {"OnOperateMaintain", "Btn-Maintain"},
        {"OnLeft", "Btn-Left"}, {"OnRight", "Btn-Right"}, {"OnBack", "Btn-Back"}, {"OnNext", "Btn-Next"},
        {"OnRaceNow", "Btn-RaceNow"}, {"startEventRacing", "Btn-EventRace"}, {"onDriverInfo", "Btn-DriverInfo"},
        {"onBuyCar", "Btn-BuyGold|Btn-BuyDiamond|Btn-DailyCar|Btn-Buy"}, {"onUpgradeCar 0", "Btn-TopSpeed"},
        {"onUpgradeCar 1", "Btn-Acc"}, {"onUpgradeCar 2", "Btn-NosSpeed"}, {"onUpgradeCar 3", "Btn-Handle"}, {"onUpgradeFull", "Btn-FullUpgrade"},
        {"onCommingSoon", "Btn-CommingSoon"}, {"onFreeGold", "Btn-FreeGold"}, {"onGetFreeColor", "Btn-FreeColor"},
        {"onGetFreeWheel", "Btn-FreeWheel"}, {"onGetFreeTail", "Btn-FreeTail"}, {"onGetFreeMoney", "Btn-GetFreeMoney"},
        {"onGetFreeTrialCar", "Btn-FreeTrial"}
    };

    // a handler of the garage or of the dialog holding the button, called as its button would, while that button is on
    // the screen: "onUpgradeCar 2", "commonClick BtnShop", "buy 4" (the shop's button of billing id 4); null, or why not
    public static string callHandler(GarageScene g, string[] words) {
        // The input words are rejoined with single spaces, so "onUpgradeCar   2" still matches the
        // key "onUpgradeCar 2". buttons then holds one or more '|'-separated button names to look
        // for.
        string line = string.Join(" ", words), buttons;
        // commonClick names the button directly and later passes the button's GameObject as the
        // argument.
        if (words[0] == "commonClick" && words.Length == 2) {
            buttons = words[1];
        } else if (words[0] == "buy" && words.Length == 2) {
            buttons = "Btn-Buy" + words[1];
            words = new[] {"onBuy", words[1]};
        } else if (!handlerButtons.TryGetValue(line, out buttons)) {
            return line + " is not a button handler";
        }
        // Alternatives are tried in order and the first visible, pressable one wins. For onBuyCar
        // that is Btn-BuyGold, then Btn-BuyDiamond, Btn-DailyCar and Btn-Buy.
        GameObject btn = buttons.Split('|').Select(b => findButton(g, b)).FirstOrDefault(b => b != null);
        if (btn == null) {
            return "no button " + buttons + " on the screen";
        }
        // The argument is the button object for commonClick, otherwise the second word parsed as
        // an int ("onUpgradeCar 2" passes 2), or nothing for single-word handlers.
        object arg = words[0] == "commonClick" ? btn : words.Length > 1 ? (object)int.Parse(words[1]) : null;
        Component target = g;
        // Walks up from the button toward the canvas. The nearest BaseDlg, the button's own object
        // included, whose type has a public method of that name receives the call. If none does,
        // the GarageScene does.
        for (Transform t = btn.transform; t != g.transform; t = t.parent) {
            BaseDlg holder = t.GetComponent<BaseDlg>();
            if (holder != null && holder.GetType().GetMethod(words[0]) != null) {
                target = holder;
                break;
            }
        }
        // Invoked by reflection, with no arguments or a one-element array.
        target.GetType().GetMethod(words[0]).Invoke(target, arg == null ? null : new[] {arg});
        return null;
    }

    // "level BIG SUB": the match the player picks on the select screens; null, or why not
    public static string pickMatch(GarageScene g, string[] words) {
        int big, sub;
        XGameConfigs.MatchLevel[] levels = XGameConfigs.instance.matchLevels;
        // Either select screen being shown is enough.
        if (!g.uiSelectLevel.isShow && !g.uiSelectMatch.isShow) {
            return "the select screens are not shown";
        }
        // Both numbers are zero-based and checked against the configured table. For example,
        // "level 1 2" needs at least two match levels and at least three matches in levels[1].
        if (words.Length != 3 || !int.TryParse(words[1], out big) || !int.TryParse(words[2], out sub)
            || big < 0 || big >= levels.Length || sub < 0 || sub >= levels[big].matches.Length) {
            return "no such match";
        }
        // The level is selected before the match within it, in the order a player taps them.
        g.uiSelectLevel.onSelectLevel(big);
        g.uiSelectMatch.onSelectMatch(sub);
        return null;
    }

    // "event N": item N of the event list, while the list is shown; null, or why not
    public static string pickEvent(GarageScene g, string[] words) {
        int n;
        // The event dialog's List child must be visible in the hierarchy, not just active on its
        // own.
        if (!g.eventRacingDlg.transform.Find("List").gameObject.activeInHierarchy) {
            return "the event list is not shown";
        }
        // N is one-based in the input and zero-based for onSelectEvent, so "event 1" selects index
        // 0. N is bounded by the current XGlobal.eventsMatchList.Count.
        if (words.Length != 2 || !int.TryParse(words[1], out n) || n < 1 || n > XGlobal.eventsMatchList.Count) {
            return "no such event on the list";
        }
        g.eventRacingDlg.onSelectEvent(n - 1);
        return null;
    }

    // a message type by its plain name, not a number or a list; payments and ad rewards come only from their services
    static string refusedMsg(string[] words) {
        // Enum.IsDefined with a string accepts only an exact, case-sensitive member name, so "3"
        // or "A, B" fail here even though Enum.Parse would take them.
        if (words.Length < 2 || !Enum.IsDefined(typeof(MsgFacade.MsgType), words[1])) {
            return "no message type " + (words.Length < 2 ? string.Empty : words[1]);
        }
        string name = ((MsgFacade.MsgType)Enum.Parse(typeof(MsgFacade.MsgType), words[1])).ToString();
        // Refuses every name starting with Pay, and every name that both starts with GetFree and
        // ends with Success. A GetFree name without the Success suffix passes.
        if (name.StartsWith("Pay") || name.StartsWith("GetFree") && name.EndsWith("Success")) {
            return name + " comes only from the billing or ad service";
        }
        return null;
    }

    // "msg TYPE [ARG]" as another screen sends it: a number, true/false, or text
    public static void sendMsg(string[] words) {
        // body stays null when only the type is given.
        object body = null;
        if (words.Length > 2) {
            // All words after the type are rejoined and tried as an int, then as a bool, and
            // otherwise sent as text. For example, "msg X 5" sends 5, "msg X true" sends true and
            // "msg X two words" sends "two words".
            string arg = string.Join(" ", words.Skip(2));
            int n;
            bool b;
            body = int.TryParse(arg, out n) ? n : bool.TryParse(arg, out b) ? b : (object)arg;
        }
        // Enum.Parse relies on words[1] having passed refusedMsg, which run checks before calling
        // here.
        MsgFacade.sendMsg((MsgFacade.MsgType)Enum.Parse(typeof(MsgFacade.MsgType), words[1]), body);
    }

    /// <summary>
    /// Joins names with '/' from t up to, but not including, root. A transform outside root gives
    /// its path up to its topmost parent.
    /// </summary>
    static string path(Transform t, Transform root) {
        string p = t.name;
        while (t.parent != null && t.parent != root) {
            t = t.parent;
            p = t.name + "/" + p;
        }
        return p;
    }

    // the active panels and dialogs, each active Text with its text, the stat bars and the car on the stand
    public static void printScreen(GarageScene g, TextWriter output) {
        // A pending scene load is reported once and then cleared, so later prints do not repeat
        // it. The car is named by LocalDB.curCarIdx.
        if (SceneManager.loadedScene != null) {
            output.WriteLine("scene loaded: " + SceneManager.loadedScene + ", car " + XGameConfigs.instance.cars[LocalDB.curCarIdx].name
                + ", full nitro start: " + (XGlobal.fullNitroStart ? "yes" : "no"));
            SceneManager.loadedScene = null;
        }
        // Once the garage object is inactive, only "garage closed" is printed.
        if (!g.gameObject.activeInHierarchy) {
            output.WriteLine("garage closed");
            return;
        }
        // Panels are looked for only one level below the canvas, the garage view, the operate menu
        // and each active dialog.
        var containers = new List<Transform> {g.transform, g.uiGarage.transform, g.uiOperateMenu.transform};
        containers.AddRange(g.GetComponentsInChildren<BaseDlg>().Select(d => d.transform));
        var panels = new List<string>();
        foreach (Transform parent in containers) {
            for (int i = 0; i < parent.childCount; i++) {
                Transform t = parent.GetChild(i);
                // GetComponentsInChildren<Transform> includes the node itself and skips inactive
                // descendants, so a length above 1 means at least one active descendant. A leaf
                // always counts as shown.
                bool shows = t.childCount == 0 || t.GetComponentsInChildren<Transform>().Length > 1;
                // Text nodes and Btn-prefixed children are left out of the panel list; the texts
                // are printed on their own lines below.
                if (t.gameObject.activeInHierarchy && shows && t.GetComponent<Text>() == null && !t.name.StartsWith("Btn")) {
                    panels.Add(path(t, g.transform));
                }
            }
        }
        output.WriteLine("panels: " + string.Join(", ", panels));
        foreach (Text t in g.GetComponentsInChildren<Text>()) {
            // Newlines are replaced with " | " so each Text prints on one line.
            if (t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)) {
                output.WriteLine("  " + path(t.transform, g.transform) + ": " + t.text.Replace("\n", " | "));
            }
        }
        foreach (UIProgressBar b in g.GetComponentsInChildren<UIProgressBar>()) {
            if (b.gameObject.activeInHierarchy) {
                // Printed as a fraction of the maximum with two decimals; Value 3 of MaxValue 4
                // prints 0.75.
                output.WriteLine(string.Format("  bar {0}: {1:0.00}", path(b.transform, g.transform), b.Value / b.MaxValue));
            }
        }
        // The car line needs the 3D root active and a car on the stand. It lists the active Wheel
        // and Tail children and the body colour to at most two decimals, and names the car by
        // g.curCarIdx.
        if (g.sceneRoot.activeInHierarchy && g.currentCar != null) {
            string parts = string.Join(" ", g.currentCar.GetComponentsInChildren<Transform>()
                .Where(t => t.name.StartsWith("Wheel") || t.name.StartsWith("Tail")).Select(t => t.name));
            Color col = g.currentCar.bodyRenderer.material.color;
            output.WriteLine(string.Format("  car: {0}, color ({1:0.##}, {2:0.##}, {3:0.##}), {4}",
                XGameConfigs.instance.cars[g.curCarIdx].name, col.r, col.g, col.b, parts));
        }
    }

    public static void run(TextReader input, TextWriter output) {
        Engine.Reset();
        Debug.output = output;
        // The static flags are reset before building, so every run starts as a first start with no
        // pending scene load.
        GarageScene.firstStart = true;
        SceneManager.loadedScene = null;
        output.WriteLine("> start");
        GarageScene g = build();
        // The engine runs once before the first print, so the opening screen shows the scene after
        // it has started.
        Engine.Run(1f);
        printScreen(g, output);
        string line;
        while ((line = input.ReadLine()) != null) {
            // Blank lines and lines starting with '#' are skipped without being echoed and do not
            // advance the engine.
            string[] words = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) {
                continue;
            }
            output.WriteLine("> " + line);
            // restart clears the scene and rebuilds it; build skips the globals while
            // XGlobal.instance is still set.
            if (words[0] == "restart") {
                Engine.ClearScene();
                g = build();
            } else if (!g.gameObject.activeInHierarchy) {
                output.WriteLine("refused: the garage's scene is gone");
            } else if (words[0] == "msg") {
                string refused = refusedMsg(words);
                if (refused != null) {
                    output.WriteLine("refused: " + refused);
                } else {
                    sendMsg(words);
                }
            } else {
                string refused = words[0] == "level" ? pickMatch(g, words)
                    : words[0] == "event" ? pickEvent(g, words) : callHandler(g, words);
                if (refused != null) {
                    output.WriteLine("refused: " + refused);
                }
            }
            // Every echoed line, whether refused or not, advances the engine by Engine.Run(1f) and
            // prints the screen.
            Engine.Run(1f);
            printScreen(g, output);
        }
    }
}
