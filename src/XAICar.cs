/*
 * Drives a computer-controlled car along the road system's path nodes and handles its collisions.
 * In each unpaused frame, Update first advances the target node once the car is within
 * pathNodeDetectDistance. autoSteering then turns the target's local position into a signed steer
 * value and switches between running, drifting and nitro by the angle to the target, and the
 * XCarController runs on that input. Obstacle cars (obstacleAI) stay dormant until the first
 * ranked racer comes within activeDis, respawn at their start position through resetObstacleCar,
 * and hide themselves two seconds after hitting another car. The collision handlers snap the car
 * along walls, push it away from other cars and reset it when it stays stuck.
 */
using UnityEngine;
using System;
using XUtils;


public class XAICar: XCar
{
	//魔法数，效果显得漂移时自然衔接
	private  float lastSinA = 0; //上一次sin值

	/// <summary>
	/// Random lateral offset, in local X units, added to the target so AI cars do not all aim at
	/// the node centre; Random.Range(-10, 10) on ints gives -10 to 9, and it is re-rolled in
	/// resetPos and whenever a node is reached.
	/// </summary>
	private int curOffsetLocalX = 0;

	/// <summary>
	/// Spawn position captured in Start; resetObstacleCar(true) moves the car back here each time
	/// an obstacle car is shown again.
	/// </summary>
	private Vector3 originPos;

	/// <summary>
	/// While false, Update only runs checkActived and FixedUpdate returns early, so the car neither
	/// steers nor moves.
	/// </summary>
	private bool actived;
	/// <summary>
	/// Squared activation range, so checkActived compares squared distances without a square root;
	/// 10000 is 100 squared, and resetObstacleCar replaces it with activeDis squared.
	/// </summary>
	private float sqrActiveDis = 10000;
	/// <summary>
	/// Makes the pass-by horn play once per activation; resetObstacleCar clears it again.
	/// </summary>
	private bool passbySndPlayed;

	/// <summary>
	/// Squared node-reach distance built from pathNodeDetectDistance, e.g. the default 35 gives
	/// 1225.
	/// </summary>
	private float sqrPathNodeDetectDis;

	/// <summary>
	/// Seconds the car has spent without a break facing more than 130° away from its target.
	/// </summary>
	private float reverseTime;

	void Awake() {
		trans = transform;
		rigid = trans.GetComponent<Rigidbody>();
		carEngine = GetComponent<XCarController>();
		// The left steer slot is emptied and the single steerInput goes in the right slot, because
		// autoSteering writes a signed value from -1 to 1 into it.
		carEngine.inputSteerL = null;
		carEngine.inputSteerR = steerInput;
		carEngine.inputBrake = brakeInput;
		
		carEngine.isAI = true;
		// Obstacle cars start dormant and wait for checkActived; other AI cars drive at once.
		if (obstacleAI) {
			actived = false;
		} else {
			actived = true;
		}
		carEngine.car = this;
	}

	void Start()
	{
		// Falls back to the scene's XRoadSystem singleton when no road system was assigned.
		if (roadSystem == null) {
			roadSystem = XRoadSystem.instance;
		}
		originPos = trans.position;
		sqrPathNodeDetectDis = pathNodeDetectDistance*pathNodeDetectDistance;
		// resetPos calls updateTargetNode, so roadSystem and sqrPathNodeDetectDis must already be
		// set here.
		resetPos();
	}

	void Update() {

		if (GameUI.gamePause || !GameUI.isReady) {
			return;
		}
		if (!actived) {
			checkActived();
			return;
		}

		// The target is advanced before steering so autoSteering aims at the current node;
		// carEngine is updated from here, so it also stops whenever this method returns early.
		updateTargetNode();
		autoSteering();
		if (obstacleAI) {
			if (!passbySndPlayed) {
				checkPassbySnd();
			}
		}
		carEngine.Update();

	}



	void FixedUpdate()
	{
		// While hittingByPlayer is set, the engine's physics step is skipped, so the velocity
		// chosen by the collision handlers is not overwritten.
		if (GameUI.gamePause || !GameUI.isReady || !actived || hittingByPlayer) {
			return;
		}
		carEngine.FixedUpdate();
	}

