/// <summary>
/// Shows the given notice text, or the stored notice when none is given.
/// </summary>
public class NoticeDlg : BaseDlg {
    public void setNoticeData(string data) {
        setText("Content", string.IsNullOrEmpty(data) ? XGlobal.notice : data);
    }
}
