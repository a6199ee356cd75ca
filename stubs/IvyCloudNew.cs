// Stands in for the IvyCloudNew game server: this machine's time, sign-in that succeeds, an empty leaderboard, no extra data.
using System;
using UnityEngine;

public class IvyCloudNew {
    static IvyCloudNew instance;
    public static IvyCloudNew Instance { get { return instance ?? (instance = new IvyCloudNew()); } }

    // the server's extra data (events, notice, promotion) as JSON; none here, a test may set it
    public string extraData;
    public bool signedIn;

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
