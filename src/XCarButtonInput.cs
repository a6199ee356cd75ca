using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XUtils;

/// <summary>
/// Car button input.
/// 
/// When button pressed up, inputValue will gradually decrease to 0;
/// when button pressed down, inputValue will gradually increase to maxValue
/// 
/// 漂移方向发生改变时，需要同时采样过渡
/// </summary>
public class XCarButtonInput: XCarInput, IPointerDownHandler, IPointerUpHandler
{

	public XCarInput mainInput;

	public float deltaPerSecond = 2;

	/// <summary>
	/// 缓慢累积inputValue
	/// </summary>
	public bool simulate = true;

	void Start()
	{
		// Without a target input, this button drives its own value.
		if (mainInput == null) {
			mainInput = this;
		}
	}

	/// <summary>
	/// 按下 时 inpueValue 不能缓慢累积 所在类型不做判断
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerDown(PointerEventData eventData)
	{
		// During forced guidance a non-interactable button ignores touches; a drift guide hides
		// only once brake and a steer button are held together.
		if (GuideItem.forceGuiding) {
			if (!GetComponent<Button>().interactable) {
				//镜头移动到左右轮按钮时 会做强制指引提示 ，当 打开菜单界面 使其活动时 ，有可能会继续接收到触摸信息， 这里做屏蔽 
				return;
			}
			mainInput.pressed = true;
			if (GuideItem.curGuideType == GuideItem.GuideType.Drift) {
				if (LocalDB.controlMode == XGlobal.ControlMode.ButtonControl && RaceScene.instance.playerCarEngine.inputBrake.pressed) {
					if (RaceScene.instance.playerCarEngine.inputSteerL.pressed || RaceScene.instance.playerCarEngine.inputSteerR.pressed) {
						GameUI.instance.hideGuide();
					}
				}
			} else {
				GameUI.instance.hideGuide();
			} 
		}

		mainInput.pressed = true;
		// With simulate off the value jumps to the limit, although Update still ramps it each
		// frame.
		if (!simulate) {
			mainInput.inputValue = mainInput.maxValue;
		}
		mainInput.FirePressDown();
	}

	public void OnPointerUp(PointerEventData eventData)  
	{
		mainInput.pressed = false;
		if (!simulate) {
			mainInput.inputValue = 0;
		}
		mainInput.FirePressUp();
	}

	void Update()
	{
		if (mainInput.pressed) {
			mainInput.inputValue += deltaPerSecond*Time.deltaTime;
			// maxValue may be negative for a left input, so clamping checks the sign: the value
			// grows toward maxValue while pressed and decays back to 0 on release, at
			// deltaPerSecond per second.
			if (mainInput.maxValue > 0 && mainInput.inputValue > mainInput.maxValue || mainInput.maxValue < 0 && mainInput.inputValue < mainInput.maxValue) {
				mainInput.inputValue = mainInput.maxValue;
			}
		} else {
			mainInput.inputValue -= deltaPerSecond*Time.deltaTime;
			if (mainInput.maxValue > 0 && mainInput.inputValue < 0 || mainInput.maxValue < 0 && mainInput.inputValue > 0) {
				mainInput.inputValue = 0;
			}
		}
	}
}
