/// <summary>
/// Only BaseDlg's show, hide and hide-event behaviour.
/// </summary>
public class DriverInfo : BaseDlg {
}
