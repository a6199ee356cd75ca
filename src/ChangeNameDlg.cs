/// <summary>
/// A BaseDlg with no fields or methods of its own.
/// </summary>
public class ChangeNameDlg : BaseDlg {
}
