using System;
using UnityEngine;

public class UIMainMenu : BaseDlg, MsgMediator {
    void Awake() {
        MsgFacade.registorMediator(this);
    }

    public void removeMsgListener() {
        MsgFacade.removeMediator(this);
    }

    // back at the main menu leaves the game
    public void onBack() {
        Application.Quit();
    }

    // none of the garage's messages is for the main menu
    public void handleMsg(MsgFacade.MsgType msgId, object body, Action action) {
    }
}
