public class UISelectLevel : BaseDlg {
}
