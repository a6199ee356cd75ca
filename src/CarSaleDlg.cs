public class CarSaleDlg : BaseDlg {
    public enum CarSaleFrom {LastLevel, SelectMatch, TestDrive}

    // the car on sale and its price; no car (-1) leaves it as it is
    public void updateContent(CarSaleFrom saleFrom, int carIdx) {
        if (carIdx < 0) {
            return;
        }
        XGameConfigs.Car car = XGameConfigs.instance.cars[carIdx];
        setText("Name", car.name);
        setText("Price", car.unlockPrice.price + " " + car.unlockPrice.priceType);
    }
}
