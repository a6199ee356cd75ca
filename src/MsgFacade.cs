/*
 * Keeps a list of message receivers and hands each message, with its optional body and action, to
 * all of them in registration order.
 */
using System.Collections.Generic;

// Hands each message to every registered mediator.
public static class MsgFacade {
    public enum MsgType {
        ShowMainMenu, ShowSelectLevel, ShowSelectMatch, ShowGarage, ShowAdToolPanel, ShowGuideScene,
        UpdateNums, UpdateCurCar, UpdateNewMissionRewardTip, MissionDlgScrollToReward,
        ShowLoginRewardDlg, HideLoginRewardDlg, ShowShopDlg, ShowFreeCoinDlg, HideFreeCoinDlg, ShowBuyCarTip,
        ShowSettingDlg, ShowRankDlg, ShowChangeNameDlg, ShowNoticeDlg, HideCDKeyDlg, ShowActiveSaleDlg, ShowCarSaleDlg,
        ShowEventRacingDlg, ShowEventDetailDlg, ShowEventRewardDlg, ShowWaitMask, HideWaitMask, OnBack,
        GetFreeRepairSuccess, GetFreeMoneySuccess, GetFreeColorSuccess, GetFreeWheelSuccess, GetFreeTailSuccess,
        GetFreeTrialCarSuccess, GetExtraDataSuccess, SyncServerSuccess, PaySuccess, PayFailed,
    }

    static List<MsgMediator> mediators = new List<MsgMediator>();

    public static void registorMediator(MsgMediator mediator) {
        // A mediator registered twice is kept once, so it gets each message once.
        if (!mediators.Contains(mediator)) {
            mediators.Add(mediator);
        }
    }

    public static void removeMediator(MsgMediator mediator) {
        mediators.Remove(mediator);
    }

    /// <summary>
    /// The body and action are passed on untouched; what they mean is up to the handlers of each
    /// message type.
    /// </summary>
    public static void sendMsg(MsgType type, object body = null, System.Action action = null) {
        // a mediator's object may have gone with its scene
        mediators.RemoveAll(m => m is UnityEngine.Object o && o == null);
        // Iterates a copy, so a mediator can register or remove mediators while it handles a
        // message without breaking the loop.
        foreach (MsgMediator mediator in mediators.ToArray()) {
            mediator.handleMsg(type, body, action);
        }
    }
}
