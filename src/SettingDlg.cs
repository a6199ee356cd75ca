/// <summary>
/// A dialog with nothing beyond what BaseDlg gives it.
/// </summary>
public class SettingDlg : BaseDlg {
}
