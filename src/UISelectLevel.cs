public class UISelectLevel : BaseDlg {
    // a level's button: the level whose matches the player races
    public void onSelectLevel(int bigLv) {
        XGlobal.curBigLv = bigLv;
    }
}
