/// <summary>
/// Switches among the List, Detail and Reward children by activating only the named one. Its texts
/// are filled from XGlobal.eventsMatchList.
/// </summary>
public class EventRacingDlg : BaseDlg {
    public void showEventList() {
        showPage("List");
        string list = string.Empty;
        for (int i = 0; i < XGlobal.eventsMatchList.Count; i++) {
            // Entries are numbered from 1, with a newline before each but the first, as in "1.
            // type scene 3 laps".
            list += (i > 0 ? "\n" : string.Empty) + (i + 1) + ". " + matchInfo(XGlobal.eventsMatchList[i]);
        }
        setText("List/Events", list.Length > 0 ? list : "No events");
    }

    public void showEventDetail(int eventIdx) {
        showPage("Detail");
        // An index at or past the list's end shows an empty text.
        setText("Detail/Match", eventIdx < XGlobal.eventsMatchList.Count ? matchInfo(XGlobal.eventsMatchList[eventIdx]) : string.Empty);
    }

    // an item of the list: that event's detail
    public void onSelectEvent(int eventIdx) {
        // Stored before the message is sent, so it is already set when the message goes out.
        XGlobal.curEventIdx = eventIdx;
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowEventDetailDlg);
    }

    public void showEventReward() {
        showPage("Reward");
    }

    // the car chosen for the event
    public void showCarTitle(string carName, string range, int carIdx) {
        setText("Detail/Car", carName + " [ " + range + " ]");
    }

    void showPage(string page) {
        transform.Find("List").gameObject.SetActive(page == "List");
        transform.Find("Detail").gameObject.SetActive(page == "Detail");
        transform.Find("Reward").gameObject.SetActive(page == "Reward");
    }

    string matchInfo(XGameConfigs.Match match) {
        return match.type + " " + match.scene + " " + match.lap + " laps";
    }
}
