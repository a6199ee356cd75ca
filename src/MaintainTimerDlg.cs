public class MaintainTimerDlg : BaseDlg {
    // the car's repair is done: the timer goes away
    public void repairComplete(int carIdx) {
        hide(null);
    }
}
