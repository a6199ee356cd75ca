public class FreeCoinDlg : BaseDlg {
    public int freeGold = 500;

    // the watch-ad button: a rewarded ad gives the free gold
    public void onGetFreeMoney() {
        XGlobal.showRewardAd("free_gold", MsgFacade.MsgType.GetFreeMoneySuccess, null);
    }

    // the ad was watched: its gold is given
    public void getFreeMoneySuccess() {
        LocalDB.updateGold(freeGold);
        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
    }
}
