using UnityEngine;

public class CarSaleDlg : BaseDlg {
    public enum CarSaleFrom {LastLevel, SelectMatch, TestDrive}

    public CarSaleFrom from;

    // the car on sale, its price after the VIP discount; no car (-1) leaves it as it is
    public void updateContent(CarSaleFrom saleFrom, int carIdx) {
        from = saleFrom;
        if (carIdx < 0) {
            return;
        }
        XGameConfigs.Car car = XGameConfigs.instance.cars[carIdx];
        float vipOff = 0;
        if (LocalDB.vipLv >= 0) {
            vipOff = XGlobal.instance.vipSet[LocalDB.vipLv].carBuyOff;
        }
        setText("Name", car.name);
        setText("Price", Mathf.RoundToInt(car.unlockPrice.price * (1f + vipOff)) + " " + car.unlockPrice.priceType);
    }
}
