/*
 * Drives the garage's mod shop. It labels the current colour, wheel and tail indices. It saves the
 * garage's chosen index of one of them for the garage's current car in LocalDB, broadcasts
 * UpdateCurCar and refreshes the labels. It also switches a car's wheel or tail child objects to
 * preview an index.
 */
using System;
using UnityEngine;

// The painting view: the car's colour, wheels and tail.
public class ModShopDlg : BaseDlg {
    [HideInInspector] public int ModcarCurColorIndex = -1;
    [HideInInspector] public int ModcarCurWheelIndex = -1;
    [HideInInspector] public int ModcarCurTailIndex = -1;

    GarageScene garage;

    public void setGarageInstance(GarageScene garageScene, Transform cam) {
        // setGarageInstance must run before the paint and fix handlers, because they read the
        // garage's indices.
        garage = garageScene;
    }

    public override void show(Action action) {
        InitModShop();
        base.show(action);
    }

    public void InitModShop() {
        setText("Color", "Color " + ModcarCurColorIndex);
        setText("Wheel", "Wheel " + ModcarCurWheelIndex);
        setText("Tail", "Tail " + ModcarCurTailIndex);
    }

    public void LeaveModShop() {
        hide(null);
    }

    public void SetWheelbyIndexInGarage(int idx, GameObject car) {
        showPart(car, "Wheel", idx);
    }

    public void SetTailbyIndexInGarage(int idx, GameObject car) {
        showPart(car, "Tail", idx);
    }

    // the chosen colour, wheel or tail becomes the car's and the garage shows it
    public void onPaintColor() {
        applyState(garage.curColorIdx, LocalDB.UpStateCar.COLOR);
    }

    public void onFixWheelFree() {
        applyState(garage.curWheelsIdx, LocalDB.UpStateCar.WHEEL);
    }

    public void onFixTailFree() {
        applyState(garage.curTailsIdx, LocalDB.UpStateCar.TAIL);
    }

    void applyState(int idx, LocalDB.UpStateCar state) {
        LocalDB.updateCarCurState(garage.curCarIdx, idx, state);
        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateCurCar);
        InitModShop();
    }

    // the car's parts named part0, part1, ...: only the idx-th shows
    void showPart(GameObject car, string part, int idx) {
        for (int i = 0; i < car.transform.childCount; i++) {
            Transform child = car.transform.GetChild(i);
            if (child.name.StartsWith(part)) {
                // A child is picked by equality, not by prefix: idx 1 shows Wheel1 but hides
                // Wheel10, idx -1 hides them all, and children with other names are left as they
                // are.
                child.gameObject.SetActive(child.name == part + idx);
            }
        }
    }
}
