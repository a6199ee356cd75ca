using UnityEngine;

public class ShopDlg : BaseDlg {
    public enum ShopTabState {Diamond, Vip, CarGift}

    // one tab page a state, named after it
    public void setShopTab(ShopTabState tab) {
        foreach (ShopTabState st in System.Enum.GetValues(typeof(ShopTabState))) {
            transform.Find(st.ToString()).gameObject.SetActive(st == tab);
        }
        if (tab == ShopTabState.Vip) {
            buyVipSuccess();
        } else if (tab == ShopTabState.CarGift) {
            checkCarGiftState();
        }
    }

    // a buy button: asks the billing service to pay its billing id; the answer goes to the garage as a message
    public void onBuy(int billingId) {
        XGlobal.beforeBillingDiamond = LocalDB.diamond;
        RiseSdk.Instance.Pay(billingId, paid => {
            MsgFacade.sendMsg(paid ? MsgFacade.MsgType.PaySuccess : MsgFacade.MsgType.PayFailed, billingId);
        });
    }

    public void buyVipSuccess() {
        setText("Vip/Level", "VIP " + (LocalDB.vipLv + 1));
    }

    // a gift pack is owned once all its cars are
    public void checkCarGiftState() {
        setOwned("CarGift/Gift1", new string[] {XGlobal.XReadOnly.CarGift1Name});
        setOwned("CarGift/Gift2", XGlobal.XReadOnly.CarGift2Name);
        setOwned("CarGift/Gift3", XGlobal.XReadOnly.CarGift3Name);
        setOwned("CarGift/Gift4", XGlobal.XReadOnly.CarGift4Name);
    }

    void setOwned(string path, string[] carNames) {
        bool owned = true;
        foreach (string name in carNames) {
            owned &= LocalDB.isCarUnlocked(-1, name);
        }
        setText(path, owned ? "Owned" : "Buy");
    }
}
