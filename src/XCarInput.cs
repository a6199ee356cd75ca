using UnityEngine;

/// <summary>
/// One input of a car: its value, whether it is held, and the press events.
/// </summary>
public class XCarInput : MonoBehaviour {
	public delegate void PressDelegate(XCarInput input);

	public event PressDelegate OnPressDown;
	public event PressDelegate OnPressUp;

	public float inputValue;
	public float maxValue = 1;
	public bool pressed;

	public void FirePressDown() {
		if (OnPressDown != null) {
			OnPressDown(this);
		}
	}

	public void FirePressUp() {
		if (OnPressUp != null) {
			OnPressUp(this);
		}
	}
}
