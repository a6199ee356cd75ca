public class FreeCoinDlg : BaseDlg {
    public int freeGold = 500;

    // the ad was watched: its gold is given
    public void getFreeMoneySuccess() {
        LocalDB.updateGold(freeGold);
        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
    }
}
