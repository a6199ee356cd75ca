public class CarSaleDlg : BaseDlg {
    public enum CarSaleFrom {LastLevel, SelectMatch, TestDrive}

    int carIdx = -1;

    // the car on sale and its price; no car (-1) leaves it as it is
    public void updateContent(CarSaleFrom saleFrom, int carIdx) {
        if (carIdx < 0) {
            return;
        }
        this.carIdx = carIdx;
        XGameConfigs.Car car = XGameConfigs.instance.cars[carIdx];
        setText("Name", car.name);
        setText("Price", car.unlockPrice.price + " " + car.unlockPrice.priceType);
    }

    // the free-trial button: a rewarded ad lends the car on sale for the next race
    public void onGetFreeTrialCar() {
        XGlobal.showRewardAd("free_trial", MsgFacade.MsgType.GetFreeTrialCarSuccess, () => XGlobal.curFreeTrialCarIdx = carIdx);
    }
}
