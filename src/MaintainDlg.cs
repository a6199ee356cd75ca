/*
 * Shows the current car's wear as a percentage; on repair, clears that car's maintain start time
 * and wear and shows 0%.
 */
using System;

public class MaintainDlg : BaseDlg {
    public override void show(Action action) {
        setText("Wear", LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) + "%");
        base.show(action);
    }

    public void repairComplete(int carIdx) {
        LocalDB.updateCarStartMaintainTime(carIdx, 0);
        LocalDB.updateCarReducedMaintainNum(carIdx, 0);
        setText("Wear", "0%");
    }
}
