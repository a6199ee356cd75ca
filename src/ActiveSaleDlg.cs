/// <summary>
/// A dialog with no members beyond BaseDlg's showing and hiding.
/// </summary>
public class ActiveSaleDlg : BaseDlg {
}
