// Stands in for the IvyCloudNew game server: this machine's time, sign-in that succeeds, an empty leaderboard, the extra data of the file that IVYCLOUD_EXTRA_DATA names, else none.
using System;
using UnityEngine;

public class IvyCloudNew {
    static IvyCloudNew instance;
    public static IvyCloudNew Instance { get { return instance ?? (instance = new IvyCloudNew()); } }

    // the server's extra data (events, notice, promotion) as JSON, from the file that the setting names; a test may set it
    public string extraData = readSetting();
    public bool signedIn;

    static string readSetting() {
        string file = Environment.GetEnvironmentVariable("IVYCLOUD_EXTRA_DATA");
        return string.IsNullOrEmpty(file) ? null : System.IO.File.ReadAllText(file);
    }

    public void RequestServerSecTime(Action<string> callback) {
        callback(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
    }

    public void SignIn(Action<bool> callback) {
        signedIn = true;
        Debug.Log("IvyCloudNew.SignIn -> ok");
        callback(true);
    }

    // a board is a JSON array of {"name", "score"}; it answers only once signed in
    public void RequestLeaderBoardsData(string tag, int from, int to, Action<string> callback, string arg1, string arg2, string arg3) {
        Debug.Log("IvyCloudNew.RequestLeaderBoardsData(" + tag + ", " + from + ", " + to + ")" + (signedIn ? "" : " -> not signed in"));
        if (signedIn) {
            callback("[]");
        }
    }
}
