public class UISelectMatch : BaseDlg {
    // a match's button: the match of the level that the player races
    public void onSelectMatch(int subLv) {
        XGlobal.curSubLv = subLv;
    }
}
