public class UISelectMatch : BaseDlg {
}
