using UnityEngine;

// The player's cars as they stand now: base stats plus their upgrades, and their paint.
public class XUser {
    public static readonly XUser instance = new XUser();

    public class CarData {
        public int idx;
        public float TopSpeed, Acc, NosSpeed, Handle;
        public int carColor, carWheel, carTail;
        public Color color;

        public CarData(int idx) {
            this.idx = idx;
            updateCarProperty();
        }

        // base plus the level times the step of each stat; the colour from the saved colour index
        public void updateCarProperty() {
            var cfgs = XGameConfigs.instance;
            var cfg = cfgs.cars[idx];
            TopSpeed = cfg.topSpeed + LocalDB.getCarTopSpeedLevel(idx) * cfgs.topSpeedPerLevel;
            Acc = cfg.acc + LocalDB.getCarAccLevel(idx) * cfgs.accPerLevel;
            NosSpeed = cfg.nosSpeed + LocalDB.getCarNosSpeedLevel(idx) * cfgs.nosSpeedPerLevel;
            Handle = cfg.handle + LocalDB.getCarHandleLevel(idx) * cfgs.handlePerLevel;
            carColor = Mathf.Max(0, LocalDB.getCarCurState(idx, LocalDB.UpStateCar.COLOR));
            carWheel = Mathf.Max(0, LocalDB.getCarCurState(idx, LocalDB.UpStateCar.WHEEL));
            carTail = Mathf.Max(0, LocalDB.getCarCurState(idx, LocalDB.UpStateCar.TAIL));
            Color[] colors = XGlobal.instance.carColors;
            color = carColor < colors.Length ? colors[carColor] : Color.white;
        }
    }

    public CarData GetCarData(int idx) {
        return new CarData(idx);
    }
}
