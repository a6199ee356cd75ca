using System;
using UnityEngine;

public class UIMainMenu : BaseDlg, MsgMediator {
    void Awake() {
        MsgFacade.registorMediator(this);
    }

    public void removeMsgListener() {
        MsgFacade.removeMediator(this);
    }

    public override void show(Action action) {
        updateNums();
        base.show(action);
    }

    // back at the main menu leaves the game
    public void onBack() {
        Application.Quit();
    }

    public void handleMsg(MsgFacade.MsgType msgId, object body, Action action) {
        switch (msgId) {
            case MsgFacade.MsgType.UpdateNums:
                updateNums();
                break;
        }
    }

    void updateNums() {
        setText("Gold", LocalDB.gold.ToString());
        setText("Diamond", LocalDB.diamond.ToString());
    }
}
