using UnityEngine;

public class MissionDlg : BaseDlg {
    public enum ContentType {Daily, Achieve}

    public void updateNewRewardState() {
        transform.Find("New").gameObject.SetActive(XGlobal.missionRewardNoGettedCount > 0);
    }

    // the rewards wait at the top of the list
    public void scrollToRewardItem() {
        transform.Find("Content").localPosition = Vector3.zero;
    }
}
