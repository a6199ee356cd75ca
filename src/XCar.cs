using UnityEngine;
using XUtils;

using UnityEngine.EventSystems;

[RequireComponent(typeof(XCarController))]
public class XCar: MonoBehaviour 
{
	public float HIT_CAR_FIX_FORCE = 2;
	public float HIT_ROAD_SIDE_REDUCE = 1;
	
	/// <summary>
	/// Squared in XAICar; a node within this distance counts as reached.
	/// </summary>
	public float pathNodeDetectDistance = 35; //默认35 aiCar少设置些
	
	public bool clockwise = true;
	
	public bool detectable = true;


	
	/// <summary>
	/// 不同车 出场后  设置不同的属性 给予一个车不同的性能
	/// </summary>
	public  float topSpeedKPH = 200;
	public  float maxAcc = 5;
	public float maxSteerAngle = 30;
	
	/// <summary>
	/// 转动输入
	/// </summary>
	public XCarInput steerInput;
	
	/// <summary>
	/// 刹车或者倒车 输入
	/// </summary>
	public XCarInput brakeInput;
	
	
	/// <summary>
	/// nitro输入
	/// </summary>
	public XCarInput nosInput;
	
	/// <summary>
	/// 障碍出现   对ai 显示 或者 关闭显示   （开车就是这样写的）
	/// </summary>
	public bool obstacleAI;
	
	/// <summary>
	/// 是否被撞
	/// </summary>
	public bool hittedCar;
	public bool hittedRoadSide;
	/// <summary>
	/// 持续撞击的 计数器
	/// </summary>
	public int stayHitCount;
	
	/// <summary>
	/// 不操作位置 重新初始化。 主要用于 玩家车 和自动的AI
	/// </summary>   
	public float activeDis = 100;
	public bool hittingByPlayer;

	public Rigidbody rigid;


	protected Transform trans;

	protected XCarController carEngine;
	
	/// <summary>
	/// The car road point manager.
	/// </summary>
	protected XRoadSystem roadSystem;

	
	public virtual void resetPos() {
	}

	/// <summary>
	/// Resets the obstacle car. //出现在视野中
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public virtual void resetObstacleCar(bool show) {
	}

	public void fixLocalEulerAngle() {
		Vector3 localAngle = trans.localEulerAngles;

		// Pitch is clamped so it never goes below -2°; roll is clamped to ±2°, and DeltaAngle
		// handles the 0–360 wrap.
		if (Mathf.DeltaAngle(localAngle.x, -2) > 0) {
			localAngle.x = -2;
		}
		float deltaZ = Mathf.DeltaAngle(localAngle.z, 0);
		if (deltaZ < -2) {
			localAngle.z = 2;
		} else if (deltaZ > 2) {
			localAngle.z = -2;
		}
		trans.localEulerAngles = localAngle;
	}

	public void checkStayHitRoadSide(float relativeSqrMagnitude) {
		// Only slow scraping counts, meaning squared relative speed under 50 or about 7 units per
		// second, and it also cancels any nitro; a faster contact restarts the count.
		if (relativeSqrMagnitude < 50f) { //和墙之间相对速度要小点 
			carEngine.stayHitRoadSideCount += 1;
			
			if (carEngine.nitroAccelerating) {//但  速度小了 又要给一定的nitro 缓冲能力 
				carEngine.setNitroState(XCarController.NosState.None, false);
			}
		} else if (carEngine.stayHitRoadSideCount > 0) {
			carEngine.stayHitRoadSideCount = 0;  //相对速度大了 要清零掉  重新计算
		}
		
		// After 60 slow contact frames the car is considered stuck and reset.
		if (carEngine.stayHitRoadSideCount >= 60) {
			carEngine.stayHitRoadSideCount = 0;
			carEngine.resetCar();
		}
	}


	
	public XCarController getCarEngine() {
		return carEngine;
	}
}
