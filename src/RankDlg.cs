/*
 * Shows the ranking board as numbered name-and-score lines and goes back to the event list.
 */
using System.Text.Json;

public class RankDlg : BaseDlg {
    // back from the board to the event list
    public void onBack() {
        hide(null);
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowEventRacingDlg);
    }

    // the board: [{"name":"..","score":123}, ...], "[]" when empty
    public void setRankInfo(string data) {
        string list = string.Empty;
        int rank = 0;
        // Null or empty data parses as [] and shows No records; two entries give "1. A 10" and "2.
        // B 5" on separate lines.
        using (JsonDocument doc = JsonDocument.Parse(string.IsNullOrEmpty(data) ? "[]" : data)) {
            foreach (JsonElement it in doc.RootElement.EnumerateArray()) {
                rank++;
                list += (rank > 1 ? "\n" : string.Empty) + rank + ". " + it.GetProperty("name").GetString() + " " + it.GetProperty("score").GetInt32();
            }
        }
        setText("List", rank > 0 ? list : "No records");
    }
}
