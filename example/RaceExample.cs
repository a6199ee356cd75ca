/*
 * Builds a race from hand-wired objects, then replays a script of input lines against it and logs
 * what the cars and the HUD do. build makes the globals, the road from nodes, the HUD with its
 * four buttons and the cars, leaving each object inactive until its fields are set. Host keeps the
 * Race plus records of earlier values, so it mostly prints changes: state and nitro events come
 * from the controllers' events, while flashes, sounds and guide changes are found by comparing
 * with the last frame. Collisions are delivered by SendMessage, as Enter at once, Stay for the
 * remaining steps, then Exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The race scene: a closed track with a rise and a drop, the player's car driven through the HUD's buttons, two AI
// racers and one obstacle car; the input presses the buttons, hits walls and cars, and lets time run.
public static class RaceExample {
	/// <summary>
	/// Holds the built objects for the host; build fills the two dictionaries as it creates the
	/// buttons and the cars.
	/// </summary>
	public class Race {
		public XRoadSystem road;
		public RaceScene scene;
		public GameUI ui;
		public XCarController player;
		public XAICar ai1, ai2, obstacle;
		// The cars by name (YOU, AI1, AI2, OBST) and the HUD's buttons by name (left, right, brake, nitro).
		public Dictionary<string, XCarController> cars = new Dictionary<string, XCarController>();
		public Dictionary<string, XCarButtonInput> buttons = new Dictionary<string, XCarButtonInput>();
	}

	// The path nodes in race order: a stadium loop, 400 m straights and 100 m half circles, its east straight rising
	// 6 m to node 2 and dropping back by node 3.
	public static readonly Vector3[] nodes = {
		new Vector3(100, 0, -100), new Vector3(100, 0, 0), new Vector3(100, 6, 100), new Vector3(100, 0, 200),
		new Vector3(70.7f, 0, 270.7f), new Vector3(0, 0, 300), new Vector3(-70.7f, 0, 270.7f), new Vector3(-100, 0, 200),
		new Vector3(-100, 0, 100), new Vector3(-100, 0, 0), new Vector3(-100, 0, -100), new Vector3(-100, 0, -200),
		new Vector3(-70.7f, 0, -270.7f), new Vector3(0, 0, -300), new Vector3(70.7f, 0, -270.7f), new Vector3(100, 0, -200)
	};

	// The scene as Unity loads it: every object built inactive, its fields set and references wired, then activated.
	// antiClockwise draws the road line against the node order.
	public static Race build(bool antiClockwise = false) {
		Race race = new Race();
		// A new globals object is made on every build, with XGlobal added before XGameConfigs.
		GameObject globals = new GameObject("Globals");
		globals.SetActive(false);
		globals.AddComponent<XGlobal>();
		globals.AddComponent<XGameConfigs>();
		globals.SetActive(true);
		// Reads both globals' instances, so it comes after they are activated. The race plays the
		// first match of the first level.
		XGlobal.instance.curCfgMatch = XGameConfigs.instance.matchLevels[0].matches[0];

		GameObject roadGo = new GameObject("Road");
		roadGo.SetActive(false);
		race.road = roadGo.AddComponent<XRoadSystem>();
		race.road.antiClockwise = antiClockwise;
		// One path node per entry of nodes, named Node0 to Node15 in array order.
		race.road.pathNodes = new Transform[nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
			race.road.pathNodes[i] = child(roadGo.transform, "Node" + i, nodes[i]);
		roadGo.SetActive(true);

		GameObject sceneGo = new GameObject("RaceScene");
		sceneGo.SetActive(false);
		race.scene = sceneGo.AddComponent<RaceScene>();
		race.scene.cubemaps = new Cubemap[] { new Cubemap(64, TextureFormat.RGBA32, false) };
		XGamePrefabs prefabs = sceneGo.AddComponent<XGamePrefabs>();
		// Projector and drift-smoke templates, each registered with Engine.MakePrefab.
		prefabs.projector = new GameObject("Projector", typeof(Projector));
		prefabs.fxDriftSmoke = new GameObject("DriftSmoke", typeof(ParticleSystem));
		Engine.MakePrefab(prefabs.projector);
		Engine.MakePrefab(prefabs.fxDriftSmoke);
		// The HUD is built while the scene object is still inactive, and the scene is activated
		// before the HUD.
		race.ui = buildHud(race);
		sceneGo.SetActive(true);
		race.ui.gameObject.SetActive(true);

		// The player starts on the east straight at z = -150, between node 15 and node 0, heading
		// +z. AI1 starts 15 m ahead and AI2 10 m ahead, with top speeds of 300, 270 and 260 km/h.
		XCarController player = buildCar(race, "YOU", new Vector3(100, 0, -150), 300f);
		// The HUD buttons become the player's steering, brake and nitro inputs before XPlayerCar
		// is added.
		player.inputSteerL = race.buttons["left"];
		player.inputSteerR = race.buttons["right"];
		player.inputBrake = race.buttons["brake"];
		player.inputNitro = race.buttons["nitro"];
		player.gameObject.AddComponent<XPlayerCar>();
		race.player = player;
		race.ai1 = buildAI(race, "AI1", new Vector3(95, 0, -135), 270f, false);
		race.ai2 = buildAI(race, "AI2", new Vector3(105, 0, -140), 260f, false);
		// Oncoming traffic on the west straight.
		race.obstacle = buildAI(race, "OBST", new Vector3(-95, 0, 50), 160f, true);
		// The obstacle is set to run counter to the AI order and is capped at 120 km/h, while it
		// is still inactive.
		race.obstacle.clockwise = false;
		race.obstacle.topSpeedKPH = 120;
		// Cars are activated last, the obstacle included, so each one starts with all its fields
		// already set.
		foreach (XCarController car in race.cars.Values)
			car.gameObject.SetActive(true);
		return race;
	}

	/// <summary>
	/// SetParent with false keeps localPosition as given relative to parent.
	/// </summary>
	static Transform child(Transform parent, string name, Vector3 localPosition) {
		Transform t = new GameObject(name).transform;
		t.SetParent(parent, false);
		t.localPosition = localPosition;
		return t;
	}

	static T add<T>(Transform parent, string name, Vector3 localPosition) where T : Component {
		return child(parent, name, localPosition).gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Created active, text set, and only then shown or hidden as active says.
	/// </summary>
	static Text text(Transform parent, string name, string value, bool active) {
		Text t = add<Text>(parent, name, Vector3.zero);
		t.text = value;
		t.gameObject.SetActive(active);
		return t;
	}

	static GameUI buildHud(Race race) {
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		GameUI ui = hud.AddComponent<GameUI>();
		// tips holds the drift, fly, safe-drive and perfect-nitro tips in that order. The
		// assignments inside the array also make the first two Texts driftDisText and flyTimeText.
		ui.tips = new GameObject[] {
			(ui.driftDisText = text(hud.transform, "DriftTip", "", false)).gameObject,
			(ui.flyTimeText = text(hud.transform, "FlyTip", "", false)).gameObject,
			text(hud.transform, "SafeDriveTip", "Safe drive! +20 nitro", false).gameObject,
			text(hud.transform, "PerfectNitroTip", "Perfect nitro!", false).gameObject
		};
		ui.nitroText = text(hud.transform, "NitroBar", "", true);
		ui.nitro1Bg = text(hud.transform, "Nitro1Bg", "NITRO", false).gameObject;
		ui.nitro2Bg = text(hud.transform, "Nitro2Bg", "NITRO x2", false).gameObject;
		ui.lapText = text(hud.transform, "Lap", "", true);
		ui.rankText = text(hud.transform, "Rank", "", true);
		ui.guidePanel = text(hud.transform, "Guide", "", false).gameObject;
		ui.resultText = text(hud.transform, "Result", "", true);
		// The result panel is the result Text's own object and starts hidden; step prints
		// resultText.text when the level completes.
		ui.resultPanel = ui.resultText.gameObject;
		ui.resultPanel.SetActive(false);
		// Each button pairs XCarButtonInput with a Button. guide toggles the Button's interactable
		// flag, while press calls XCarButtonInput directly.
		foreach (string name in new[] { "left", "right", "brake", "nitro" }) {
			XCarButtonInput button = add<XCarButtonInput>(hud.transform, "Btn-" + name, Vector3.zero);
			button.gameObject.AddComponent<Button>();
			race.buttons[name] = button;
		}
		return ui;
	}

	static XAICar buildAI(Race race, string name, Vector3 position, float topSpeedKPH, bool obstacle) {
		XCarController carEngine = buildCar(race, name, position, topSpeedKPH);
		XAICar ai = carEngine.gameObject.AddComponent<XAICar>();
		// Steering and braking get separate XAICarInput components on the same object.
		ai.steerInput = carEngine.gameObject.AddComponent<XAICarInput>();
		ai.brakeInput = carEngine.gameObject.AddComponent<XAICarInput>();
		ai.obstacleAI = obstacle;
		return ai;
	}

	// A car as its prefab holds it, facing +z: the controller's transforms, four wheels (0.35 m radius) on their
	// suspensions, lights, renderers, curves and a "Meshes" child.
	static XCarController buildCar(Race race, string name, Vector3 position, float topSpeedKPH) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// The body's layer is copied to Meshes because step detects a flash by comparing the
		// Meshes layer with Flash.
		go.layer = LayerMask.NameToLayer("Vehicle");
		go.transform.position = position;
		go.AddComponent<Rigidbody>().mass = 1200;
		XCarController carEngine = go.AddComponent<XCarController>();
		Transform t = go.transform;
		carEngine.topSpeedKPH = topSpeedKPH;
		Transform meshes = child(t, "Meshes", Vector3.zero);
		meshes.gameObject.layer = go.layer;
		carEngine.bodyRenderer = add<MeshRenderer>(meshes, "Body", new Vector3(0, 0.7f, 0));
		// The bounds are in world space, computed from the spawn position: 1.8 by 0.8 by 4.4 m,
		// centred 0.7 m above that point.
		carEngine.bodyRenderer.bounds = new Bounds(position + new Vector3(0, 0.7f, 0), new Vector3(1.8f, 0.8f, 4.4f));
		carEngine.glassRenderer = add<MeshRenderer>(meshes, "Glass", new Vector3(0, 1.2f, -0.2f));
		carEngine.COM = child(t, "COM", new Vector3(0, 0.4f, 0));
		carEngine.frontRotateCenter = child(t, "FrontRotateCenter", new Vector3(0, 0, 1.3f));
		carEngine.backRotateCenter = child(t, "BackRotateCenter", new Vector3(0, 0, -1.3f));
		carEngine.speedBarPos = child(t, "SpeedBarPos", new Vector3(0, 2f, 0));
		carEngine.fastSpeedFxPos = child(t, "FastSpeedFxPos", new Vector3(0, 1f, 3f));
		carEngine.exhaustPipePos = new[] { child(t, "ExhaustL", new Vector3(-0.4f, 0.3f, -2.2f)), child(t, "ExhaustR", new Vector3(0.4f, 0.3f, -2.2f)) };
		Transform[] wheels = new Transform[4];
		XWheelSuspension[] suspensions = new XWheelSuspension[4];
		string[] corners = { "FL", "FR", "RL", "RR" };
		for (int i = 0; i < 4; i++) {
			// i % 2 picks the side (even is left at -0.8) and i < 2 picks the axle (front at
			// +1.3). For example, i = 3 gives (0.8, 0.35, -1.3), the rear right wheel.
			Vector3 at = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.35f, i < 2 ? 1.3f : -1.3f);
			suspensions[i] = add<XWheelSuspension>(t, "Suspension" + corners[i], at);
			MeshRenderer wheel = add<MeshRenderer>(suspensions[i].transform, "Wheel" + corners[i], Vector3.zero);
			wheel.bounds = new Bounds(position + at, new Vector3(0.3f, 0.7f, 0.7f));
			wheels[i] = wheel.transform;
		}
		carEngine.wheelFL = wheels[0];
		carEngine.wheelFR = wheels[1];
		carEngine.wheelRL = wheels[2];
		carEngine.wheelRR = wheels[3];
		carEngine.suspensionFL = suspensions[0];
		carEngine.suspensionFR = suspensions[1];
		carEngine.suspensionRL = suspensions[2];
		carEngine.suspensionRR = suspensions[3];
		carEngine.nightLightL = add<LensFlare>(t, "NightLightL", new Vector3(-0.6f, 0.7f, 2.2f));
		carEngine.nightLightR = add<LensFlare>(t, "NightLightR", new Vector3(0.6f, 0.7f, 2.2f));
		carEngine.brakeLightL = add<LensFlare>(t, "BrakeLightL", new Vector3(-0.6f, 0.7f, -2.2f));
		carEngine.brakeLightR = add<LensFlare>(t, "BrakeLightR", new Vector3(0.6f, 0.7f, -2.2f));
		carEngine.frontLightL = add<Light>(t, "FrontLightL", new Vector3(-0.6f, 0.7f, 2.3f));
		carEngine.frontLightR = add<Light>(t, "FrontLightR", new Vector3(0.6f, 0.7f, 2.3f));
		// The torque curve falls from 1 to 0.3 across its range. The steer limit drops to 0.12 at
		// the midpoint and to 0.08 at the end.
		carEngine.torqueCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.3f));
		carEngine.steerLimitCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0.12f), new Keyframe(1, 0.08f));
		carEngine.driftAngularCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		carEngine.driftAngularSpeedCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.3f));
		// Clips are loaded by resource name; step logs a sound by its clip's name when a source
		// starts playing.
		carEngine.engineClip = Resources.Load<AudioClip>("engine");
		carEngine.skidClip = Resources.Load<AudioClip>("skid");
		carEngine.impactClip = Resources.Load<AudioClip>("impact");
		carEngine.jet1Clip = Resources.Load<AudioClip>("jet1");
		carEngine.jet2Clip = Resources.Load<AudioClip>("jet2");
		carEngine.touchGroundClip = Resources.Load<AudioClip>("touch_ground");
		carEngine.jetStopClip = Resources.Load<AudioClip>("jet_stop");
		// The car is registered under its name, which is the key used by Host, the input commands
		// and the printed lines.
		race.cars[name] = carEngine;
		return carEngine;
	}

	/// <summary>
	/// totalNitro is not public, so it is read through reflection for printing.
	/// </summary>
	static readonly FieldInfo totalNitroField = typeof(XCarController).GetField("totalNitro", BindingFlags.Instance | BindingFlags.NonPublic);

	// The car's nitro tank, as the inspector shows it.
	public static float nitroOf(XCarController carEngine) {
		return (float)totalNitroField.GetValue(carEngine);
	}

	// A contact the physics would report: Enter now, Stay each fixed step for `steps` steps, then Exit.
	class Contact {
		public GameObject self, other;
		/// <summary>
		/// steps counts down in Host.step. With steps 5 the car gets Enter at the hit, Stay on the
		/// next 5 frames and Exit on the 6th.
		/// </summary>
		public int steps;
	}

	// The contact normal, pointing from the other body toward self, and the relative velocity.
	static Collision collision(GameObject self, GameObject other) {
		Vector3 normal;
		// Against a RoadSide wall the normal is the wall's forward, which hitWall aims back toward
		// the car.
		if (other.CompareTag("RoadSide")) {
			normal = other.transform.forward;
		} else {
			// For example, self at (100, 0, -150) and other at (95, 0, -135) give (5, 0, -15),
			// normalized to about (0.32, 0, -0.95).
			normal = self.transform.position - other.transform.position;
			// The height difference is dropped, so a car on the rise still gets a level normal.
			normal.y = 0;
			normal.Normalize();
		}
		Rigidbody otherRigid = other.GetComponent<Rigidbody>();
		// A body without a Rigidbody, such as a wall, counts as standing still.
		Vector3 relative = self.GetComponent<Rigidbody>().velocity - (otherRigid != null ? otherRigid.velocity : Vector3.zero);
		return new Collision(other, normal, relative);
	}

	public class Host {
		public Race race;
		TextWriter output;
		/// <summary>
		/// Contacts still owed Stay or Exit messages.
		/// </summary>
		readonly List<Contact> contacts = new List<Contact>();
		/// <summary>
		/// The last printed value per HUD Text, with "(hidden)" while it is inactive.
		/// </summary>
		readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
		readonly Dictionary<XCarController, bool> flashed = new Dictionary<XCarController, bool>();
		readonly Dictionary<AudioSource, bool> playing = new Dictionary<AudioSource, bool>();
		/// <summary>
		/// Counts steps for the once-a-second print.
		/// </summary>
		int frames;
		bool guiding;
		/// <summary>
		/// Set when the level completes; step and wait then do nothing, and run stops reading
		/// input.
		/// </summary>
		public bool over;

		public Host(Race race, TextWriter output) {
			this.race = race;
			this.output = output;
			foreach (KeyValuePair<string, XCarController> car in race.cars) {
				// The name is copied into a local so each lambda logs its own car.
				string name = car.Key;
				car.Value.OnStateChanged += st => say(name + " state " + st);
				car.Value.OnNosStateChanged += st => say(name + " nitro " + st);
			}
		}

		void say(string line) {
			// Prefixes Time.time to two decimals, right-aligned in six characters, with invariant
			// culture so the decimal mark is always a dot.
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,6:F2} {1}", Time.time, line));
		}

		// One frame, then the contacts' messages; once a second the racers and the HUD's changes.
		public void step() {
			if (over)
				return;
			Engine.Step();
			// Iterates a copy because finished contacts are removed inside the loop.
			foreach (Contact c in contacts.ToArray()) {
				if (c.steps-- > 0) {
					c.self.SendMessage("OnCollisionStay", collision(c.self, c.other), SendMessageOptions.DontRequireReceiver);
				} else {
					c.self.SendMessage("OnCollisionExit", collision(c.self, c.other), SendMessageOptions.DontRequireReceiver);
					contacts.Remove(c);
					// Walls from hitWall are destroyed at their Exit; cars stay.
					if (c.other.CompareTag("RoadSide"))
						UnityEngine.Object.Destroy(c.other);
				}
			}
			foreach (KeyValuePair<string, XCarController> car in race.cars) {
				bool flash = car.Value.trans.Find("Meshes").gameObject.layer == LayerMask.NameToLayer("Flash");
				bool was;
				// Printed only on a change from not flashing to flashing. On the first frame a car
				// is seen, flashed has no entry yet, so nothing is printed.
				if (flashed.TryGetValue(car.Value, out was) && flash && !was)
					say(string.Format(CultureInfo.InvariantCulture, "{0} flashes at ({1:F0}, {2:F1}, {3:F0}) heading {4:F0} speed {5:F0} km/h", car.Key,
						car.Value.trans.position.x, car.Value.trans.position.y, car.Value.trans.position.z, car.Value.trans.eulerAngles.y, car.Value.rigid.velocity.magnitude * 3.6f));
				flashed[car.Value] = flash;
				foreach (AudioSource source in car.Value.GetComponents<AudioSource>()) {
					// A source is logged when it starts playing since the last frame; a source
					// seen for the first time is only recorded.
					if (source.isPlaying && playing.TryGetValue(source, out was) && !was)
						say(car.Key + " sound " + source.clip.name);
					playing[source] = source.isPlaying;
				}
			}
			GameObject guidePanel = race.ui.guidePanel;
			// Logs the guide text when the panel appears and "guide hidden" when it goes away.
			if (guidePanel.activeSelf != guiding) {
				guiding = guidePanel.activeSelf;
				say(guiding ? "guide: " + guidePanel.GetComponent<Text>().text : "guide hidden");
			}
			// Prints every round(1 / frameTime) frames. With a frameTime of 0.02 s that is every
			// 50th frame.
			if (++frames % Mathf.RoundToInt(1f / Engine.frameTime) == 0)
				print();
			// On completion a last print and the result text are written, and over stops all
			// further steps and input.
			if (GameUI.levelComplete) {
				print();
				output.WriteLine("RESULT " + race.ui.resultText.text);
				over = true;
			}
		}

		void print() {
			List<XCarController> ranked = race.scene.getAllRankedRacers();
			foreach (KeyValuePair<string, XCarController> car in race.cars) {
				XCarController c = car.Value;
				// The rank is the car's position in the ranked list, shown as "-" when the car is
				// not in it.
				int rank = ranked.IndexOf(c) + 1;
				Vector3 p = c.trans.position;
				output.WriteLine(string.Format(CultureInfo.InvariantCulture,
					"t={0,3:F0} {1,-4} rank {2} lap {3} node {4,2} speed {5,3:F0} {6,-9} nitro {7,-5} {8,3:F0}  at ({9:F0}, {10:F1}, {11:F0}) heading {12:F0}{13}",
					Time.time, car.Key, rank > 0 ? rank.ToString() : "-", c.getCurLap(), c.curTargetIdx, c.currentSpeedKPH, c.state,
					c.nitroState, nitroOf(c), p.x, p.y, p.z, c.trans.eulerAngles.y, c.gameObject.activeSelf ? "" : " hidden"));
			}
			// Includes inactive Texts, so a Text that hides is reported as "(hidden)".
			foreach (Text t in race.ui.GetComponentsInChildren<Text>(true)) {
				string now = t.gameObject.activeInHierarchy ? t.text : "(hidden)";
				string before;
				// On first sight a Text prints only if it is active and non-empty; after that
				// every change prints.
				if (!shown.TryGetValue(t, out before) ? t.gameObject.activeInHierarchy && now != "" : before != now)
					output.WriteLine("      HUD " + t.name + ": " + now);
				shown[t] = now;
			}
		}

		public void wait(float seconds) {
			// Seconds are rounded to whole frames; 0.045 s at 0.02 s per frame is 2 steps. The
			// loop stops early once over is set.
			int count = Mathf.RoundToInt(seconds / Engine.frameTime);
			for (int i = 0; i < count && !over; i++)
				step();
		}

		// The event system's touch on a HUD button.
		public void press(string button, bool down) {
			// Calls the pointer handlers directly with a PointerEventData on a null event system;
			// press itself does not check the Button's interactable flag.
			if (down)
				race.buttons[button].OnPointerDown(new PointerEventData(null));
			else
				race.buttons[button].OnPointerUp(new PointerEventData(null));
		}

		// A wall hit ahead on the car's right, its face at `angle` degrees to the car's heading (90: head on).
		public void hitWall(string car, int steps, float angle) {
			Transform t = race.cars[car].trans;
			GameObject wall = new GameObject("Wall");
			wall.tag = "RoadSide";
			// The wall is placed 1.5 m to the right of the car and 2 m ahead of it.
			wall.transform.position = t.position + t.right * 1.5f + t.forward * 2f;
			// The wall's forward is minus (sin a along the car's forward plus cos a along its
			// right). At 90 it points straight back at the car, at 0 it points to the car's left,
			// and the default 30 mixes both.
			wall.transform.forward = -(t.forward * Mathf.Sin(angle * Mathf.Deg2Rad) + t.right * Mathf.Cos(angle * Mathf.Deg2Rad));
			hit(t.gameObject, wall, steps);
		}

		// The car knocked down `metres` below where it is (under the road), as a bump off the track would.
		public void drop(string car, float metres) {
			// Only the position changes; the velocity is left as it was.
			race.cars[car].trans.position += Vector3.down * metres;
		}

		public void hitCar(string car, string other, int steps) {
			// Each car gets its own Enter and contact, with the normal pointing toward itself.
			hit(race.cars[car].gameObject, race.cars[other].gameObject, steps);
			hit(race.cars[other].gameObject, race.cars[car].gameObject, steps);
		}

		void hit(GameObject self, GameObject other, int steps) {
			self.SendMessage("OnCollisionEnter", collision(self, other), SendMessageOptions.DontRequireReceiver);
			contacts.Add(new Contact { self = self, other = other, steps = steps });
		}

		// A forced guide begins, as the tutorial would start it: only the buttons it asks for take touches.
		public void guide(GuideItem.GuideType type) {
			// Sets the static guide state that the tutorial would set.
			GuideItem.forceGuiding = true;
			GuideItem.curGuideType = type;
			race.ui.guidePanel.SetActive(true);
			race.ui.guidePanel.GetComponent<Text>().text = type == GuideItem.GuideType.Drift ? "Hold brake and steer to drift" : "Press nitro";
			foreach (KeyValuePair<string, XCarButtonInput> b in race.buttons)
				b.Value.GetComponent<Button>().interactable = (b.Key == "nitro") == (type == GuideItem.GuideType.Nitro);
		}

		// A call another script makes on a car.
		public void call(string car, string method, string[] args) {
			XCarController c = race.cars[car];
			switch (method) {
				case "addNitro":
					// The optional second argument names an Item.ItemType; without it,
					// ItemType.None is passed.
					c.addNitro(number(args[0]), args.Length > 1 ? (Item.ItemType)Enum.Parse(typeof(Item.ItemType), args[1]) : Item.ItemType.None);
					break;
				case "elimination": c.elimination(); break;
				case "goDie": c.goDie(); break;
				case "activeAI": c.GetComponent<XAICar>().activeAI(); break;
				case "resetProperty": c.resetProperty(number(args[0]), number(args[1]), number(args[2])); break;
				case "resetCar": c.resetCar(); break;
				case "flashCar": c.flashCar(true); break;
				// An unknown method name is reported and nothing is called.
				default: output.WriteLine("unknown call: " + method); break;
			}
		}
	}

	static float number(string s) {
		// Invariant culture, so "1.5" parses the same on any system locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// Input lines: wait S | press B | release B | hit wall CAR [STEPS [ANGLE]] | hit car CAR OTHER [STEPS] | drop CAR METRES
	// | guide Drift|Nitro | call CAR METHOD [ARGS] (B: left, right, brake, nitro; CAR: YOU, AI1, AI2, OBST).
	public static void run(TextReader input, TextWriter output) {
		Engine.Reset();
		Debug.output = output;
		// The race is built only after the engine is reset and Debug output is redirected.
		Host host = new Host(build(), output);
		string line;
		// Reading stops once over is set, so later lines stay unread.
		while (!host.over && (line = input.ReadLine()) != null) {
			// A null separator splits on any whitespace, so tabs work as well as spaces.
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
				continue;
			output.WriteLine("> " + line.Trim());
			// wait runs its own steps and skips the single step that follows other commands.
			if (w[0] == "wait") {
				host.wait(number(w[1]));
				continue;
			}
			if (w[0] == "press" || w[0] == "release")
				host.press(w[1], w[0] == "press");
			else if (w[0] == "hit" && w[1] == "wall")
				host.hitWall(w[2], w.Length > 3 ? int.Parse(w[3]) : 5, w.Length > 4 ? number(w[4]) : 30f);
			else if (w[0] == "hit" && w[1] == "car")
				host.hitCar(w[2], w[3], w.Length > 4 ? int.Parse(w[4]) : 5);
			else if (w[0] == "drop")
				host.drop(w[1], number(w[2]));
			else if (w[0] == "guide")
				host.guide((GuideItem.GuideType)Enum.Parse(typeof(GuideItem.GuideType), w[1]));
			else if (w[0] == "call")
				host.call(w[1], w[2], w[3..]);
			else {
				// Unknown lines are echoed and reported but do not advance time.
				output.WriteLine("unknown line: " + line);
				continue;
			}
			// Every other command is followed by exactly one step, which also delivers the first
			// Stay of a new contact.
			host.step();
		}
	}
}
