/*
 * Drives a rigidbody car by writing its velocity directly on each physics step instead of applying
 * forces through the wheels. FixedUpdate measures speed, turns the transform around a pivot for
 * steering, and runs a state machine over Empty, Run, Reverse, Drift and DriftOver. It then picks
 * an acceleration for the current state and sets rigid.velocity along runningForward. In a drift
 * the body heading and runningForward are allowed to separate. The signed angle between them,
 * carAngle, drives the drift rotation, smoke, skid volume and the nitro earned by distance. Nitro
 * is a 0–100 pool spent in two boost steps that raise both acceleration and top speed. Update
 * handles only visuals and race timing. Start builds the sounds and effects, then disables the
 * component; init freezes the car as kinematic after 2 seconds, and readyGo unfreezes it and
 * starts it in Run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (Rigidbody))]
public class XCarController : MonoBehaviour {
    /// <summary>
    /// Replaced in Start by the road system's lowest bounds minimum; CheckException resets the car
    /// once its y drops more than one unit below this height.
    /// </summary>
    private Vector3 roadLowestPos = new Vector3 (5, 5, 5);

    /// <summary>
    /// Empty means coasting with no throttle, and is also forced while airborne. Reverse is entered
    /// when the next step's speed would go below -0.1. DriftOver is the recovery after a drift,
    /// while the body swings back in line. No branch in this class handles CollisionCar, so
    /// SetState treats it as the default case.
    /// </summary>
    public enum CarState {
        Empty = 0,
        Run = 1,
        Reverse,
        Drift,
        DriftOver,
        CollisionCar
    }

    /// <summary>
    /// When true, the throttle counts as fully pressed; when false, inputGas both switches between
    /// Empty and Run and scales the acceleration. init clears it 2 seconds after setup and readyGo
    /// sets it again.
    /// </summary>
    public bool autoGas = true;
    public float maxAcceleration = 15.0f;
    /// <summary>
    /// Applied while coasting or above top speed; it must stay negative for the car to slow down in
    /// those cases.
    /// </summary>
    public float emptyAcc = -3f;

    /// <summary>
    /// Converted to m/s only once, in Start, into originTopSpeed_, so later edits to this field
    /// change nothing; resetProperty writes the converted value directly.
    /// </summary>
    public float topSpeedKPH = 300f;
    /// <summary>
    /// Scaled per step by steerLimitCurve, evaluated at currentSpeed/topSpeed, so the curve sets
    /// how much of this angle is left at speed.
    /// </summary>
    public float maxSteerAngle = 17.0f;
    /// <summary>
    /// Multiplied by brakeValue and then forced negative with -Abs, so the sign entered in the
    /// inspector makes no difference.
    /// </summary>
    public float brakeAcceleration = -18f;
    /// <summary>
    /// Used in Drift only once the body angle has passed 90% of driftCarAngleMax; it replaces the
    /// torque-curve acceleration.
    /// </summary>
    public float driftAcceleration = -7f;

    /// <summary>
    /// Target body angle in degrees relative to runningForward during a drift; InitialDrift gives
    /// it the sign of the steer input.
    /// </summary>
    public float driftCarAngleMax = 30f;
    /// <summary>
    /// Compared against currentSpeedKPH, so it is in km/h; a drift below this speed drops into
    /// DriftOver.
    /// </summary>
    public float driftMinSpeed = 35f;
    public float driftAngularSpeed = 120f;
    public float driftOverAngularSpeed = 40f;
    /// <summary>
    /// Fraction of driftCarAngleMax needed to re-enter Drift by counter-steering in DriftOver; with
    /// 30 and 0.5, the body must still be more than 15 degrees off.
    /// </summary>
    public float redriftAnglePercent = 0.5f;

    /// <summary>
    /// In km/h. init converts it to m/s, Step1 adds it once to topSpeed and Step2 adds it twice.
    /// </summary>
    public float nitroAddMaxSpeed = 20f;
    public float driftDistanceToNitro = 1f;
    /// <summary>
    /// Nitro units burned per second; with the default fixed step of 0.02 s, Step1 burns 0.2 per
    /// step, so a full pool of 100 lasts 10 s in Step1 and 5 s in Step2.
    /// </summary>
    public float nitro1Consume = 10f;
    public float nitro2Consume = 20f;
    public float nitro1Acceleration = 5f;
    public float nitro2Acceleration = 10f;

    /// <summary>
    /// Yaw in degrees built up while steering; steering resets it to 0 whenever the input is inside
    /// the dead zone.
    /// </summary>
    public float steeringAngle = 0;

    /// <summary>
    /// Its ratio to driftOverAngularSpeed sets how fast runningForward turns toward the body in
    /// DriftOver; the defaults 40/40 give a ratio of 1.
    /// </summary>
    public float driftOverAntiSpeed = 40f;

    /// <summary>
    /// Checkpoint indices reached on the current lap. updateLap counts a lap once this list holds
    /// at least pathNodes.Length - 1 entries. totalLapDetectList mirrors every add and remove but
    /// is never cleared.
    /// </summary>
    [HideInInspector]
    public List<int> curLapDetectList = new List<int> ();
    [HideInInspector]
    public List<int> totalLapDetectList = new List<int> ();
    private int steerIdx;
    /// <summary>
    /// Counts physics steps so that Sound does its work only on every third step.
    /// </summary>
    private int soundTimer;
    /// <summary>
    /// Time limit in seconds for being airborne; CheckException resets the car when it is exceeded.
    /// </summary>
    float maxFloatTime = 15f;//15s
    float maxUpAngle = 80f;

    /// <summary>
    /// Step counter that limits nitro bar refreshes to every third step while a boost burns.
    /// </summary>
    private int updateUINitroTime;

    public MeshRenderer bodyRenderer;
    public MeshRenderer glassRenderer;
    public Transform frontRotateCenter;
    public Transform backRotateCenter;
    /// <summary>
    /// Its local position becomes the rigidbody's center of mass in Start and also positions the
    /// projector.
    /// </summary>
    public Transform COM;
    public Transform speedBarPos;
    public Transform wheelFL, wheelFR;
    public Transform wheelRL, wheelRR;
    /// <summary>
    /// The four suspensions report isTouchGround, which CheckException uses to detect airborne
    /// time.
    /// </summary>
    public XWheelSuspension suspensionFL;
    public XWheelSuspension suspensionFR;
    public XWheelSuspension suspensionRL;
    public XWheelSuspension suspensionRR;
    public XGameConfigs.CarRange carRange = XGameConfigs.CarRange.A;
    //input
    public XCarInput inputSteerL;
    /// <summary>
    /// Steering uses inputValue from the right input minus the left; brake uses inputValue and
    /// pressed; nitro works through the OnPressDown subscription made in resetInputNitro.
    /// </summary>
    public XCarInput inputSteerR;
    public XCarInput inputGas;
    public XCarInput inputBrake;
    public XCarInput inputNitro;

    /// <summary>
    /// torqueCurve and steerLimitCurve are sampled at currentSpeed/topSpeed; driftAngularSpeedCurve
    /// is sampled at the body angle divided by driftCarAngleMax.
    /// </summary>
    public AnimationCurve torqueCurve;
    public AnimationCurve steerLimitCurve;
    public AnimationCurve driftAngularCurve;
    public AnimationCurve driftAngularSpeedCurve;

    //sound
    public AudioClip engineClip;
    /// <summary>
    /// Only engineSound, skidSound, jet1Sound, jet2Sound, touchGroundSound, nitroStopSound and
    /// impactSound are built from these clips in Start.
    /// </summary>
    public AudioClip skidClip;
    public AudioClip impactClip;
    public AudioClip jet1Clip;
    public AudioClip jet2Clip;
    public AudioClip touchGroundClip;
    public AudioClip jetStopClip;
    //car light
    public LensFlare nightLightL;
    public LensFlare nightLightR;
    public LensFlare brakeLightL;
    public LensFlare brakeLightR;
    public Light frontLightL;
    public Light frontLightR;
    public bool nightLightOn = false;

    /// <summary>
    /// OnStateChanged fires with the new state before the state field is written, so a handler that
    /// reads state still sees the old value.
    /// </summary>
    public delegate void StateChangeDelegate(CarState st);

    public event StateChangeDelegate OnStateChanged;

    public enum SteerDirection {
        None = 0,
        Left,
        Right
    }

    //wheelsRotateCenter
    Vector3 steerRotCenter;

    [HideInInspector]
    public CarState state;
    [HideInInspector]
    public string playerName = "You";

    //origin value
    float originTopSpeed_;

    /// <summary>
    /// World distance between the front and back rotate centers, measured once in Start; steering
    /// uses it as the wheelbase in its turning-radius formula.
    /// </summary>
    float wheelBase;
    float steerAngleMaxLimit;
    float steerValue;
    float steerAngle;

    /// <summary>
    /// Yaw rate in degrees per second from the last steering step; exposed through
    /// getSteerAngleSpeed.
    /// </summary>
    float steerAngleSpeed;
    float brakeValue;
    float nosValue;
    /// <summary>
    /// Chosen by driving on each step and integrated into the next speed; steering also reads the
    /// previous step's value when it builds the turning drag.
    /// </summary>
    float currentAcceleration;
    /// <summary>
    /// currentSpeed times 3.6, so m/s converted to km/h for drift and UI thresholds.
    /// </summary>
    [HideInInspector]
    public float currentSpeedKPH;
    /// <summary>
    /// Reset to zero at the start of each FixedUpdate; steering subtracts its turning drag from it,
    /// and driving adds it to the acceleration in most states.
    /// </summary>
    float accExtend;
    bool isSteering;
    bool isBraking;

    [HideInInspector]
    public SteerDirection steerDirection;
    //is drifting
    [HideInInspector]
    public SteerDirection driftDirection;

    /// <summary>
    /// carAngle is signed, positive when the body is yawed to the right of runningForward;
    /// carAngleABS is its magnitude.
    /// </summary>
    [HideInInspector]
    public float carAngle;	//车体与 landPlane 的夹角
    [HideInInspector]
    public float carAngleABS;

    //the forward vector of car's move dir, not transform.forward
    [HideInInspector]
    public Vector3 runningForward = Vector3.forward;
    //the target angle when drift
    float driftCarAngleEnd;
    /// <summary>
    /// True once the body angle passes 90% of driftCarAngleMax; from then on Drift uses the fixed
    /// driftAcceleration.
    /// </summary>
    bool driftInMaxAngle;
    //wheel data
    float wheelRadius;
    /// <summary>
    /// Circumference from the rear-left wheel's mesh half-height; Update divides the distance
    /// travelled by it to spin the wheels.
    /// </summary>
    float wheelPerimeter;

    public Transform[] exhaustPipePos;
    public Transform fastSpeedFxPos;
    public GameObject[] fxRunNitro;
    public GameObject[] fxAccNitro1;
    public GameObject[] fxAccNitro2;
    public GameObject fastSpeedFx;
    public GameObject nitro1SpeedFx;
    public GameObject nitro2SpeedFx;

    /// <summary>
    /// AI cars skip all GameUI calls, the player-only sounds and the screen-space speed effects.
    /// </summary>
    public bool isAI = false;
    /// <summary>
    /// The layer of the Meshes child is restored to this value when flashing stops.
    /// </summary>
    [HideInInspector]
    public int carNormalLayer;
    public NosState nitroState = NosState.None;
    /// <summary>
    /// Enabled by readyGo; init leaves it enabled after its delay only when car.obstacleAI is set.
    /// </summary>
    [HideInInspector]
    public XCar car;
    [HideInInspector]
    public Rigidbody rigid;
    [HideInInspector]
    public Transform trans;
    /// <summary>
    /// Index into roadSystem.pathNodes; resetCar takes the reset height from this node.
    /// </summary>
    [HideInInspector]
    public int curTargetIdx = 0;
    /// <summary>
    /// Counted in Update only while the race is still running for this car, by match type.
    /// </summary>
    [HideInInspector]
    public float totalRunTime = 0.0f;

    [HideInInspector]
    public string carName;
    [HideInInspector]
    public bool eliminated;

    public delegate void NosStateChangeDelegate (NosState st);

    public event NosStateChangeDelegate OnNosStateChanged;

    public enum NosState {
        None = 0,
        Step1,
        Step2
    }

    [HideInInspector]
    public int stayHitRoadSideCount = 0;
    /// <summary>
    /// Player-only timer. Every 20 s it wraps to zero, adds a safe-drive count and tip, and grants
    /// 20 nitro.
    /// </summary>
    [HideInInspector]
    public float safeDriveTime;

    /// <summary>
    /// Set while all four wheels are off the ground; driving then uses the Empty branch, and
    /// CheckException forces the Empty state.
    /// </summary>
    [HideInInspector]
    public bool floating = false;
    /// <summary>
    /// Blocks updateLap from running again until the completion handler it registers clears this
    /// flag.
    /// </summary>
    [HideInInspector]
    public bool lapUpdating = false;
    /// <summary>
    /// True in Step1 and Step2. checkNitroAcc burns nitro only while it is set, and
    /// setNitroState(None) reads it to pick which exhaust effects to show.
    /// </summary>
    public bool nitroAccelerating = false;

    /// <summary>
    /// Velocity magnitude in m/s. In Reverse it is negated and clamped at -20, so the torque curve
    /// and steering see a negative speed.
    /// </summary>
    [HideInInspector]
    public float currentSpeed;
    /// <summary>
    /// carAngle recorded when DriftOver starts. DriftOver returns to Run once
    /// XUtils.Tools.FloatFlagEqual no longer matches carAngle against it.
    /// </summary>
    [HideInInspector]
    public float driftOverAngle;

    /// <summary>
    /// Lower is a better place; updateRankIdx plays a voice line only when the index drops.
    /// </summary>
    [HideInInspector]
    public int rankIdx = 6;

    [HideInInspector]
    public bool collisionSoundPlaying = false;
    //sounds
    [HideInInspector]
    public AudioSource impactSound;

    AudioSource engineSound;
    AudioSource skidSound;
    AudioSource jet1Sound;
    AudioSource jet2Sound;
    AudioSource touchGroundSound;
    [HideInInspector]
    public AudioSource nitroStopSound;

    float lastFloatingEulerX;
    ParticleSystem fxDriftFL;
    ParticleSystem fxDriftFR;
    ParticleSystem fxDriftRL;
    ParticleSystem fxDriftRR;

    XRoadSystem roadSystem;

    /// <summary>
    /// Nitro pool from 0 to 100. addNitro and checkDrift clamp it at 100, and checkNitroAcc clamps
    /// it at 0.
    /// </summary>
    float totalNitro = 0;

    /// <summary>
    /// nitroAcc is added to maxAcceleration to give curMaxAcceleration; currentNitroSpeed is added
    /// to the base top speed; curDriftDis is the player's distance for the current drift chain.
    /// </summary>
    float nitroAcc = 0f;
    float currentNitroSpeed;
    float curMaxAcceleration;
    float curDriftDis;

    /// <summary>
    /// While flashing, driving toggles every renderer every 0.15 s until flashTime, 2 s from
    /// flashCar, runs out.
    /// </summary>
    bool flashing = false;
    float flashTime;
    float flashInterval;

    /// <summary>
    /// curFlyTime is seconds since floatStartTime while airborne; curLap only rises through
    /// updateLap and never goes below 0.
    /// </summary>
    float curFlyTime;
    int curLap;

    /// <summary>
    /// When set, Update blinks the front lights every 0.2 s.
    /// </summary>
    bool flFlashing;
    float flashFLInterval;

    /// <summary>
    /// Degrees per radian, about 57.3; it turns steering's yaw rate from rad/s into deg/s.
    /// </summary>
    float radSpeed = 180.0f / Mathf.PI;

    /// <summary>
    /// Children of the CarEffect instance, shown for 0.3 s by addNitro for matching pickups.
    /// </summary>
    GameObject blueNitroEf;
    GameObject yellowNitroEf;

    /// <summary>
    /// Counts consecutive steps whose next speed is between 0 and 2 m/s; after 60 such steps, about
    /// 1.2 s at the default 0.02 s step, the car is reset.
    /// </summary>
    int stayHitObstacleCount;
    float originNitroAddMaxSpeed = 10f;

    /// <summary>
    /// Updated on every drift step, so updateDriftDis measures only the distance of the latest
    /// step.
    /// </summary>
    Vector3 lastDriftPos = Vector3.one;

    List<Renderer> carAllRenders = new List<Renderer>();

    /// <summary>
    /// updateRankIdx ignores rank changes until readyGo's delayed call sets this to 0, 3 s after
    /// the start.
    /// </summary>
    float showRankDelay = 3f;

    float floatStartTime;
    float floatingEulerX = 0f;
    /// <summary>
    /// -1 means no start smoke. readyGo sets 2, showStartSmoke counts it down, and Fx keeps the
    /// smoke running while it is positive and no drift is active.
    /// </summary>
    float firstStartSmokeTime = -1f;

    /// <summary>
    /// Caches the transform and collects every renderer under the car for flashing. It spawns the
    /// CarEffect prefab under frontRotateCenter, keeps the two nitro pickup effects, and
    /// deactivates every child so that each is shown only on demand.
    /// </summary>
    void Awake () {
        trans = base.transform;
        checkRenders (trans);
        carNormalLayer = LayerMask.NameToLayer ("Vehicle");
        GameObject fxEf = XUtils.Tools.Instantiate (Resources.Load<GameObject> ("CarEffect"), frontRotateCenter, Vector3.zero);
        Transform fxTrans = fxEf.transform;
        blueNitroEf = fxTrans.Find ("NitroBlue").gameObject;
        yellowNitroEf = fxTrans.Find ("NitroYellow").gameObject;
        for (int i = fxTrans.childCount - 1; i >= 0; i--) {
            fxTrans.GetChild (i).gameObject.SetActive (false);
        }
    }

    // Use this for initialization
    void Start () {
        // Falls back to the singleton when no road system was assigned before Start.
        if (roadSystem == null) {
            roadSystem = XRoadSystem.instance;
        }
        // Only the player's materials get the first reflection cubemap of the scene; AI cars have
        // it cleared.
        if (isAI) {
            bodyRenderer.material.SetTexture ("_Cube", null);
            glassRenderer.material.SetTexture ("_Cube", null);
        } else {
            bodyRenderer.material.SetTexture ("_Cube", RaceScene.instance.cubemaps [0]);
            glassRenderer.material.SetTexture ("_Cube", RaceScene.instance.cubemaps [0]);
        }
        // The projector sits 3.5 units above the center of mass, and the 90 degree X rotation
        // points it straight down at the car.
        var proj = Instantiate (XGamePrefabs.instance.projector) as GameObject;
        proj.transform.parent = trans;
        proj.transform.localPosition = COM.localPosition + new Vector3 (0f, 3.5f, -0.2f);
        proj.transform.localRotation = Quaternion.Euler (90, 0f, 0f);

        rigid = this.GetComponent<Rigidbody> ();
        rigid.centerOfMass = COM.localPosition;
        // Measured in world space, so the car's scale at Start sets the wheelbase used by
        // steering.
        wheelBase = Vector3.Distance (frontRotateCenter.position, backRotateCenter.position);
        steerAngleMaxLimit = maxSteerAngle;
        originTopSpeed_ = topSpeedKPH * XConstants.KPH2MPS;
        runningForward = trans.forward;
        // Must run before the smoke emitters are made, because they are offset down by wheelRadius
        // to sit at each wheel's contact point.
        calcWheelData ();

        engineSound = AudioPlayer.Instance.createSoundSource (trans, 5f, 0f,
                                                              engineClip, true, true);

        skidSound = AudioPlayer.Instance.createSoundSource (trans, 5f, 0f,
                                                            skidClip, true, false);
        impactSound = AudioPlayer.Instance.createSoundSource (trans, 5f, 1f, impactClip,
                                                              false, false);
        jet1Sound = AudioPlayer.Instance.createSoundSource (trans, 5f, 1f,
                                                            jet1Clip, false, false);
        jet2Sound = AudioPlayer.Instance.createSoundSource (trans, 5f, 1f,
                                                            jet2Clip, false, false);
        touchGroundSound = AudioPlayer.Instance.createSoundSource (trans, 5f, 1f,
                                                                   touchGroundClip, false, false);

        nitroStopSound = AudioPlayer.Instance.createSoundSource (trans, 5f, 1f, jetStopClip,
                                                                 false, false);

        Transform fxTrans;
        // One drift smoke emitter hangs below each suspension at the bottom of the wheel.
        GameObject smokeOb = XUtils.Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionFL.transform, Vector3.up * -wheelRadius);
        fxDriftFL = smokeOb.GetComponent<ParticleSystem> ();
        smokeOb = XUtils.Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionFR.transform, Vector3.up * -wheelRadius);
        fxDriftFR = smokeOb.GetComponent<ParticleSystem> ();
        smokeOb = XUtils.Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionRL.transform, Vector3.up * -wheelRadius);
        fxDriftRL = smokeOb.GetComponent<ParticleSystem> ();
        smokeOb = XUtils.Tools.Instantiate (XGamePrefabs.instance.fxDriftSmoke, suspensionRR.transform, Vector3.up * -wheelRadius);
        fxDriftRR = smokeOb.GetComponent<ParticleSystem> ();

        GameObject obj = null;
        // AI cars use a separate exhaust prefab and get no screen speed effects, so fastSpeedFx,
        // nitro1SpeedFx and nitro2SpeedFx stay unset for them unless assigned in the inspector.
        if (isAI) {
            obj = Resources.Load<GameObject> ("NitroFxAI");
        } else {
            fxTrans = XUtils.Tools.Instantiate (Resources.Load<GameObject> ("FastSpeedFx"), fastSpeedFxPos, Vector3.zero, Quaternion.identity, Vector3.one).transform;
            fastSpeedFx = fxTrans.Find ("TopSpeed").gameObject;
            nitro1SpeedFx = fxTrans.Find ("Nitro1").gameObject;
            nitro2SpeedFx = fxTrans.Find ("Nitro2").gameObject;
            obj = Resources.Load<GameObject> ("NitroFx");
        }

        // One effect set per exhaust pipe; each instance provides a Fire, a Nitro1 and a Nitro2
        // child, and the three arrays keep the same index per pipe.
        int fxCount = exhaustPipePos.Length;
        fxRunNitro = new GameObject[fxCount];
        fxAccNitro1 = new GameObject[fxCount];
        fxAccNitro2 = new GameObject[fxCount];

        for (int i = 0; i < fxCount; i++) {
            fxTrans = XUtils.Tools.Instantiate (obj, exhaustPipePos [i], Vector3.zero, Quaternion.identity, Vector3.one).transform;
            fxRunNitro [i] = fxTrans.Find ("Fire").gameObject;
            fxAccNitro1 [i] = fxTrans.Find ("Nitro1").gameObject;
            fxAccNitro2 [i] = fxTrans.Find ("Nitro2").gameObject;
        }

        // Runs only after the effect arrays exist, because init calls setNitroState, which toggles
        // them.
        init ();

        roadLowestPos = XRoadSystem.instance.lowestBounds.min;

        // The car stays idle until the component is enabled again; readyGo itself only enables the
        // car component.
        this.enabled = false;
    }

    public void Update () {
        //steering wheel
        float rote = 360f * (currentSpeed * Time.deltaTime / wheelPerimeter);
        // Spin follows the distance travelled: at 20 m/s over 0.02 s with a 2 m perimeter, rote =
        // 360 × 0.4 / 2 = 72 degrees.
        wheelFL.Rotate (rote, 0, 0, Space.Self);
        wheelFR.Rotate (rote, 0, 0, Space.Self);
        wheelRL.Rotate (rote, 0, 0, Space.Self);
        wheelRR.Rotate (rote, 0, 0, Space.Self);
        float forwardAngle_;
        float transAngle_;
        float deltayAngle;
        float steerAngleFinal;
        // deltayAngle is the yaw of the body relative to runningForward; in a drift the front
        // wheels are turned by its negative so that they point along the travel direction.
        transAngle_ = trans.eulerAngles.y;
        forwardAngle_ = Quaternion.LookRotation (runningForward).eulerAngles.y;
        deltayAngle = Mathf.DeltaAngle (forwardAngle_, transAngle_);

        steerAngleFinal = steerAngle;
        if (state == CarState.Drift || state == CarState.DriftOver) {
            steerAngleFinal = -deltayAngle;
        }

        wheelFL.localEulerAngles = new Vector3 (wheelFL.localEulerAngles.x, steerAngleFinal - wheelFL.localEulerAngles.z, wheelFL.localEulerAngles.z);
        wheelFR.localEulerAngles = new Vector3 (wheelFR.localEulerAngles.x, steerAngleFinal - wheelFR.localEulerAngles.z, wheelFR.localEulerAngles.z);

        // Elimination matches time until the car is eliminated, guide mode times until the level
        // completes, and other matches time until the lap count is reached.
        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination) {
            if (!eliminated) {
                totalRunTime += Time.deltaTime;
            }
        } else if (LocalDB.hasForceGuide) {
            if (!GameUI.levelComplete) {
                totalRunTime += Time.deltaTime;
            }
        } else if (curLap < XGlobal.instance.curCfgMatch.lap) {
            totalRunTime += Time.deltaTime;
        }
        if (flFlashing) {
            flashFrontLight ();
        }

        // The player's top-speed effect appears above 200 km/h only when no nitro step is active,
        // because the nitro effects have their own speed visuals.
        if (!isAI) {
            if (currentSpeedKPH > 200f) {
                if (!fastSpeedFx.activeSelf && nitroState != NosState.Step1 && nitroState != NosState.Step2) {
                    fastSpeedFx.SetActive (true);
                }
            } else if (fastSpeedFx.activeSelf) {
                fastSpeedFx.SetActive (false);
            }
        }
    }

    public void FixedUpdate () {
        accExtend = 0;
        // Speed is measured before anything else, so every later step in this method works from
        // this step's physics velocity.
        currentSpeed = rigid.velocity.magnitude;
        if (state == CarState.Reverse) {
            this.currentSpeed = -this.currentSpeed;
            if (this.currentSpeed < -20f) {
                this.currentSpeed = -20f;
            }
        }
        this.currentSpeedKPH = this.currentSpeed * 3.6f;
        // In normal driving the travel direction is locked to the body; only Drift and DriftOver
        // let the two separate.
        if (state == CarState.Run || state == CarState.Empty) {
            //轮胎顺着顺着车辆转
            runningForward = trans.forward;
        }
        // The pivot and carAngle must be updated before steering and checkDrift, which both rotate
        // around the pivot and read the angle.
        updateRotCenter ();
        carAngle = calcCarAngle ();
        carAngleABS = Mathf.Abs (carAngle);
        // checkDrift runs before isBraking is refreshed below, so its test of !isBraking together
        // with pressed fires only on the first step the brake is pressed.
        steering ();
        checkDrift ();
        if (inputBrake != null) {
            brakeValue = inputBrake.inputValue;
        }
        // Brake lights are switched only when the braking state changes, not on every step.
        bool b = inputBrake && inputBrake.pressed;
        if (b != isBraking) {
            isBraking = b;
            Lighting ();
        }
        // Braking always cancels any active nitro step.
        if (isBraking) {
            setNitroState (NosState.None);
        }
        driving ();
        Sound ();
        Fx ();
        CheckException ();
    }

    /// <summary>
    /// Starts the race: unfreezes the physics, turns on full throttle, clears transient state and
    /// enters Run, which also flashes the exhaust fire.
    /// </summary>
    public void readyGo () {
        rigid.isKinematic = false;
        autoGas = true;
        car.enabled = true;
        initState ();
        SetState (CarState.Run);
        // Non-obstacle AI cars start their first boost after a random 0.5–3 s delay.
        if (isAI) {
            if (!car.obstacleAI) {
                //NitroFx On
                StartCoroutine (DelayInvoke.start (() => {
                    setNitroState (NosState.Step1);
                }, Random.Range (0.5f, 3f)));
            }
        }
        else {
            StartCoroutine (DelayInvoke.start (() => {
                showRankDelay = 0;
            }, showRankDelay));
        }
        // Racers other than obstacle cars get 2 s of wheel smoke at launch.
        if (!car.obstacleAI) {
            firstStartSmokeTime = 2f;
            StartCoroutine(showStartSmoke());
        }
    }

    IEnumerator showStartSmoke()
    {
		// Ticks once per physics step; 2 s at the default 0.02 s step gives about 100 iterations.
		while(firstStartSmokeTime > 0)
        {
			firstStartSmokeTime -= Time.fixedDeltaTime;
            showSmokeFx();
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Resets nitro to None with force, so the exhaust effects are reset, and hides the screen
    /// speed effects, which are null for AI cars. It then sets the starting nitro and schedules the
    /// freeze.
    /// </summary>
    void init () {
        originNitroAddMaxSpeed = nitroAddMaxSpeed * XConstants.KPH2MPS;
        setNitroState (NosState.None, true);
        if (fastSpeedFx != null) {
            fastSpeedFx.SetActive (false);
        }
        if (nitro1SpeedFx != null) {
            nitro1SpeedFx.SetActive (false);
        }
        if (nitro2SpeedFx != null) {
            nitro2SpeedFx.SetActive (false);
        }
        // A full tank at the start applies only once; the global flag is cleared so that later
        // restarts use the normal amount.
        if (XGlobal.fullNitroStart && !isAI) {
            XGlobal.fullNitroStart = false;//重开后重置，不循环
            totalNitro = 100f;
        } else {
            totalNitro = 30.000002f;
        }

        if (!isAI) {
            GameUI.instance.updateNitroBar (totalNitro, false);
        }

        initState ();

        // 2 s after setup the car is stopped and made kinematic with the throttle off, so that it
        // waits on the grid until readyGo.
        StartCoroutine(DelayInvoke.start(() =>
        {
            rigid.velocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;
            rigid.isKinematic = true;
            autoGas = false;
            car.enabled = car.obstacleAI;
        }, 2f));

        nightLightL.gameObject.SetActive (nightLightOn);
        nightLightR.gameObject.SetActive (nightLightOn);
        frontLightL.gameObject.SetActive (false);
        frontLightR.gameObject.SetActive (false);

        // The minimap marker is lifted to local height 100 for AI and 150 for the player, so the
        // player's marker sits above the others; obstacle cars get no marker.
        var mapPoint = trans.Find ("MapCarPoint");
        if (mapPoint != null) {
            var pos = mapPoint.localPosition;
            var mat = mapPoint.GetComponent<MeshRenderer> ().material;
            if (isAI) {
                if (car.obstacleAI) {
                    mapPoint.gameObject.SetActive (false);
                } else {
                    mapPoint.gameObject.SetActive (true);
                    mat.color = XGlobal.XReadOnly.RACER_MAP_COLOR;
                }
                pos.y = 100f;
            } else {
                mapPoint.gameObject.SetActive (true);
                mat.color = XGlobal.XReadOnly.PLAYER_MAP_COLOR;
                pos.y = 150f;
            }
            mapPoint.localPosition = pos;
        }

        bool needReduceMass = false;
        if (needReduceMass) {
            rigid.mass *= 0.1f;
        }

        // Each suspension is told whether this car is the player's.
        suspensionFL.init (needReduceMass, !isAI);
        suspensionFR.init (needReduceMass, !isAI);
        suspensionRL.init (needReduceMass, !isAI);
        suspensionRR.init (needReduceMass, !isAI);
    }

    /// <summary>
    /// Removes the handler before adding it, so repeated calls leave exactly one subscription.
    /// </summary>
    public void resetInputNitro () {
        if (inputNitro != null) {
            inputNitro.OnPressDown -= inputNitroPressed;
            inputNitro.OnPressDown += inputNitroPressed;
        }
    }

    /// <summary>
    /// The car pivots about the rear axle in normal driving and about the midpoint of the two
    /// centers in a drift, so a drifting body swings around its middle.
    /// </summary>
    void updateRotCenter () {
        if (state == CarState.Drift) {
            steerRotCenter = Vector3.Lerp (backRotateCenter.position, frontRotateCenter.position, 0.5f);
        } else if (state == CarState.DriftOver) {
            steerRotCenter = Vector3.Lerp (backRotateCenter.position, frontRotateCenter.position, 0.5f);
        } else {
            steerRotCenter = backRotateCenter.position;
        }
    }

    /// <summary>
    /// ToAngleAxis gives an unsigned angle; the sign comes from the axis's up component. For
    /// example, a body yawed 20 degrees right of runningForward gives an axis pointing up and +20.
    /// </summary>
    float calcCarAngle () {
        Quaternion qq = Quaternion.FromToRotation (runningForward, trans.forward);
        float m_r_angle_; Vector3 m_r_axis;
        qq.ToAngleAxis (out m_r_angle_, out m_r_axis);
        var angle = m_r_axis.y > 0f ? m_r_angle_ : -m_r_angle_;
        return angle;
    }

    /// <summary>
    /// The radius is the Y extent of the rear-left wheel's renderer bounds; a 0.35 radius gives a
    /// perimeter of about 2.2.
    /// </summary>
    void calcWheelData () {
        wheelRadius = wheelRL.GetComponent<MeshRenderer> ().bounds.extents.y;
        wheelPerimeter = wheelRadius * 2f * Mathf.PI;
    }

    /// <summary>
    /// steerValue is right input minus left, and values inside ±0.01 count as no steering. The
    /// limit comes from steerLimitCurve at the speed ratio, and steerAngle is that limit times
    /// steerValue.
    /// </summary>
    void steering () {
        //get steer value
        if (inputSteerR != null) {
            steerValue = inputSteerR.inputValue;
        }
        if (inputSteerL != null) {
            steerValue -= inputSteerL.inputValue;
        }
        if (steerValue < 0.01f && steerValue > -0.01f) {
            steerDirection = SteerDirection.None;
            isSteering = false;
            steeringAngle = 0f;
            return;
        }
        isSteering = true;
        steerDirection = steerValue > 0f ? SteerDirection.Right : SteerDirection.Left;
        //calculate steering limit
        steerAngleMaxLimit = maxSteerAngle * steerLimitCurve.Evaluate (currentSpeed / topSpeed);

        // finally steering angle
        steerAngle = steerAngleMaxLimit * steerValue;

        // Bicycle model: radius = wheelBase / sin(angle). With a 2.5 m wheelbase and 10 degrees, R
        // ≈ 14.4 m; at 30 m/s the yaw rate is 30/14.4 ≈ 2.08 rad/s ≈ 119 deg/s, or about 2.4
        // degrees per 0.02 s step.
        float radius = wheelBase / Mathf.Sin (steerAngle * Mathf.Deg2Rad);
        //设定每秒进行的角度 前提：转弯内半径没有变化
        steerAngleSpeed = ((currentSpeed) / radius) * radSpeed;
        //计算每一帧旋转的角度
        float deltaAngle = steerAngleSpeed * Time.fixedDeltaTime;

        // The sign of the yaw comes from both the steer angle and currentSpeed, so a negative
        // speed in Reverse turns the car the other way, as a real car does.
        steeringAngle += deltaAngle;

        // In Run, Empty and Reverse the body itself rotates about the pivot and runningForward
        // follows it.
        if (state == CarState.Run || state == CarState.Empty) {
            trans.RotateAround (steerRotCenter, trans.up, deltaAngle);
            runningForward = trans.forward;
        } else if (state == CarState.Reverse) {
            trans.RotateAround (steerRotCenter, trans.up, deltaAngle);
            runningForward = trans.forward;
        } else if (state == CarState.Drift) {
            // In a drift only the travel direction turns, at 1.1 times the yaw, while the body is
            // left alone; checkDrift rotates the body on its own.
            Quaternion qq = Quaternion.AngleAxis (deltaAngle * 1.1f, trans.up);
            runningForward = qq * runningForward;
        } else if (state == CarState.DriftOver) {
            Quaternion qq = Quaternion.AngleAxis (deltaAngle * 1.1f, trans.up);
            runningForward = qq * runningForward;
        }

        // Turning drag: half the last acceleration times cos(steer angle), plus 10% of
        // curMaxAcceleration. For example, 10 at 10 degrees gives 4.92 + 1.5 = 6.42 subtracted.
        accExtend -= (currentAcceleration * 0.5f * Mathf.Cos (steerAngle * Mathf.Deg2Rad) +
            curMaxAcceleration * 0.1f);
    }

    void driving () {
        // set car acceleration
        if (flashing) {
            // Counts down the flash from flashCar; each renderer toggle follows the first
            // renderer's current enabled state.
            flashTime -= Time.fixedDeltaTime;
            if (flashTime < 0) {
                flashCar (false);
            } else {
                flashInterval -= Time.fixedDeltaTime;
                if (flashInterval < 0) {
                    flashInterval = 0.15f;
                    updateRenderState (!carAllRenders [0].enabled);
                }
            }
        }
        // Without auto gas, zero throttle forces Empty, and any throttle in Empty returns the car
        // to Run.
        if (!autoGas) {
            if (inputGas == null || inputGas.inputValue == 0f) {
                SetState (CarState.Empty);
            } else if (inputGas != null && inputGas.inputValue > 0.0001f && state == CarState.Empty) {
                SetState (CarState.Run);
            }
        }

        // Must run before the acceleration choice so that nitroAcc and curMaxAcceleration are
        // current for this step.
        checkNitroAcc ();
        // When coasting or airborne, braking decelerates; otherwise emptyAcc plus any nitro
        // acceleration applies.
        if (state == CarState.Empty || floating) {
            if (isBraking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                currentAcceleration = emptyAcc + nitroAcc;
            }
            if (currentSpeed > topSpeed) {
                currentAcceleration = emptyAcc;
            }
        } else if (state == CarState.Run) {
            // In Run the acceleration is recomputed only below topSpeed; the overspeed check after
            // the state branches replaces it with emptyAcc.
            if (isBraking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                //ready run accelerate
                if (currentSpeed < topSpeed) {
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                }
                //apply steering
                currentAcceleration += accExtend;
                //if just empty mode , off throttle
                if (!autoGas) {
                    // With manual gas the final acceleration scales with the throttle, so a
                    // half-pressed throttle gives half the drive.
                    currentAcceleration *= inputGas == null ? 0f : inputGas.inputValue;
                }
            }
        } else if (state == CarState.DriftOver) {
            if (isBraking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else {
                currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                currentAcceleration += accExtend;
                // Forward drive in DriftOver is reduced by the body angle; at 30 degrees cos gives
                // about 0.87 of full drive.
                if (currentAcceleration > 0f) {
                    currentAcceleration *= Mathf.Cos (carAngleABS * Mathf.Deg2Rad);
                }
            }
        } else if (state == CarState.Drift) {
            // Before the body reaches its full angle a drift accelerates like Run; after that the
            // fixed driftAcceleration applies.
            if (isBraking) {
                currentAcceleration = -Mathf.Abs (brakeValue * brakeAcceleration);
            } else if (!driftInMaxAngle) {
                //do accelerate in drift mode
                if (currentSpeed < topSpeed) {
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                }
                currentAcceleration += accExtend;
                if (!autoGas) {
                    currentAcceleration *= inputGas == null ? 0f : inputGas.inputValue;
                }
            } else {
                currentAcceleration = driftAcceleration;
            }
        } else if (state == CarState.Reverse) {
            // currentSpeed is negative here, so holding the brake gives a negative acceleration
            // that drives the car further backward, while releasing it pushes the speed back
            // toward zero and returns the car to Run.
            float reverseSpeed = topSpeed / 5;
            if (currentSpeed >= reverseSpeed) {
                currentSpeed = reverseSpeed;
                currentAcceleration = 0;
            } else {
                if (isBraking) {
                    //do break
                    currentAcceleration = -curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                } else {
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate (currentSpeed / topSpeed);
                }
            }
            currentAcceleration += accExtend;
            if (!autoGas) {
                currentAcceleration *= inputGas == null ? 0f : inputGas.inputValue;
            }
        }

        // Above the current top speed the car coasts down, and speed is capped at base plus twice
        // the nitro bonus; 300 km/h with 20 km/h of nitro caps at about 83.3 + 11.1 = 94.4 m/s.
        if (currentSpeed > topSpeed) {
            if (currentSpeed > originTopSpeed_ + originNitroAddMaxSpeed * 2f) {
                currentSpeed = originTopSpeed_ + originNitroAddMaxSpeed * 2f;
            }
            currentAcceleration = emptyAcc;
        }

        // One explicit Euler step of speed. A result below -0.1 switches to Reverse, and any other
        // result while in Reverse returns to Run.
        float tmpCurSpeed = currentSpeed + currentAcceleration * Time.fixedDeltaTime;
        if (tmpCurSpeed < -0.1f) {
            SetState (CarState.Reverse);
            stayHitObstacleCount = 0;
        } else {
            if (state == CarState.Reverse) {
                SetState (CarState.Run);
            }
            if (tmpCurSpeed > 0) {
                // A car crawling below 2 m/s for more than 60 consecutive steps is treated as
                // stuck and put back on the road.
                if (tmpCurSpeed < 2f) {
                    stayHitObstacleCount += 1;
                    if (stayHitObstacleCount > 60) {
                        stayHitObstacleCount = 0;
                        resetCar ();
                    }
                } else {
                    stayHitObstacleCount = 0;
                }
            }
        }

        Vector3 dir = runningForward;

        // Coasting keeps only horizontal motion; airborne cars change speed three times as fast.
        if (state == CarState.Empty) {
            dir.y = 0;
            dir.Normalize ();
            var curVel = rigid.velocity;
            curVel.y = 0;
            if (floating) {
                currentAcceleration *= 3f;
            }
            tmpCurSpeed = curVel.magnitude + currentAcceleration * Time.fixedDeltaTime;
        }

        var finalVel = dir * tmpCurSpeed;
        // Vertical velocity is left to the physics engine, with the fall speed capped at 15 m/s.
        var finalY = rigid.velocity.y;
        if (finalY < -15f) {
            finalY = -15f;
        }
        rigid.velocity = new Vector3 (finalVel.x, finalY, finalVel.z);

        // The safe-drive reward applies only to the player's car.
        if (!isAI) {
            safeDriveTime += Time.fixedDeltaTime;
            if (safeDriveTime > 20f) {
                safeDriveTime = 0f;
                GameUI.instance.safeDriveCount++;
                GameUI.instance.resetTip (GameUI.TipType.SafeDrive, true);
                addNitro (20f, Item.ItemType.None);
            }
        }
    }

    /// <summary>
    /// Rotates the body so that carAngle reaches the target, but never against the drift direction:
    /// a left drift accepts only negative deltas and a right drift only positive ones.
    /// </summary>
    void SetCarAngular (float angular) {
        float deltaAngle = angular - carAngle;
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0f) ||
            (driftDirection == SteerDirection.Right && deltaAngle < 0f)) {
            return;
        }
        trans.RotateAround (steerRotCenter, trans.up, deltaAngle);
    }

    /// <summary>
    /// Same direction guard as SetCarAngular, but applies a relative rotation step.
    /// </summary>
    void OffsetCarAngular (float deltaAngle) {
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0f) ||
            (driftDirection == SteerDirection.Right && deltaAngle < 0f)) {
            return;
        }
        trans.RotateAround (steerRotCenter, trans.up, deltaAngle);
    }

    /// <summary>
    /// Setting the current state again does nothing, so the event and the entry side effects happen
    /// only on real changes.
    /// </summary>
    public void SetState (CarState st) {
        if (state == st) {
            return;
        }
        if (OnStateChanged != null) {
            OnStateChanged (st);
        }
        CarState stLast = state;
        state = st;
        // Entering Empty, Run or Reverse stops the skid sound, Run also clears the player's drift
        // tip and flashes the exhaust fire, and Reverse cancels nitro.
        switch (state) {
            case CarState.Empty:
                if (skidSound != null) {
                    skidSound.Stop ();
                }
                break;
            case CarState.Run:
                if (skidSound != null) {
                    skidSound.Stop ();
                }
                if (!isAI) {
                    GameUI.instance.resetTip (GameUI.TipType.DriftDis, false);
                }
                drawRunFire ();
                break;
            case CarState.Reverse:
                if (skidSound != null) {
                    skidSound.Stop ();
                }
                setNitroState (NosState.None);
                break;
            case CarState.Drift:
                InitialDrift (stLast);
                break;
            case CarState.DriftOver:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The drift target angle and direction follow the sign of steerValue, so negative input means
    /// a left drift with a negative target.
    /// </summary>
    void InitialDrift (CarState lastSt) {
        driftCarAngleEnd = driftCarAngleMax;
        if (steerValue < 0f) {
            driftCarAngleEnd = -driftCarAngleEnd;
        }
        driftDirection = steerValue < 0f ? SteerDirection.Left : SteerDirection.Right;
        driftInMaxAngle = false;
        lastDriftPos = trans.position;
        if (!isAI) {
            if (skidSound != null) {
                skidSound.Play ();
                float volume = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax) * LocalDB.soundVolume;
                skidSound.volume = volume;
            }
            GameUI.instance.resetTip (GameUI.TipType.DriftDis, true);
        }
        // A drift restarted from DriftOver keeps its distance, so chained drifts add to one
        // running total.
        if (lastSt != CarState.DriftOver) {
            curDriftDis = 0;
        }
    }

    /// <summary>
    /// Run enters Drift when the brake is first pressed while steering. Drift rotates the body
    /// toward its target and earns nitro. DriftOver swings the body back or re-enters Drift.
    /// </summary>
    void checkDrift () {
        if (state == CarState.Run) {
            if (isSteering) {
                if (!isBraking && inputBrake && inputBrake.pressed) {
                    SetState(CarState.Drift);
                }
            }
        } else if (state == CarState.Drift) {
            // Runs before the clamp, so drift distance can briefly push the pool past 100 before
            // it is limited below.
            updateDriftDis();
            if (!isAI) {
                GameUI.instance.updateDriftDis(curDriftDis);
                GameUI.instance.updateNitroBar(totalNitro, false);
            }

            if (totalNitro > 100f) {
                totalNitro = 100f;
            }

            // Body rotation speed comes from the curve at the angle ratio; at 15 of 30 degrees the
            // rate is curve(0.5) × 120 deg/s, applied over one fixed step.
            float carAngleRate = Mathf.Abs(carAngle) / driftCarAngleMax;
            float deltaAngularSpeed = driftAngularSpeedCurve.Evaluate (carAngleRate) * driftAngularSpeed;
            float deltaAngle = deltaAngularSpeed * Time.fixedDeltaTime;

            deltaAngle = driftDirection == SteerDirection.Left ? -deltaAngle : deltaAngle;
            // Below the target the body is nudged by one step; at or past it, the body is set
            // straight to the target.
            if ((driftDirection == SteerDirection.Right && carAngle < driftCarAngleEnd) ||
                (driftDirection == SteerDirection.Left && carAngle > driftCarAngleEnd)) {
                OffsetCarAngular (deltaAngle);
            } else {
                SetCarAngular (driftCarAngleEnd);
            }
            driftInMaxAngle = carAngleRate > 0.9f;
            // Releasing or reversing the steer input, or falling below the minimum drift speed,
            // ends the drift.
            if (steerDirection != driftDirection || currentSpeedKPH < driftMinSpeed) {
                SetState (CarState.DriftOver);
                driftOverAngle = carAngle;
            }
            lastDriftPos = trans.position;
            if (skidSound != null) {
                float volume = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax) * LocalDB.soundVolume;
                skidSound.volume = volume;
            }
        } else if (state == CarState.DriftOver) {
            // Any mismatch with the stored angle ends the recovery at once.
            if (!XUtils.Tools.FloatFlagEqual (carAngle, driftOverAngle)) {
                SetState (CarState.Run);
                return;
            }
            updateDriftDis();

            // Counter-steering while the body is still angled past the redrift threshold starts a
            // new drift in the opposite direction.
            if ((driftDirection == SteerDirection.Left && steerValue > 0.0001f) ||
                (driftDirection == SteerDirection.Right && steerValue < -0.0001f)) {
                if (carAngleABS > driftCarAngleMax * redriftAnglePercent) {
                    SetState(CarState.Drift);
                    return;
                }
            }
            // The body rotates back toward the travel direction, negative when carAngle is
            // positive.
            float deltaTime = driftOverAngularSpeed * Time.fixedDeltaTime *
                driftAngularSpeedCurve.Evaluate (carAngleABS / driftCarAngleMax);
            if (carAngle > 0) {
                deltaTime = -deltaTime;
            }
            trans.RotateAround (steerRotCenter, trans.up, deltaTime);
            // The travel direction turns by the opposite amount, scaled by the ratio, so body and
            // runningForward close in on each other.
            runningForward = Quaternion.AngleAxis (-deltaTime * (driftOverAntiSpeed / driftOverAngularSpeed), trans.up) * runningForward;
            if (skidSound != null) {
                float volume = Mathf.Lerp (0f, 1f, carAngleABS / driftCarAngleMax) * LocalDB.soundVolume;
                skidSound.volume = volume;
            }
            lastDriftPos = trans.position;
        }
    }

    /// <summary>
    /// Adds the distance since the last drift step; only the player's statistics record it, but
    /// every car earns nitro from it.
    /// </summary>
    void updateDriftDis () {
        float distance = Vector3.Distance (lastDriftPos, trans.position);

        if (!isAI) {
            GameUI.instance.totalDriftDis += distance;
            curDriftDis += distance;
        }
        // With the default factor, 0.6 m of drift in one step adds 0.6 nitro.
        totalNitro += distance * driftDistanceToNitro;
    }

    void Sound () {
        // The engine sound is updated only every third physics step.
        soundTimer += 1;
        if (soundTimer < 3) {
            return;
        }
        soundTimer = 0;
 
        if (engineSound != null) {
            float targetVolume = 0;
            if (state != CarState.Reverse) {
                targetVolume = Mathf.Lerp (engineSound.volume, Mathf.Clamp (1, 0.35f, 0.6f), Time.deltaTime * 5);
            } else {
                targetVolume = Mathf.Lerp (engineSound.volume, Mathf.Clamp (Mathf.Abs (1), 0.35f, 0.6f), Time.deltaTime * 5);
            }
            //油门改变音高
            engineSound.pitch = Mathf.Lerp (engineSound.pitch, Mathf.Lerp (1, 2, currentSpeed / topSpeed), Time.deltaTime * 5);
            // Engine pitch eases from 1 at standstill toward 2 at top speed, so at half speed it
            // heads for 1.5; the volume is scaled by the global sound volume.
            targetVolume *= LocalDB.soundVolume;
            engineSound.volume = targetVolume;
        }
    }

    void Fx () {
        if (state == CarState.Drift || state == CarState.DriftOver) {
            float carAngleRate = carAngleABS / driftCarAngleMax;
            // Smoke shows only when the body angle passes 10% of the maximum, 3 degrees with the
            // default 30.
            if (carAngleRate > 0.1f) {
                showSmokeFx ();
                return;
            }
        } else if (firstStartSmokeTime > 0f) {
            // Outside drifts the start smoke is left running until its timer ends.
            return;
        }
        if (fxDriftFL.isPlaying) {
            fxDriftFL.Stop ();
        }
        if (fxDriftFR.isPlaying) {
            fxDriftFR.Stop ();
        }
        if (fxDriftRL.isPlaying) {
            fxDriftRL.Stop ();
        }
        if (fxDriftRR.isPlaying) {
            fxDriftRR.Stop ();
        }
    }

    void showSmokeFx()
    {
        // Each emitter faces backward along the travel direction, not along the body.
        Vector3 forward = -runningForward;
        fxDriftFL.transform.forward = forward;
        fxDriftFR.transform.forward = forward;
        fxDriftRL.transform.forward = forward;
        fxDriftRR.transform.forward = forward;
        if (!fxDriftFL.isPlaying) {
            fxDriftFL.Play ();
        }
        if (!fxDriftFR.isPlaying) {
            fxDriftFR.Play ();
        }
        if (!fxDriftRL.isPlaying) {
            fxDriftRL.Play ();
        }
        if (!fxDriftRR.isPlaying) {
            fxDriftRR.Play ();
        }
    }

    /// <summary>
    /// Brake lights follow isBraking.
    /// </summary>
    void Lighting () {
        brakeLightL.gameObject.SetActive (isBraking);
        brakeLightR.gameObject.SetActive (isBraking);
    }

    void CheckException () {
        //check car floating
        float deltaX;
		var pos = trans.position;
        // A car that falls below the road's lowest bounds is reset at once.
        if (pos.y < roadLowestPos.y - 1f) {
			resetCar();
            return;
        } else {
            // All four wheels off the ground counts as airborne; the first such step only marks
            // the start time.
            if (!suspensionFL.isTouchGround && !suspensionFR.isTouchGround && !suspensionRL.isTouchGround && !suspensionRR.isTouchGround) {
                if (floating) {
                    curFlyTime = Time.time - floatStartTime;
                    // Airborne time earns 10 nitro per second.
                    addNitro (Time.fixedDeltaTime * 10f, Item.ItemType.None, false);
                    if (curFlyTime > maxFloatTime) {
                        resetCar ();
                        return;
                    }
                    if (!isAI) {
                        GameUI.instance.updateFlyTime (curFlyTime);
                    }
                    // The pitch eases toward -7 degrees at ten times the gap per second; from 20
                    // degrees the gap is -27, giving a -5.4 degree step at 0.02 s. Angular
                    // velocity is cleared so that physics does not fight this.
                    deltaX = Mathf.DeltaAngle (trans.eulerAngles.x, -7f);
                    trans.Rotate (Vector3.right, deltaX * Time.fixedDeltaTime * 10f, Space.Self);
					rigid.angularVelocity = Vector3.zero;
                } else {
                    floating = true;
                    floatStartTime = Time.time;
                    if (!isAI) {
                        GameUI.instance.resetTip (GameUI.TipType.FlyTime, true);
                    }
                }
            } else {
                // On landing, the player hears the touch-down sound and the flight time is added
                // to the totals.
                if (floating) {
                    if (touchGroundSound != null && !isAI) {
                        touchGroundSound.Play ();
                    }
                    floating = false;
                    SetState (CarState.Run);
                    if (!isAI) {
                        GameUI.instance.totalFlyTime += curFlyTime;
                        GameUI.instance.resetTip (GameUI.TipType.FlyTime, false);
                    }
                    curFlyTime = 0;
                }
            }
        }

        // Airborne cars are forced into Empty; a drifting body is first snapped to the travel
        // direction so that no drift angle remains.
        if (floating && state != CarState.Empty) {
            if (state == CarState.Drift || state == CarState.DriftOver) {
                trans.forward = runningForward;
            }
            SetState (CarState.Empty);
        }
    }

    /// <summary>
    /// Stops flashing state, enters Run, cancels nitro, then places the car on the road spline at
    /// the point nearest its position, taking the height from the current target node.
    /// </summary>
    public void resetCar () {
        floating = false;
        flashCar (true);
        SetState (CarState.Run);
        setNitroState(NosState.None, true);
        var pos = trans.position;
        // The height is adjusted first so that the spline lookup uses a point on the current
        // node's level.
        pos.y = roadSystem.pathNodes [curTargetIdx].position.y;
        float t = roadSystem.getPassedTimeOnSpline (pos);
        Vector3 p = roadSystem.getPositionOnSpline (t);
        p.y += 0.1f;
        trans.position = p;
        Vector3 euler = roadSystem.getRotationOnSpline (t).eulerAngles;
        // The spline rotation is turned 180 degrees on anticlockwise tracks, and pitch and roll
        // are zeroed so that the car sits level.
        if (roadSystem.antiClockwise) {
            euler.y += 180f;
        }
        euler.x = 0;
        euler.z = 0;
        trans.eulerAngles = euler;
        if (car.isActiveAndEnabled) {
            car.resetPos ();
        }
        // Restarts at half the base top speed plus a random integer from -15 to 14 km/h; 300 km/h
        // gives about 41.7 ± 4.2 m/s.
        rigid.velocity = runningForward * (originTopSpeed_ * 0.5f + UnityEngine.Random.Range (-15, 15) * XConstants.KPH2MPS);
        rigid.angularVelocity = Vector3.zero;
        // Brake input is cleared so that a held brake does not carry over into the reset.
        if (inputBrake != null) {
            inputBrake.inputValue = 0;
            inputBrake.pressed = false;
            isBraking = false;
        }
    }

    /// <summary>
    /// Showing is skipped if the fire is already visible; otherwise the fire is shown and hidden
    /// again 0.5 s later by a call with false.
    /// </summary>
    void drawRunFire (bool show = true) {
        if (fxRunNitro.Length < 1 || (show && fxRunNitro [0].activeSelf)) {
            return;
        }
        for (int i = fxRunNitro.Length - 1; i >= 0; i--) {
            if (fxRunNitro [i] != null) {
                fxRunNitro [i].SetActive (show);
            }
        }
        if (show) {
            StartCoroutine (DelayInvoke.start (() => {
                drawRunFire (false);
            }, 0.5f));
        }
    }

    void inputNitroPressed (XCarInput input) {
        // Nitro presses need a non-empty pool; each press moves None to Step1 and Step1 to Step2,
        // and a press in Step2 does nothing.
        if (totalNitro < 0.001f) {
            return;
        }
        if (nitroState == NosState.None) {
            setNitroState (NosState.Step1);
            // Starting a boost ends any drift.
            if (state == CarState.Drift || state == CarState.DriftOver) {
                SetState (CarState.Run);
            }
        } else if (nitroState == NosState.Step1) {
            setNitroState (NosState.Step2);
        }
    }

    /// <summary>
    /// The event fires only on a real change, but the effects below run on every call, even when
    /// the state is the same.
    /// </summary>
    public void setNitroState (NosState st, bool force = false) {
        if (OnNosStateChanged != null && nitroState != st) {
            OnNosStateChanged (st);
        }
        nitroState = st;
        switch (st) {
            case NosState.None:
                nitroAcc = 0f;
                curMaxAcceleration = maxAcceleration;
                // Leaving an active boost, or a forced reset, flashes the exhaust fire and hides
                // both boost effects; otherwise the fire is only hidden.
                if (nitroAccelerating || force) {
                    drawRunFire ();
                    setAccNitro1Active (false);
                    setAccNitro2Active (false);
                } else {
                    drawRunFire (false);
                }
                nitroAccelerating = false;
                if (jet1Sound != null) {
                    jet1Sound.Stop ();
                }
                if (jet2Sound != null) {
                    jet2Sound.Stop ();
                }
                break;
            case NosState.Step1:
                nitroAccelerating = true;
                setAccNitro2Active (false);
                setAccNitro1Active (true);
                if (jet1Sound != null && !isAI) {
                    jet1Sound.Play ();
                }
                break;
            case NosState.Step2:
                nitroAccelerating = true;
                setAccNitro1Active (false);
                setAccNitro2Active (true);
                if (jet1Sound != null) {
                    jet1Sound.Stop ();
                }
                if (jet2Sound != null && !isAI) {
                    jet2Sound.Play ();
                }
                // Every entry into Step2 counts as a perfect nitro in GameUI, for AI cars as well.
                GameUI.instance.perfectNitroCount++;
                GameUI.instance.resetTip (GameUI.TipType.PerfectNitro, true);
                break;
        }
    }

    void setAccNitro1Active (bool show) {
        for (int i = fxAccNitro1.Length - 1; i >= 0; i--) {
            fxAccNitro1 [i].SetActive (show);
        }
        if (!isAI) {
            // Toggling a boost effect always hides the plain top-speed effect for the player.
            fastSpeedFx.SetActive (false);
            nitro1SpeedFx.SetActive (show);
            GameUI.instance.showNitro1Bg (show);
        }
    }

    void setAccNitro2Active (bool show) {
        for (int i = fxAccNitro2.Length - 1; i >= 0; i--) {
            fxAccNitro2 [i].SetActive (show);
        }
        if (!isAI) {
            fastSpeedFx.SetActive (false);
            nitro2SpeedFx.SetActive (show);
            GameUI.instance.showNitro2Bg (show);
        }
    }

    /// <summary>
    /// Burns nitro while a boost is active and sets its extra acceleration and top speed. Step1
    /// gives curMaxAcceleration 15 + 5 = 20 with the defaults. Running dry ends the boost and plays
    /// the stop sound for the player.
    /// </summary>
    public void checkNitroAcc () {
        if (nitroAccelerating) {
            if (nitroState == NosState.Step1) {
                totalNitro -= nitro1Consume * Time.fixedDeltaTime;
                nitroAcc = nitro1Acceleration;
                currentNitroSpeed = originNitroAddMaxSpeed;
            } else if (nitroState == NosState.Step2) {
                totalNitro -= nitro2Consume * Time.fixedDeltaTime;
                nitroAcc = nitro2Acceleration;
                currentNitroSpeed = originNitroAddMaxSpeed * 2f;
            }
            if (totalNitro < 0f) {
                totalNitro = 0f;
                setNitroState(NosState.None);
                if (nitroStopSound != null && !isAI) {
                    nitroStopSound.Play ();
                }
            }
            curMaxAcceleration = maxAcceleration + nitroAcc;
            if (!isAI) {
                updateUINitroTime++;
                if (updateUINitroTime > 2) {
                    updateUINitroTime = 0;
                    GameUI.instance.updateNitroBar (totalNitro, false);
                }
                
            }
        } else {
            // With no boost, all nitro bonuses are cleared, so topSpeed falls back to the base
            // value.
            currentNitroSpeed = 0f;
            nitroAcc = 0;
            curMaxAcceleration = maxAcceleration;
        }
    }

    public float getSteerValue () {
        return steerValue;
    }

    public float getSteerAngle () {
        return steerAngle;
    }

    public float getSteerAngleSpeed () {
        return steerAngleSpeed;
    }

    public SteerDirection getsSteerDirection () {
        return steerDirection;
    }

    /// <summary>
    /// originTopSpeed_ is the base speed in m/s; this adds the current nitro bonus, 0, one or two
    /// times originNitroAddMaxSpeed.
    /// </summary>
    public float topSpeed {
        get {
            return originTopSpeed_ + currentNitroSpeed;
        }
    }

    public float getSteerAngleMaxLimit () {
        return steerAngleMaxLimit;
    }

    public void updateLap (int addLap) {
        if (lapUpdating) {
            return;
        }
        lapUpdating = true;
        // The flag stays set until the registered completion handler clears it.
        Go.to (curLapDetectList, 0.1f, new GoTweenConfig ()).setOnCompleteHandler ((c) => {
            lapUpdating = false;
        });
        // A lap counts only after enough checkpoints were recorded; addLap may be negative, and
        // the lap count is clamped at 0.
        if (curLapDetectList.Count >= roadSystem.pathNodes.Length - 1) {
            curLap += addLap;
            if (curLap < 0) {
                curLap = 0;
            }
            curLapDetectList.Clear ();
            // Only the player's lap resets the obstacle cars; outside elimination it also updates
            // the lap display and ends the game once the lap target is reached.
            if (!isAI) {
                RaceScene.instance.resetAllObstacleCar ();
                if (XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination) {
                    GameUI.instance.updateLap (curLap);
                    if (curLap >= XGlobal.instance.curCfgMatch.lap) {
                        //completing all laps or timeout does the same thing.
                        GameUI.instance.gameOver ();
                    }
                }
            }
        }
    }

    public void updateRankIdx (int idx) {
        if (!eliminated && !isAI && showRankDelay < 0.05f && rankIdx != idx) {
            GameUI.instance.updateRankIdx (idx, true);
            // Moving up the ranking plays one of four voice lines, each with 25% chance.
            if (idx < rankIdx) {
                string soundName = string.Empty;
                int rand = UnityEngine.Random.Range (0, 100);
                if (rand < 25) {
                    soundName = XGlobal.GameSound.voice_bite_me.ToString ();
                } else if (rand < 50) {
                    soundName = XGlobal.GameSound.voice_get_away_from_me.ToString ();
                } else if (rand < 75) {
                    soundName = XGlobal.GameSound.voice_no_way.ToString ();
                } else {
                    soundName = XGlobal.GameSound.voice_wipe_out.ToString ();
                }
                AudioPlayer.Instance.playSound (soundName);
            }
            rankIdx = idx;
        }
    }

    /// <summary>
    /// Depth-first walk that collects the renderer on this transform and on every descendant.
    /// </summary>
    void checkRenders (Transform obj) {
        if (obj.GetComponent<Renderer> () != null) {
            carAllRenders.Add (obj.GetComponent<Renderer> ());
        }
        for (int i = obj.childCount - 1; i >= 0; i--) {
            checkRenders (obj.GetChild (i));
        }
    }

    /// <summary>
    /// Does nothing during forced guide mode. Starting a flash hides every renderer and moves the
    /// Meshes child to the Flash layer; stopping it shows them and restores carNormalLayer.
    /// </summary>
    public void flashCar (bool flashState) {
        if (GuideItem.forceGuiding) {
            return;
        }
        flashing = flashState;
        flashTime = 2f;
        flashInterval = 0.15f;
        updateRenderState (!flashState);
        if (flashState) {
            trans.Find ("Meshes").gameObject.layer = LayerMask.NameToLayer ("Flash");
        } else {
            trans.Find ("Meshes").gameObject.layer = carNormalLayer;
        }
    }

    void updateRenderState (bool st) {
        for (int i = carAllRenders.Count - 1; i >= 0; i--) {
            carAllRenders [i].enabled = st;
        }
    }

    /// <summary>
    /// Duplicate indices are ignored; removal touches the total list only when the index was in the
    /// current lap's list.
    /// </summary>
    public void addDetectedPoint (int idx) {
        if (!curLapDetectList.Contains (idx)) {
            curLapDetectList.Add (idx);
            totalLapDetectList.Add (idx);
        }
    }

    public void removeDetectedPoint (int idx) {
        if (curLapDetectList.Remove (idx)) {
            totalLapDetectList.Remove (idx);
        }
    }

    /// <summary>
    /// Adds nitro up to 100. For AI cars that are neither boosting nor airborne, a handler with a
    /// random 0.5–2.9 value is queued on blueNitroEf, replacing any earlier one on it, and it
    /// starts Step1 if the car still is not boosting. For the player, the nitro bar is updated
    /// instead.
    /// </summary>
    public void addNitro (float num, Item.ItemType nitroType, bool tweenUpdate = true) {
        totalNitro += num;
        if (totalNitro > 100) {
            totalNitro = 100;
        }
        if (isAI) {
            if (!nitroAccelerating && !floating) {
                Go.killAllTweensWithTarget (blueNitroEf);
                Go.to (blueNitroEf, UnityEngine.Random.Range (5, 30) * 0.1f, new GoTweenConfig ()).setOnCompleteHandler ((c) => {
                    if (!nitroAccelerating) {
                        setNitroState (NosState.Step1);
                    }
                });
            }
        } else {
            GameUI.instance.updateNitroBar (totalNitro, tweenUpdate);
        }
        // Blue and yellow pickups show their matching effect for 0.3 s.
        if (nitroType == Item.ItemType.NitroBlue) {
            blueNitroEf.SetActive (true);
            StartCoroutine(DelayInvoke.start(() =>
            {
                blueNitroEf.SetActive(false);
            }, 0.3f));
        } else if (nitroType == Item.ItemType.NitroYellow) {
            yellowNitroEf.SetActive (true);
            StartCoroutine(DelayInvoke.start(() =>
            {
                yellowNitroEf.SetActive(false);
            }, 0.3f));
        }
    }

    /// <summary>
    /// Replaces the vertical velocity with a small downward value and leaves the horizontal motion
    /// alone.
    /// </summary>
    public void fixRigidVelocityY () {
        var vel = rigid.velocity;
        vel.y = -0.1f;
        rigid.velocity = vel;
    }

    public int getCurLap () {
        return curLap;
    }

    /// <summary>
    /// Clears drift distance, flashing and the safe-drive timer, and refreshes smoke, brake lights
    /// and render state.
    /// </summary>
    void initState () {
        curDriftDis = 0f;
        flashing = false;
        flashTime = 0f;
        safeDriveTime = 0f;
        eliminated = false;
        Fx ();
        Lighting ();
        flashCar (false);
    }

    /// <summary>
    /// Takes top speed in km/h and stores it in m/s; topSpeedKPH itself is left unchanged.
    /// </summary>
    public void resetProperty (float maxSpeedKPH, float maxAcc, float maxSteerAngle) {
        originTopSpeed_ = maxSpeedKPH * XConstants.KPH2MPS;
        maxAcceleration = maxAcc;
        this.maxSteerAngle = maxSteerAngle;
        steerAngleMaxLimit = maxSteerAngle;
    }

    public void resetFLFlashState (bool flash) {
        flFlashing = flash;
        frontLightL.gameObject.SetActive (flash);
        frontLightR.gameObject.SetActive (flash);
        flashFLInterval = 0;
    }

    /// <summary>
    /// Driven from Update while flFlashing is set; the lights flip every 0.2 s.
    /// </summary>
    void flashFrontLight () {
        flashFLInterval += Time.deltaTime;
        if (flashFLInterval > 0.2f) {
            flashFLInterval = 0;
            bool targetSt = !frontLightL.gameObject.activeSelf;
            frontLightL.gameObject.SetActive (targetSt);
            frontLightR.gameObject.SetActive (targetSt);
        }
    }

    /// <summary>
    /// Eliminated AI cars are deactivated; eliminating the player ends the game.
    /// </summary>
    public void elimination () {
        eliminated = true;
        if (isAI) {
            gameObject.SetActive (false);
        } else {
            GameUI.instance.gameOver ();
        }
    }

    /// <summary>
    /// Fills the nitro pool and, if the car is not kinematic, sets the horizontal velocity to
    /// topSpeed along the flattened runningForward, keeping the vertical velocity.
    /// </summary>
    public void goDie () {
        totalNitro = 100f;
        if (!rigid.isKinematic) {
            // The flattened vector is not renormalised, so a runningForward of (0, 0.6, 0.8)
            // yields only 80% of top speed.
            Vector3 v = new Vector3 (runningForward.x, 0f, runningForward.z) * topSpeed;
            v.y = rigid.velocity.y;
            rigid.velocity = v;
        }
    }
}
