/// <summary>
/// Adds nothing to BaseDlg; it only shows and hides.
/// </summary>
public class CDKeyDlg : BaseDlg {
}