	void OnCollisionEnter(Collision colInfo)
	{
		if (!enabled)
			return;

		// Wall hit: the wall tangent is the cross product of the inward normal and up, and
		// whichever of its two directions is nearer the car's heading becomes the new forward, so
		// the car slides along the wall instead of bouncing off.
		if (colInfo.gameObject.CompareTag("RoadSide")) {
			rigid.constraints = RigidbodyConstraints.None;

			hittedRoadSide = true;

			Vector3 wallNormal = -colInfo.contacts[0].normal;
			Vector3 dir = Vector3.Cross(wallNormal, Vector3.up);
			float a2Dir = Vector3.Angle(dir, trans.forward);
			float a2Dir2 = Vector3.Angle(-dir, trans.forward);
			if (a2Dir < a2Dir2) {
				trans.forward = dir;
			} else {
				trans.forward = -dir;
			}
			carEngine.runningForward = trans.forward;
			// Speed is kept but redirected along the wall and scaled by HIT_ROAD_SIDE_REDUCE; the
			// default of 1 leaves it unchanged.
			rigid.velocity = (carEngine.currentSpeed*carEngine.runningForward)*HIT_ROAD_SIDE_REDUCE;
			
			// A drift in progress is handed to DriftOver, with the current car angle recorded.
			if (carEngine.state == XCarController.CarState.Drift) {
				carEngine.SetState(XCarController.CarState.DriftOver);
				carEngine.driftOverAngle = carEngine.carAngle;
			}
			rigid.angularVelocity = Vector3.zero;
			fixLocalEulerAngle();

			carEngine.fixRigidVelocityY();
			hittingByPlayer = false;
		} else if (colInfo.gameObject.layer == carEngine.carNormalLayer) {
			
			// Height and yaw are frozen during car contact, so the push below moves the car
			// sideways without lifting or spinning it.
			rigid.constraints = RigidbodyConstraints.FreezePositionY|RigidbodyConstraints.FreezeRotationY;
			hittedCar = true;
			
			Vector3 vel = rigid.velocity;
			// The other car's position picks the push: in front pushes back and away from its
			// side, behind pushes mainly sideways, each scaled by HIT_CAR_FIX_FORCE and added to
			// the running velocity.
			bool dirFront = Vector3.Dot(trans.forward, colInfo.transform.position - trans.position) > 0;
			bool dirRight = Vector3.Dot(trans.right, colInfo.transform.position - trans.position) > 0;;
			if (dirFront) {
				if (dirRight) {
					vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.forward + trans.right)*2;
				} else {
					vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.forward - trans.right)*2;
				}
			} else {
				if (dirRight) {
					vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.right*2 - trans.forward*0.5f);
				} else {
					vel = carEngine.currentSpeed*carEngine.runningForward + HIT_CAR_FIX_FORCE*(trans.right*2 + trans.forward*0.5f);	
				}
			}
			// A small downward speed keeps the car pressed to the road, and currentSpeed is then
			// synced to the new velocity's magnitude.
			vel.y = -0.5f;
			
			rigid.velocity = vel;
			carEngine.currentSpeed = rigid.velocity.magnitude;
			
			
			XPlayerCar playerCar = colInfo.gameObject.GetComponent<XPlayerCar>();
			if (playerCar != null) {
				//这个标记主要防止 撞玩家车后，玩家车在撞回来
				hittingByPlayer = true;

				if (obstacleAI) {
					// Obstacle cars cut the player's speed to 70% on contact, both on the
					// rigidbody and in the engine's speed value.
					playerCar.rigid.velocity *= 0.7f;
					playerCar.getCarEngine().currentSpeed *= 0.7f;
				}
				//撞到玩家车后完成 漂移
				var engine = playerCar.getCarEngine();
				if (engine.state == XCarController.CarState.Drift
				    || engine.state == XCarController.CarState.DriftOver) {
					playerCar.getCarEngine().SetState(XCarController.CarState.Run);
				}
			}

			if (obstacleAI) {
				// An obstacle car starts flashing one second after the hit and is hidden one
				// second later by resetObstacleCar(false).
				StartCoroutine(DelayInvoke.start(delegate {
					carEngine.flashCar(true);
					StartCoroutine(DelayInvoke.start(delegate {
						resetObstacleCar(false);
					}, 1.0f));
				}, 1.0f));
			} else {
				rigid.angularVelocity = Vector3.zero;
			}
			if (carEngine.state == XCarController.CarState.Drift) {
				carEngine.SetState(XCarController.CarState.DriftOver);
				carEngine.driftOverAngle = carEngine.carAngle;
			}
			fixLocalEulerAngle();

			carEngine.fixRigidVelocityY();
		}
	}

	void OnCollisionStay(Collision colInfo) {
		if (!enabled)
			return;
		
		// Repeats the wall snapping of OnCollisionEnter on every physics step of contact, so the
		// car keeps sliding along the wall.
		if (colInfo.gameObject.CompareTag("RoadSide")) {
			
			hittedRoadSide = true;
			Vector3 wallNormal = -colInfo.contacts[0].normal;
			Vector3 dir = Vector3.Cross(wallNormal, Vector3.up);
			float a2Dir = Vector3.Angle(dir, trans.forward);
			float a2Dir2 = Vector3.Angle(-dir, trans.forward);
			if (a2Dir < a2Dir2) {
				trans.forward = dir;
			} else {
				trans.forward = -dir;
			}
			carEngine.runningForward = trans.forward;
			rigid.velocity = (carEngine.currentSpeed*carEngine.runningForward)*HIT_ROAD_SIDE_REDUCE;

			// Slow scraping is counted here; checkStayHitRoadSide resets the car after 60 such
			// steps.
			checkStayHitRoadSide(colInfo.relativeVelocity.sqrMagnitude);
			rigid.angularVelocity = Vector3.zero;
			fixLocalEulerAngle();
			
			carEngine.fixRigidVelocityY();
			
		} else if (colInfo.gameObject.layer == carEngine.carNormalLayer) {
			
			hittedCar = true;
			stayHitCount += 1;
			// A car pinned against another car while also touching a wall for more than 30 steps
			// flashes and is reset after a second; otherwise it gets the same push as on entry.
			if (hittedRoadSide && stayHitCount > 30) {
				carEngine.flashCar(true);
				StartCoroutine(DelayInvoke.start(delegate {
					carEngine.resetCar();
				}, 1.0f));
			} else {
				
				Vector3 vel = rigid.velocity;

				bool dirFront = Vector3.Dot(trans.forward, colInfo.transform.position - trans.position) > 0;
				bool dirRight = Vector3.Dot(trans.right, colInfo.transform.position - trans.position) > 0;;
				if (dirFront) {
					if (dirRight) {
						vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.forward + trans.right)*2;
					} else {
						vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.forward - trans.right)*2;
					}
				} else {
					if (dirRight) {
						vel = carEngine.currentSpeed*carEngine.runningForward - HIT_CAR_FIX_FORCE*(trans.right*2 - trans.forward*0.5f);
					} else {
						vel = carEngine.currentSpeed*carEngine.runningForward + HIT_CAR_FIX_FORCE*(trans.right*2 + trans.forward*0.5f);	
					}
				}

				vel.y = -0.5f;
				
				rigid.velocity = vel;
				carEngine.currentSpeed = rigid.velocity.magnitude;
				
				if (obstacleAI) {
					//江碰前方车后  反弹  横向会有偏移  解决方法：横向解决 ，  解决后 水平面 会形成首尾衔接
				} else {

					rigid.angularVelocity = Vector3.zero;

				}
				fixLocalEulerAngle();
				
				carEngine.fixRigidVelocityY();
			}
			return;
		} 
	}

	void OnCollisionExit(Collision colInfo)
	{
		if (!enabled)
			return;
		

		// Leaving a wall or car frees the constraints, returns to Run unless a drift is in
		// progress (so drifts carry on past obstacles) and clears the contact counters and flags.
		if (colInfo.gameObject.CompareTag("RoadSide") || colInfo.gameObject.layer == carEngine.carNormalLayer) {
			rigid.constraints = RigidbodyConstraints.None;

			//碰撞路墙后，退出时按原来方向 直线 继续行走
			//漂移时 碰撞障碍后要继续漂移   只能 按照判断漂移角度 判断
			if (carEngine.state != XCarController.CarState.Drift && carEngine.state != XCarController.CarState.DriftOver)
				carEngine.SetState(XCarController.CarState.Run);
			carEngine.stayHitRoadSideCount = 0;
			
			//碰撞路墙后，退出时按原来方向 直线 继续行走
			Vector3 vel = rigid.velocity; 
			vel.y = -0.5f;
			rigid.velocity = vel;
			
			stayHitCount = 0;
			hittedCar = false;
			hittedRoadSide = false;
			rigid.angularVelocity = Vector3.zero;
			fixLocalEulerAngle();
		}

		// hittingByPlayer is cleared 0.3 s after contact ends, giving the cars time to separate
		// before the engine's physics runs again.
		if (hittingByPlayer) {
			DelayInvoke.delayDo(delegate() {
				hittingByPlayer = false;
			}, 0.3f);
		}
	}

	/// <summary>
    /// 自主导航（转向）
    /// </summary>
    private void autoSteering() {
		//往左偏移负值 向右偏移正值  大致偏移值 同道路宽度差不多
		Transform curTarget = roadSystem.pathNodes[carEngine.curTargetIdx]; 
		// Target in the car's local space: x is sideways with right positive, and z is ahead.
		Vector3 pos = trans.InverseTransformPoint(curTarget.position);
		pos.x += curOffsetLocalX;

		float distance = pos.magnitude;
		// t is the lateral offset divided by the distance, and beyond a ±0.1 dead zone the
		// steering is full. Example: a target 10 right and 50 ahead gives t ≈ 10/51 ≈ 0.196, so
		// steer is 1.
		float t = pos.x/distance;
		float steerValue = 0;
		
		if (t > 0.1f) {
			steerValue = 1;
		} else if (t < -0.1f) {
			steerValue = -1;
		}
		// While drifting, steering drops to 0 when t is inside the dead zone or when
		// Tools.FloatFlagEqual returns false for t and last frame's value.
		if (carEngine.state == XCarController.CarState.Drift) {
			if (Mathf.Abs(t) < 0.1f || !Tools.FloatFlagEqual(t, lastSinA)) {
				steerValue = 0;
			}
		}

		steerInput.inputValue = steerValue;
		lastSinA = t;

		//转变方向  根据与  目标方向的  角度决定
		Vector3 detect = curTarget.position - trans.position;
		// The angle to the target picks the state: above 130° the car counts as reversed, 25° to
		// 130° starts a drift, below 15° ends one, and between 15° and 25° the state is left as it
		// is.
		float a2Target = Vector3.Angle(trans.forward, detect);
		// More than 130° off the target means the car faces backwards; after 2 s of that in a row
		// it is reset.
		if (a2Target <= 130) {
			reverseTime = 0;
		}
		if (a2Target > 130) {
			reverseTime += Time.deltaTime;
			// Two unbroken seconds facing away trigger resetCar, and the timer is cleared so it
			// does not fire again next frame.
			if (reverseTime > 2) {
				reverseTime = 0;
				carEngine.resetCar();
			}
			
			//漂移中 偏转角度没有更改  漂移时  总是  偏转过大
			if (carEngine.state == XCarController.CarState.Drift || carEngine.state == XCarController.CarState.DriftOver) {
				carEngine.SetState(XCarController.CarState.Run);
			}
		} else if (a2Target > 25) {
			if (carEngine.state != XCarController.CarState.Drift && carEngine.state != XCarController.CarState.DriftOver) {
				// A drift starts only above 50 km/h with no wall contact, and nitro is switched
				// off for it; a wall hit during a drift forces Run.
				if (carEngine.currentSpeedKPH > 50 && !hittedRoadSide) {
					carEngine.SetState(XCarController.CarState.Drift);
					carEngine.setNitroState(XCarController.NosState.None, false);
				}
			} else {
				if (hittedRoadSide) {
					carEngine.SetState(XCarController.CarState.Run);
				}
			}
		} else if (a2Target < 15) {

			if (carEngine.state == XCarController.CarState.Drift || carEngine.state == XCarController.CarState.DriftOver) {
				carEngine.SetState(XCarController.CarState.Run);
				// Leaving a drift with no wall contact and no nitro active grants the first nitro
				// stage.
				if (!hittedRoadSide && carEngine.nitroState == XCarController.NosState.None) {
					carEngine.setNitroState(XCarController.NosState.Step1, false);
				}
			}
		}
    } 

	/// <summary>
	/// Obstacle ai车之间 阻挡  显示 时 调用最外层接口  (还有一种情况调用resetObstacleCar 显示的情况：即  碰撞到玩家 ， 显示一次 延迟2s)
	/// </summary>
	public override void resetPos() {
		//忘某个方向
		//[0,360]
		Vector3 eulerAngle = roadSystem.getRotationOnSpline(roadSystem.getPassedTimeOnSpline(trans.position)).eulerAngles;
		// Obstacle cars face the spline direction at their position, turned 180° when their
		// clockwise flag equals the road's antiClockwise flag.
		if (obstacleAI) {
			if (roadSystem.antiClockwise) {
				if (clockwise) {
					eulerAngle.y += 180;
				}
			} else {
				if (!clockwise) {
					eulerAngle.y += 180;
				}
			}
			trans.eulerAngles = eulerAngle;
		} 

		// The nearest path node becomes the target, and updateTargetNode advances it if it is
		// already within reach.
		carEngine.curTargetIdx = roadSystem.GetNearestPathNode(trans.position, 3);
		updateTargetNode();
		Vector3 pos = trans.InverseTransformPoint(roadSystem.pathNodes[carEngine.curTargetIdx].position);

		// If the target lies behind (local z < 0), it moves one node by the car's clockwise flag
		// and the road's antiClockwise flag.
		if (obstacleAI) {
			if (clockwise) {
				if (pos.z < 0) { //跑反方向了 要判断出正确方向 roadSystem.clockwise判断正确方向
					if (roadSystem.antiClockwise) {
						carEngine.curTargetIdx = roadSystem.GetPrevIndex(carEngine.curTargetIdx);
					} else {
						carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
					}
				}
			} else {
				if (pos.z < 0) { //跑反方向了 要判断出正确方向 roadSystem.clockwise判断正确方向
					if (roadSystem.antiClockwise) {
						carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
					} else {
						carEngine.curTargetIdx = roadSystem.GetPrevIndex(carEngine.curTargetIdx);
					}
				}
			}

		} else {

			// Non-obstacle cars step forward up to four nodes, each time testing the node after
			// the new target, until the node ahead lies in front.
			if (pos.z < 0) {
				//下个点 在后面
				carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
				Vector3 nextPos = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carEngine.curTargetIdx)].position);
				if (nextPos.z < 0) {//下下点 在后面
					carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
					nextPos = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carEngine.curTargetIdx)].position);
					if (nextPos.z < 0) {//下下下点 在后面
						carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
						nextPos = trans.InverseTransformPoint(roadSystem.pathNodes[roadSystem.GetNextIndex(carEngine.curTargetIdx)].position);
						if (nextPos.z < 0) {
							carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
						}
					} 
				}
			}
		}
		curOffsetLocalX = UnityEngine.Random.Range(-10, 10);
	}

	/// <summary>
	/// 更新AI要跑向的目标
	/// </summary> 
	void updateTargetNode()
	{
		Transform curTarget = roadSystem.pathNodes[carEngine.curTargetIdx]; 
		// Reaching a node records it with the engine and advances the target to the next index.
		if ((curTarget.position - trans.position).sqrMagnitude < sqrPathNodeDetectDis) {
			carEngine.addDetectedPoint(carEngine.curTargetIdx);
			int index = carEngine.curTargetIdx;
			carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);

			curOffsetLocalX = UnityEngine.Random.Range(-10, 10);

			if (obstacleAI) {  //主要用于 障碍ai 撞击后 丢失 路点的方向 （超出障碍车的10个路点范围， 重新获取路点） 
				if (clockwise) { 
					// An advanced target more than one index from the reached node, or below it
					// other than the wrap from the last node to 0, is recomputed from the reached
					// node. Example: reached 7 with new target 3 is rejected; reached the last
					// node with new target 0 is kept.
					if (Mathf.Abs(index - carEngine.curTargetIdx) > 1 || (carEngine.curTargetIdx < index && !(carEngine.curTargetIdx == 0 && index == roadSystem.pathNodes.Length-1))) { 
						if (roadSystem.antiClockwise)
							carEngine.curTargetIdx = roadSystem.GetPrevIndex(index);
						else {
							carEngine.curTargetIdx = roadSystem.GetNextIndex(index);  
						}
					}
				} else {
					// Mirror rule for cars not flagged clockwise: a target above the reached node
					// is rejected unless it wraps from 0 to the last node.
					if (Mathf.Abs(index - carEngine.curTargetIdx) > 1 || (carEngine.curTargetIdx > index && !(carEngine.curTargetIdx == roadSystem.pathNodes.Length-1 && index == 0))) { 
						if (roadSystem.antiClockwise)
							carEngine.curTargetIdx = roadSystem.GetNextIndex(index);
						else {
							carEngine.curTargetIdx = roadSystem.GetPrevIndex(index);  
						}
					}
				}
			}

		}
	}

	//障碍出现
	public override void resetObstacleCar(bool show) {
		// actived is cleared first; checkActived sets it back to true only after this returns.
		actived = false;
		carEngine.resetFLFlashState(false);
		passbySndPlayed = false;
		carEngine.flashCar(false);
		// Showing puts the car back at originPos with fresh stats, re-targets it and zeroes pitch,
		// roll and both velocities; hiding disables the script and deactivates the object.
		if (show) {
			enabled = true;
			trans.position = originPos;
			sqrActiveDis = activeDis * activeDis;
			carEngine.resetProperty(topSpeedKPH, maxAcc, maxSteerAngle);
			resetPos();
			carEngine.readyGo();
			Vector3 eulerAngle = trans.eulerAngles;
			eulerAngle.x = 0;
			eulerAngle.z = 0;
			trans.eulerAngles = eulerAngle;
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
		} else {
			enabled = false;
		}
		gameObject.SetActive(show);
	}

	
	public void activeAI() {
		if (roadSystem == null) {
			roadSystem = XRoadSystem.instance;
		}
		// Advances the target one node and rewires the inputs as in Awake before switching to Run.
		carEngine.curTargetIdx = roadSystem.GetNextIndex(carEngine.curTargetIdx);
		carEngine.inputSteerL = null;
		carEngine.inputSteerR = steerInput;
		carEngine.inputBrake = brakeInput;
		carEngine.isAI = true;
		carEngine.SetState(XCarController.CarState.Run);

		enabled = true;
	}

	//激活
	private void checkActived() {
		// Activation tests the squared distance to the first entry of the ranked racers list.
		if (Vector3.SqrMagnitude(trans.position - RaceScene.instance.getAllRankedRacers()[0].trans.position) < sqrActiveDis) {
			resetObstacleCar(true);
			actived = true;
			carEngine.resetFLFlashState(true);
		}
	}

	//过车声音
	void checkPassbySnd() {
		// 1200 is a squared distance, about 34.6 units from the player car.
		if (Vector3.SqrMagnitude(trans.position - RaceScene.instance.playerCarEngine.trans.position) < 1200f) {
			passbySndPlayed = true;
			AudioPlayer.Instance.playSound(XGlobal.GameSound.Passby_car_horn.ToString());
		}
	}
}
