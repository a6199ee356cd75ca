/*
 * Shows the login reward popup. It picks the day's entry from rewardSet by the stored login day
 * and writes the day and reward to the popup. When LocalDB has a reward pending, it credits gold,
 * diamonds or a car, advances the login day and broadcasts UpdateNums, all before the dialog
 * opens.
 */
using System;

public class LoginRewardDlg : BaseDlg {
    public enum LoginRewardType {Gold, Diamond, Car}

    [Serializable]
    public class LoginRewardSet {
        public LoginRewardType reward1Type;
        // gold, diamonds, or the car's index
        public int reward1Num;
        public string rewardCarName;
    }

    // one a login day
    public LoginRewardSet[] rewardSet = {
        new LoginRewardSet {reward1Type = LoginRewardType.Gold, reward1Num = 1000},
        new LoginRewardSet {reward1Type = LoginRewardType.Gold, reward1Num = 2000},
        new LoginRewardSet {reward1Type = LoginRewardType.Diamond, reward1Num = 10},
        new LoginRewardSet {reward1Type = LoginRewardType.Gold, reward1Num = 5000},
        new LoginRewardSet {reward1Type = LoginRewardType.Diamond, reward1Num = 20},
        new LoginRewardSet {reward1Type = LoginRewardType.Gold, reward1Num = 10000},
        new LoginRewardSet {reward1Type = LoginRewardType.Car, reward1Num = 3, rewardCarName = "Storm GT"},
    };

    /// <summary>
    /// Clamps the day to 1..7 before using it as an index: day 0 gives entry 0 (1000 gold), and day
    /// 9 gives entry 6, the car, so every day past the table repeats the last reward.
    /// </summary>
    LoginRewardSet todaySet() {
        return rewardSet[Math.Min(Math.Max(LocalDB.loginDay, 1), rewardSet.Length) - 1];
    }

    // the popup gives today's reward, once a day
    public override void show(Action action) {
        LoginRewardSet set = todaySet();
        setText("Day", "Day " + LocalDB.loginDay);
        setText("Reward", set.reward1Type == LoginRewardType.Car ? set.rewardCarName : set.reward1Num + " " + set.reward1Type);
        if (LocalDB.hasLoginReward) {
            switch (set.reward1Type) {
                case LoginRewardType.Gold:
                    LocalDB.updateGold(set.reward1Num);
                    break;
                case LoginRewardType.Diamond:
                    LocalDB.updateDiamond(set.reward1Num);
                    break;
                case LoginRewardType.Car:
                    // Here reward1Num is a car index: 3 is Storm GT in XGameConfigs.cars, the car
                    // whose unlock price type is DailyGift.
                    LocalDB.updateCarUnlocked(set.reward1Num, set.rewardCarName, true);
                    break;
            }
            // The texts above were set before this advance, so the popup shows the day just
            // rewarded.
            LocalDB.updateLoginDay();
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        base.show(action);
    }
}
