/*
 * Builds the example race, drives it through RaceExample.Host and checks what the cars, buttons,
 * guides and UI do. start resets the Engine and the static flags, then builds the scene. racing
 * waits 3 s plus the given time. Each test then presses buttons, waits or steps, moves cars by
 * hand and asserts on state, nitro, speed, layers and UI text. Debug.output,
 * XGlobal.fullNitroStart, GameUI.levelComplete and GuideItem.forceGuiding are statics, so every
 * test begins with start, racing or the same reset by hand. Tests that check sounds swap a
 * StringWriter into Debug.output first, so only the lines logged after that point are compared.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The race's jobs and the rules they rest on, on the scene the example builds, driven as the example drives it.
public class RaceTests {
	/// <summary>
	/// Engine.Reset must come before build, so that one test's cars, time and statics do not leak
	/// into the next. Debug.output set to TextWriter.Null drops the logged sound lines until a test
	/// replaces it. antiClockwise goes straight to build and is only varied by the obstacle theory.
	/// </summary>
	internal static RaceExample.Host start(bool antiClockwise = false) {
		Engine.Reset();
		Debug.output = TextWriter.Null;
		// With the flag false, cars start with their normal tank.
		// nitroNeedsATankStepsOnceBurnsByStageAndStopsOnBrake sets it true by hand to start at
		// 100.
		XGlobal.fullNitroStart = false;
		return new RaceExample.Host(RaceExample.build(antiClockwise), TextWriter.Null);
	}

	/// <summary>
	/// The extra 3 s is waited before the given seconds, so racing(0f) already finds the player in
	/// Run.
	/// </summary>
	internal static RaceExample.Host racing(float seconds) {
		RaceExample.Host host = start();
		host.wait(3f + seconds);
		return host;
	}

	static XCarController car(RaceExample.Host host, string name) {
		return host.race.cars[name];
	}

	// The states a car goes through from now on, as its OnStateChanged event tells them.
	static List<XCarController.CarState> states(XCarController carEngine) {
		List<XCarController.CarState> seen = new List<XCarController.CarState>();
		// The handler is added and never removed, so the list keeps growing for as long as the car
		// raises events. States from before this call are never in it.
		carEngine.OnStateChanged += st => seen.Add(st);
		return seen;
	}

	/// <summary>
	/// activeInHierarchy rather than activeSelf: a tip counts as shown only when its parents are
	/// active too.
	/// </summary>
	static bool shown(GameObject tip) {
		return tip.activeInHierarchy;
	}

	// The car moved onto node `idx`.
	static void placeAt(XCarController carEngine, int idx) {
		// Only the position is set and the velocity is kept. The lap logic notices the new node on
		// the following frames, which is why callers wait after each move.
		carEngine.trans.position = RaceExample.nodes[idx];
	}

	[Fact]
	public void playerCarGainsSpeedSteersBrakesAndReverses() {
		RaceExample.Host host = racing(0f);
		XCarController player = host.race.player;
		Assert.Equal(XCarController.CarState.Run, player.state);
		// No throttle button is pressed: once in Run the car picks up speed by itself, to
		// somewhere in 120–300 KPH after 4 s.
		host.wait(4f);
		Assert.InRange(player.currentSpeedKPH, 120f, 300f);

		host.press("left", true);
		host.wait(0.5f);
		host.press("left", false);
		// Yaw reads 0–360, so a small left turn from a heading near 0 lands in 270–359. The later
		// 1 s right turn has to carry it back past 0, into 1–90.
		Assert.InRange(player.trans.eulerAngles.y, 270f, 359f);
		host.press("right", true);
		host.wait(1f);
		host.press("right", false);
		host.wait(0.5f);
		Assert.InRange(player.trans.eulerAngles.y, 1f, 90f);

		float speed = player.currentSpeedKPH;
		host.press("brake", true);
		host.wait(1f);
		// A second of brake must take more than 40 KPH off.
		Assert.True(player.currentSpeedKPH < speed - 40f);
		host.wait(6f);
		// Holding brake past a stop turns the car backward: the state becomes Reverse and
		// currentSpeed goes negative, as does currentSpeedKPH in the reverse cap test.
		Assert.Equal(XCarController.CarState.Reverse, player.state);
		Assert.True(player.currentSpeed < -1f);
	}

	[Fact]
	public void brakeWhileSteeringDriftsAndFillsTheTank() {
		// 3 s of running is enough speed to drift. drifting in RaceRuleTests shows the same tap
		// also works after 1 s.
		RaceExample.Host host = racing(3f);
		XCarController player = host.race.player;
		float nitro = RaceExample.nitroOf(player);
		host.press("left", true);
		host.wait(0.2f);
		host.press("brake", true);
		// A single-step brake tap while left is held is enough to enter Drift. The brake is
		// released at once, so it does not go on slowing the car.
		host.step();
		host.press("brake", false);
		Assert.Equal(XCarController.CarState.Drift, player.state);
		host.wait(1f);
		// A left drift makes carAngle negative, already past half of driftCarAngleMax after 1 s.
		Assert.True(player.carAngle < -0.5f * player.driftCarAngleMax);
		XCarController ai = car(host, "AI1");
		// AI1 entering and ending its own drift must leave the player's drift tip in place: the
		// tip is still shown right after.
		ai.SetState(XCarController.CarState.Drift);
		ai.SetState(XCarController.CarState.Run);
		Assert.True(shown(host.race.ui.tips[(int)GameUI.TipType.DriftDis]));
		Assert.StartsWith("Drift ", host.race.ui.driftDisText.text);
		// Drifting adds to the tank, more than 10 nitro over this drift.
		Assert.True(RaceExample.nitroOf(player) > nitro + 10f);

		List<XCarController.CarState> seen = states(player);
		host.press("left", false);
		host.wait(3f);
		// Releasing left ends the drift through DriftOver and then back to Run; only the first two
		// recorded states are checked.
		Assert.Equal(new[] { XCarController.CarState.DriftOver, XCarController.CarState.Run }, seen.GetRange(0, 2));
		Assert.False(shown(host.race.ui.tips[(int)GameUI.TipType.DriftDis]));
	}

	[Fact]
	public void nitroStepsUpBurnsDownAndStops() {
		RaceExample.Host host = racing(2f);
		XCarController player = host.race.player;
		// Each press-and-release pair is one tap: the first tap lights Step1 and the second steps
		// up to Step2.
		host.press("nitro", true);
		host.press("nitro", false);
		host.step();
		Assert.Equal(XCarController.NosState.Step1, player.nitroState);
		host.press("nitro", true);
		host.press("nitro", false);
		host.step();
		Assert.Equal(XCarController.NosState.Step2, player.nitroState);
		// The second tap counts as a perfect nitro: the counter, the PerfectNitro tip and the
		// nitro2Bg stage background all show it.
		Assert.Equal(1, host.race.ui.perfectNitroCount);
		Assert.True(shown(host.race.ui.tips[(int)GameUI.TipType.PerfectNitro]));
		Assert.True(host.race.ui.nitro2Bg.activeSelf);

		host.wait(1f);
		// At the Step2 rate measured in the rule tests (20 a second), 8–12 left after 1 s means
		// about 30 when it was lit. The next second empties the tank, and the state falls back to
		// None.
		Assert.InRange(RaceExample.nitroOf(player), 8f, 12f);
		host.wait(1f);
		Assert.Equal(XCarController.NosState.None, player.nitroState);
		Assert.Equal(0f, RaceExample.nitroOf(player));
		Assert.False(host.race.ui.nitro2Bg.activeSelf);
		host.press("nitro", true);
		// An empty tank does not light nitro on a press.
		Assert.Equal(XCarController.NosState.None, player.nitroState);
	}

	[Fact]
	public void aIRacersLapDriftAndUseNitro() {
		// start() rather than racing, so the 50 s waited below include the 3 s before running.
		RaceExample.Host host = start();
		XCarController ai = car(host, "AI1");
		List<XCarController.CarState> seen = states(ai);
		List<XCarController.NosState> nitro = new List<XCarController.NosState>();
		ai.OnNosStateChanged += st => nitro.Add(st);
		host.wait(5f);
		// The AI's first nitro change, 5 s from start, lights Step1.
		Assert.Equal(XCarController.NosState.Step1, nitro[0]);
		host.wait(45f);
		Assert.True(ai.getCurLap() >= 2);
		int drift = seen.IndexOf(XCarController.CarState.Drift);
		Assert.True(drift >= 0);
		// A Run has to follow the first Drift: the AI comes out of its drift again.
		Assert.Contains(XCarController.CarState.Run, seen.GetRange(drift, seen.Count - drift));
		Assert.True(nitro.Count > 2);
	}

	[Fact]
	public void obstacleCarWakesForTheLeaderHonksHitsThePlayerAndComesBack() {
		RaceExample.Host host = racing(5f);
		XCarController obstacle = car(host, "OBST");
		Vector3 origin = obstacle.trans.position;
		// Dormant, the obstacle is kinematic and still.
		Assert.True(obstacle.rigid.isKinematic);
		Assert.Equal(0f, obstacle.rigid.velocity.magnitude);

		// The leader comes within 100 m: the obstacle car drives its way, against the race.
		Debug.output = new StringWriter();
		// Only YOU, AI1 and AI2 are ranked (Rank 3/3, and 2 left after an elimination), so the
		// obstacle stays where it is while the racers jump to node 9.
		foreach (XCarController racer in host.race.scene.getAllRankedRacers())
			placeAt(racer, 9);
		host.wait(1f);
		Assert.False(obstacle.rigid.isKinematic);
		// Woken, it is no longer kinematic and has moved more than 1 m in +z.
		Assert.True(obstacle.trans.position.z > origin.z + 1f);

		XCarController player = host.race.player;
		// The player is put 20 m further along +z from the obstacle, and the horn sound is logged
		// within the next 0.5 s.
		player.trans.position = obstacle.trans.position + new Vector3(0, 0, 20);
		host.step();
		host.wait(0.5f);
		Assert.Equal("sound: Passby_car_horn", Debug.output.ToString().Trim());

		float speed = player.rigid.velocity.magnitude;
		host.hitCar("OBST", "YOU", 1);
		// Hit by the obstacle, the player keeps 70% of its speed, checked to 2 decimals.
		Assert.Equal(speed * 0.7f, player.rigid.velocity.magnitude, 2);
		host.wait(1.1f);
		// About a second after the hit the obstacle's meshes go onto the Flash layer; a second
		// later the whole object is inactive.
		Assert.Equal(LayerMask.NameToLayer("Flash"), obstacle.trans.Find("Meshes").gameObject.layer);
		host.wait(1f);
		Assert.False(obstacle.gameObject.activeSelf);

		// The player's next lap brings it back at its start, dormant.
		driveLaps(host, 1);
		Assert.Equal(1, player.getCurLap());
		Assert.True(obstacle.gameObject.activeSelf);
		host.wait(1f);
		// Only x and z are compared with where it first stood; height is not checked.
		Assert.Equal(origin.x, obstacle.trans.position.x, 2);
		Assert.Equal(origin.z, obstacle.trans.position.z, 2);
	}

	[Fact]
	public void aWallTurnsAnAICarAlongItAtItsSpeedAndCarsPushApart() {
		RaceExample.Host host = racing(4f);
		XCarController ai = car(host, "AI1");
		// Halving on a wall hit: the horizontal speed after the hit is checked against speed *
		// 0.5.
		host.race.ai1.HIT_ROAD_SIDE_REDUCE = 0.5f;
		ai.SetState(XCarController.CarState.Drift);
		float speed = ai.currentSpeed;
		float heading = ai.trans.eulerAngles.y;
		host.hitWall("AI1", 1, 30f);
		// A wall hit ends a drift (DriftOver), levels the pitch to 0 and turns the heading by -30
		// degrees, the third argument of hitWall.
		Assert.Equal(XCarController.CarState.DriftOver, ai.state);
		Assert.Equal(0f, Mathf.DeltaAngle(0f, ai.trans.eulerAngles.x), 1);
		Assert.Equal(-30f, Mathf.DeltaAngle(heading, ai.trans.eulerAngles.y), 0);
		Vector3 flat = ai.rigid.velocity;
		flat.y = 0;
		Assert.Equal(speed * 0.5f, flat.magnitude, 1);
		// The halved velocity points along the new forward, so the car runs along the wall.
		Assert.Equal(ai.trans.forward.x, flat.normalized.x, 2);

		// AI2 at its front right: AI1 is pushed back and to the left by twice HIT_CAR_FIX_FORCE (2).
		car(host, "AI2").trans.position = ai.trans.position + ai.trans.forward * 2f + ai.trans.right * 2f;
		host.hitCar("AI1", "AI2", 1);
		// Placed 2 m ahead and 2 m right, AI2 pushes AI1 by 4 m/s to the left and 4 m/s backward:
		// the right component becomes -4 and the forward one drops to about speed - 4.
		Assert.Equal(-4f, Vector3.Dot(ai.rigid.velocity, ai.trans.right), 1);
		Assert.InRange(Vector3.Dot(ai.rigid.velocity, ai.trans.forward), speed - 4.1f, speed - 3.9f);
	}

	[Fact]
	public void aCarLeavingTheRoadFloatsEarnsNitroAndLands() {
		// 6.2 s after the start the player, driving by itself, is about to leave the road. Half a
		// second later it is airborne in Empty.
		RaceExample.Host host = racing(6.2f);
		XCarController player = host.race.player;
		List<XCarController.CarState> seen = states(player);
		host.wait(0.5f);
		Assert.Equal(XCarController.CarState.Empty, player.state);
		float nitro = RaceExample.nitroOf(player);
		host.wait(0.5f);
		// 5 nitro is earned in 0.5 s of flight.
		Assert.Equal(nitro + 5f, RaceExample.nitroOf(player), 0);
		// In the air the pitch is held at -7 degrees.
		Assert.Equal(-7f, Mathf.DeltaAngle(0f, player.trans.eulerAngles.x), 0);
		Assert.StartsWith("Fly ", host.race.ui.flyTimeText.text);
		Assert.True(shown(host.race.ui.tips[(int)GameUI.TipType.FlyTime]));

		host.wait(1.5f);
		// Landing returns to Run with no other state in between. It hides the FlyTime tip, adds
		// 1–2 s to totalFlyTime and plays touch_ground.
		Assert.Equal(new[] { XCarController.CarState.Empty, XCarController.CarState.Run }, seen);
		Assert.False(shown(host.race.ui.tips[(int)GameUI.TipType.FlyTime]));
		Assert.InRange(host.race.ui.totalFlyTime, 1f, 2f);
		Assert.Contains(player.GetComponents<AudioSource>(), s => s.clip.name == "touch_ground" && s.isPlaying);
	}

	// The player's car driven node by node round the track (each node reached in turn), laps times.
	static void driveLaps(RaceExample.Host host, int laps) {
		for (int lap = 0; lap < laps; lap++) {
			// i runs 1 to Length, so the last placement (i % Length) is node 0, which closes the
			// lap. Each node is held 0.2 s to be detected.
			for (int i = 1; i <= RaceExample.nodes.Length; i++) {
				placeAt(host.race.player, i % RaceExample.nodes.Length);
				host.wait(0.2f);
			}
		}
	}

	[Fact]
	public void lapsAndRankShowAndTheLastLapEndsTheRace() {
		RaceExample.Host host = racing(4f);
		// 4 s in, the player is last of 3.
		Assert.Equal("Rank 3/3", host.race.ui.rankText.text);
		Debug.output = new StringWriter();
		driveLaps(host, 1);
		Assert.Equal(1, host.race.player.getCurLap());
		// getCurLap 1 shows as "Lap 2/2": the text is the lap count plus one, out of 2.
		Assert.Equal("Lap 2/2", host.race.ui.lapText.text);
		// One lap done logs exactly one of these four voice lines.
		Assert.Contains(Debug.output.ToString().Trim(), new[] { "sound: voice_bite_me", "sound: voice_get_away_from_me", "sound: voice_no_way", "sound: voice_wipe_out" });
		// A lap ahead ranks first, though AI1 has passed more nodes this lap and is nearer its next one.
		XCarController ai = car(host, "AI1");
		Vector3 next = RaceExample.nodes[ai.curTargetIdx];
		// Puts AI1 40 m from its next node, on the side it came from.
		ai.trans.position = next + (ai.trans.position - next).normalized * 40f;
		host.step();
		Assert.Equal("Rank 1/3", host.race.ui.rankText.text);
		Assert.False(GameUI.levelComplete);

		driveLaps(host, 1);
		Assert.True(GameUI.levelComplete);
		Assert.True(host.over);
		Assert.True(host.race.ui.resultPanel.activeSelf);
		// Drift 0m and Safe drives 0 hold because the player was only placed node by node. Fly
		// time is read to two decimals.
		Assert.Matches(@"^Rank 1  Time \d+\.\d\ds  Drift 0m  Fly \d\.\ds  Safe drives 0  Perfect nitros 0$", host.race.ui.resultText.text);
	}

	[Fact]
	public void callsOtherScriptsMakeOnACar() {
		RaceExample.Host host = racing(1f);
		XCarController player = host.race.player, ai = car(host, "AI1"), ai2 = car(host, "AI2");
		// The third value is the steering limit at rest: below it is scaled by steerLimitCurve at
		// currentSpeed / topSpeed.
		player.resetProperty(300f, 15f, 34f);
		host.press("left", true);
		host.wait(0.1f);
		host.press("left", false);
		Assert.Equal(34f * player.steerLimitCurve.Evaluate(player.currentSpeed / player.topSpeed), player.getSteerAngleMaxLimit(), 2);
		player.addNitro(200f, Item.ItemType.NitroBlue);
		// 200 is clamped to a full tank of 100.
		Assert.Equal(100f, RaceExample.nitroOf(player));
		GameObject blue = player.frontRotateCenter.GetChild(0).Find("NitroBlue").gameObject;
		Assert.True(blue.activeSelf);
		host.wait(0.4f);
		// The NitroBlue pickup effect under the car's front is hidden again within 0.4 s.
		Assert.False(blue.activeSelf);

		ai.setNitroState(XCarController.NosState.None);
		ai.addNitro(10f, Item.ItemType.None);
		host.wait(3f);
		// With 10 nitro in the tank, the AI lights Step1 on its own within 3 s.
		Assert.Equal(XCarController.NosState.Step1, ai.nitroState);

		ai.resetProperty(100f, 5f, 10f);
		host.wait(4f);
		// After resetProperty with 100 top speed the AI settles near 100 KPH; the band allows 90
		// to 120.5.
		Assert.InRange(ai.currentSpeedKPH, 90f, 100.5f + 20f);
		ai.goDie();
		Assert.Equal(100f, RaceExample.nitroOf(ai));
		// goDie fills the tank to 100 and sets the horizontal speed to topSpeed.
		Assert.Equal(ai.topSpeed, new Vector3(ai.rigid.velocity.x, 0, ai.rigid.velocity.z).magnitude, 0);

		int target = ai.curTargetIdx;
		host.race.ai1.activeAI();
		// activeAI moves the target on by one node, wrapping from the last node to 0.
		Assert.Equal((target + 1) % RaceExample.nodes.Length, ai.curTargetIdx);

		ai2.trans.position += new Vector3(30, 3, 0);
		ai2.resetCar();
		XRoadSystem road = host.race.road;
		// resetCar puts the car 0.1 m off the spline point found for its position, even from 30 m
		// aside and 3 m up.
		Assert.Equal(0.1f, (ai2.trans.position - road.getPositionOnSpline(road.getPassedTimeOnSpline(ai2.trans.position))).magnitude, 2);
		Assert.Equal(LayerMask.NameToLayer("Flash"), ai2.trans.Find("Meshes").gameObject.layer);
		// A reset car flashes and restarts at about half of 260 KPH, within 15.
		Assert.InRange(ai2.rigid.velocity.magnitude * 3.6f, 260f / 2 - 15f, 260f / 2 + 15f);
		host.wait(2.1f);
		// After about 2 s the flash ends and the meshes return to carNormalLayer.
		Assert.Equal(ai2.carNormalLayer, ai2.trans.Find("Meshes").gameObject.layer);
		ai2.flashCar(true);
		// flashCar(true) hides the body renderer.
		Assert.False(ai2.bodyRenderer.enabled);

		ai2.elimination();
		Assert.False(ai2.gameObject.activeSelf);
		host.step();
		// An eliminated car is deactivated and leaves the ranking after one step. Eliminating the
		// player ends the level.
		Assert.Equal(2, host.race.scene.getAllRankedRacers().Count);
		player.elimination();
		Assert.True(GameUI.levelComplete);
	}

	[Fact]
	public void buttonsRampTheirValueAndRaiseThePressEvents() {
		RaceExample.Host host = start();
		XCarButtonInput brake = host.race.buttons["brake"];
		host.step();
		int downs = 0, ups = 0;
		brake.OnPressDown += input => downs++;
		brake.OnPressUp += input => ups++;
		host.press("brake", true);
		host.wait(0.2f);
		// The value ramps 2 a second: 0.2 s pressed gives 0.4, and 0.2 s released from 1 gives
		// 0.6. Within 1 more second it is clamped at 1 or 0.
		Assert.Equal(0.4f, brake.inputValue, 2);
		host.wait(1f);
		Assert.Equal(1f, brake.inputValue);
		host.press("brake", false);
		host.wait(0.2f);
		Assert.Equal(0.6f, brake.inputValue, 2);
		host.wait(1f);
		Assert.Equal(0f, brake.inputValue);
		Assert.Equal(1, downs);
		// One press and one release raise one down and one up event, however many frames the ramp
		// takes.
		Assert.Equal(1, ups);

		brake.simulate = false;
		host.press("brake", true);
		// With simulate off there is no ramp: the value jumps to 1 on press and to 0 on release.
		Assert.Equal(1f, brake.inputValue);
		host.press("brake", false);
		Assert.Equal(0f, brake.inputValue);
	}

	[Fact]
	public void aForcedGuideTakesOnlyItsButtonsAndADriftGuideEndsOnBrakeAndSteer() {
		RaceExample.Host host = racing(2f);
		host.guide(GuideItem.GuideType.Drift);
		host.press("nitro", true);
		// A forced Drift guide ignores buttons that are not its own: nitro is neither marked
		// pressed nor lit.
		Assert.False(host.race.buttons["nitro"].pressed);
		Assert.Equal(XCarController.NosState.None, host.race.player.nitroState);
		host.press("brake", true);
		Assert.True(GuideItem.forceGuiding);
		host.press("brake", false);
		host.press("left", true);
		// Brake and left pressed one after the other, with brake released first, do not end the
		// guide.
		Assert.True(GuideItem.forceGuiding);
		host.press("brake", true);
		// Brake pressed while left is still held ends the guide and hides its panel.
		Assert.False(GuideItem.forceGuiding);
		Assert.False(host.race.ui.guidePanel.activeSelf);

		host.guide(GuideItem.GuideType.Nitro);
		host.press("right", true);
		Assert.False(host.race.buttons["right"].pressed);
		host.press("nitro", true);
		// A Nitro guide ignores steering, and its own nitro press ends it.
		Assert.False(GuideItem.forceGuiding);
	}
}

/// <summary>
/// Checks thresholds, orders and edge cases behind the behaviour RaceTests covers, reusing its
/// start and racing.
/// </summary>
public class RaceRuleTests {
	static bool flashing(XCarController carEngine) {
		// A reset is seen as the car's Meshes moving onto the Flash layer.
		return carEngine.trans.Find("Meshes").gameObject.layer == LayerMask.NameToLayer("Flash");
	}

	[Fact]
	public void stateEventsFireOnARealChangeBeforeTheStateIsWritten() {
		RaceExample.Host host = RaceTests.racing(1f);
		XCarController player = host.race.player;
		List<string> seen = new List<string>();
		player.OnStateChanged += st => seen.Add(player.state + ">" + st);
		player.OnNosStateChanged += st => seen.Add(player.nitroState + ">" + st);
		player.SetState(XCarController.CarState.Run);
		player.setNitroState(XCarController.NosState.None);
		// Setting the state the car already has raises no event.
		Assert.Empty(seen);
		player.SetState(XCarController.CarState.Empty);
		player.setNitroState(XCarController.NosState.Step1);
		// Each handler reads the car's state as it was before the change, so the event fires
		// before the new value is written.
		Assert.Equal(new[] { "Run>Empty", "None>Step1" }, seen);

		// Back to None, forced: the exhaust fire shows for 0.5 s even with the state unchanged.
		player.setNitroState(XCarController.NosState.None);
		host.wait(0.6f);
		// The fire from the Step1 set above is off again 0.6 s after the return to None.
		Assert.False(player.fxRunNitro[0].activeSelf);
		player.setNitroState(XCarController.NosState.None, true);
		Assert.True(player.fxRunNitro[0].activeSelf);
		// The forced set raises no event: only Run>Empty, None>Step1 and Step1>None are recorded.
		Assert.Equal(3, seen.Count);
		host.wait(0.6f);
		Assert.False(player.fxRunNitro[0].activeSelf);
	}

	[Fact]
	public void reverseIsCappedAt20MetresASecondAndSpeedAtTheNitroCeiling() {
		RaceExample.Host host = RaceTests.racing(0f);
		XCarController player = host.race.player;
		host.press("brake", true);
		host.wait(5f);
		// Reverse is capped at -72 KPH, which is -20 m/s (20 × 3.6).
		Assert.Equal(-72f, player.currentSpeedKPH, 0);
		host.press("brake", false);

		host.wait(16f);
		// 16 s from reversing reaches the 300 KPH top speed. Two taps with a full tank then lift
		// it to the 340 KPH ceiling within 3 s.
		Assert.Equal(300f, player.currentSpeedKPH, 0);
		player.addNitro(100f, Item.ItemType.None);
		host.press("nitro", true);
		host.press("nitro", false);
		host.press("nitro", true);
		host.press("nitro", false);
		host.wait(3f);
		Assert.Equal(340f, player.currentSpeedKPH, 0);

		// Far over the ceiling (a push), the speed is cut to it at once, then coasts down.
		player.rigid.velocity = player.trans.forward * 200f;
		host.step();
		// The speed is cut to 340 / 3.6 ≈ 94.44 m/s, then one 0.02 s step loses 3 × 0.02 = 0.06,
		// leaving about 94.38.
		Assert.Equal(340f / 3.6f - 3f * 0.02f, player.rigid.velocity.magnitude, 1);
	}

	[Fact]
	public void nitroNeedsATankStepsOnceBurnsByStageAndStopsOnBrake() {
		// The same reset as RaceTests.start, but with a full tank at the start.
		Engine.Reset();
		Debug.output = TextWriter.Null;
		XGlobal.fullNitroStart = true;
		RaceExample.Host host = new RaceExample.Host(RaceExample.build(), TextWriter.Null);
		host.wait(3f);
		XCarController player = host.race.player, ai = host.race.cars["AI1"];
		Assert.Equal(100f, RaceExample.nitroOf(player));
		// The flag is cleared once it has been used, and only the player starts at 100: the AI has
		// 30.
		Assert.False(XGlobal.fullNitroStart);
		Assert.Equal(30f, RaceExample.nitroOf(ai), 0);

		host.press("nitro", true);
		host.wait(1f);
		// Held through Step1, nitro burns 10 a second: 100 to 90.
		Assert.Equal(90f, RaceExample.nitroOf(player), 0);
		host.press("nitro", false);
		host.press("nitro", true);
		host.wait(1f);
		// After a second tap, Step2 burns 20 a second: 90 to 70.
		Assert.Equal(70f, RaceExample.nitroOf(player), 0);
		host.press("nitro", false);
		host.press("nitro", true);
		// A third tap stays at Step2.
		Assert.Equal(XCarController.NosState.Step2, player.nitroState);
		host.press("nitro", false);

		host.press("brake", true);
		host.step();
		host.press("brake", false);
		Assert.Equal(XCarController.NosState.None, player.nitroState);
		host.step();
		// A brake tap drops nitro to None and the burning stops with it: the tank stays at 70.
		Assert.Equal(70f, RaceExample.nitroOf(player), 0);
	}

	[Fact]
	public void twentySecondsOfDrivingEarnTwentyNitroAndASafeDriveTip() {
		RaceExample.Host host = RaceTests.racing(19.9f);
		XCarController player = host.race.player;
		GameObject tip = host.race.ui.tips[(int)GameUI.TipType.SafeDrive];
		float nitro = RaceExample.nitroOf(player);
		Assert.Equal(0, host.race.ui.safeDriveCount);
		host.wait(0.2f);
		// 3 + 19.9 s is 19.9 s of running with no tip. 0.2 s later, past 20 s, the first safe
		// drive counts and adds 20 nitro.
		Assert.Equal(1, host.race.ui.safeDriveCount);
		Assert.True(tip.activeSelf);
		Assert.Equal(nitro + 20f, RaceExample.nitroOf(player), 0);
		// A second tip 1 s later stays its own 1.5 s.
		host.wait(1f);
		host.race.ui.resetTip(GameUI.TipType.SafeDrive, true);
		host.wait(1f);
		Assert.True(tip.activeSelf);
		host.wait(0.6f);
		// Shown again 1 s after the first, the tip is still up 1 s later and gone by 1.6 s: the
		// second show keeps its own full 1.5 s.
		Assert.False(tip.activeSelf);
		player.addNitro(80f, Item.ItemType.None);
		// 80 added is clamped to the 100 limit.
		Assert.Equal(100f, RaceExample.nitroOf(player));
	}

	// Steering left and tapping brake at speed: a left drift at its full angle.
	static XCarController drifting(RaceExample.Host host) {
		host.press("left", true);
		host.wait(0.2f);
		host.press("brake", true);
		host.step();
		host.press("brake", false);
		// Left is held for 0.8 s after the tap, long enough for the full drift angle.
		host.wait(0.8f);
		return host.race.player;
	}

	[Fact]
	public void driftOverRecoversToRunOrDriftsAgainOnACounterSteer() {
		RaceExample.Host host = RaceTests.racing(3f);
		XCarController player = drifting(host);
		Assert.Equal(XCarController.CarState.Drift, player.state);
		// driftDisText reads "Drift <distance>m": the second word, without its m, is the distance.
		float distance = float.Parse(host.race.ui.driftDisText.text.Split(' ')[1].TrimEnd('m'));
		// Let go of left, then counter-steer right while still past half the max angle: it drifts again, keeping
		// the distance.
		List<XCarController.CarState> seen = new List<XCarController.CarState>();
		player.OnStateChanged += st => seen.Add(st);
		host.press("left", false);
		host.wait(0.1f);
		host.press("right", true);
		host.wait(0.3f);
		// Only 0.4 s pass from releasing left, so the angle is still past half the maximum when
		// right is pressed.
		Assert.Equal(new[] { XCarController.CarState.DriftOver, XCarController.CarState.Drift }, seen);
		Assert.Equal(XCarController.SteerDirection.Right, player.driftDirection);
		Assert.True(float.Parse(host.race.ui.driftDisText.text.Split(' ')[1].TrimEnd('m')) > distance + 10f);
		host.press("right", false);

		// Recovery turns the body back toward the travel direction; past its own turn, an outside turn of the
		// body flips the angle's side: Run at once.
		host = RaceTests.racing(3f);
		player = drifting(host);
		host.press("left", false);
		// 0.56 s after releasing left the car is still in DriftOver, so the next step turns the
		// body further back.
		host.wait(0.56f);
		float angle = Mathf.Abs(player.carAngle);
		host.step();
		Assert.True(Mathf.Abs(player.carAngle) < angle);
		// Rotating by -2 × carAngle mirrors the angle onto the other side, and the next step goes
		// straight to Run.
		player.trans.Rotate(0f, -2f * player.carAngle, 0f);
		host.step();
		Assert.Equal(XCarController.CarState.Run, player.state);

		// Under driftMinSpeed the drift ends.
		host = RaceTests.racing(1f);
		player = drifting(host);
		Assert.Equal(XCarController.CarState.Drift, player.state);
		// driftMinSpeed is in KPH, so 5 below it is divided by 3.6 to give m/s.
		player.rigid.velocity = player.runningForward * (player.driftMinSpeed - 5f) / 3.6f;
		host.step();
		Assert.Equal(XCarController.CarState.DriftOver, player.state);
	}

	[Fact]
	public void stuckSlowCarsFloatingOrFallingCarsAndBackwardAICarsAreReset() {
		// Held under 2 m/s for more than 60 physics steps.
		RaceExample.Host host = RaceTests.racing(2f);
		XCarController player = host.race.player;
		for (int i = 0; i < 60; i++) {
			player.rigid.velocity = player.trans.forward * 0.5f;
			host.step();
		}
		// 60 slow steps do not reset the car; the 61st does.
		Assert.False(flashing(player));
		player.rigid.velocity = player.trans.forward * 0.5f;
		host.step();
		Assert.True(flashing(player));

		// Below the lowest road by more than 1 m.
		host = RaceTests.racing(0.5f);
		XCarController ai = host.race.cars["AI1"];
		host.drop("AI1", 0.9f);
		host.step();
		// 0.9 m below the lowest road is not enough; 1.2 m resets the car onto a height of at
		// least 0.
		Assert.False(flashing(ai));
		host.drop("AI1", 1.2f);
		host.step();
		Assert.True(flashing(ai));
		Assert.True(ai.trans.position.y >= 0f);

		// Floating for over 15 s (held 50 m up at 30 m/s).
		XCarController player2 = host.race.player;
		int steps = 0;
		for (; !flashing(player2); steps++) {
			player2.trans.position = new Vector3(player2.trans.position.x, 50f, player2.trans.position.z);
			player2.rigid.velocity = player2.runningForward * 30f;
			host.step();
		}
		// 15 s at 50 steps a second is 750 steps, with up to 4 more before the reset shows.
		Assert.InRange(steps, 15 * 50, 15 * 50 + 4);
		Assert.False(player2.floating);
		Assert.InRange(player2.trans.position.y, 0f, 1f);

		// An AI car facing more than 130 degrees off its target for 2 s in a row; two spells of 1.5 s before, with
		// a look at its target after each, are not.
		host = RaceTests.racing(2f);
		ai = host.race.cars["AI1"];
		for (int i = 0; i < 270; i++) {
			Vector3 away = ai.trans.position - host.race.road.pathNodes[ai.curTargetIdx].position;
			away.y = 0;
			// -away faces the target node and away faces from it. i % 85 >= 75 below 170 gives two
			// 10-step looks (steps 75–84 and 160–169) after 75-step (1.5 s) spells away. Steps
			// 170–269 face away for 100 steps (2 s) with no reset yet; it comes in the next 0.2 s.
			ai.trans.forward = i < 170 && i % 85 >= 75 ? -away : away;
			host.step();
			Assert.False(flashing(ai));
		}
		host.wait(0.2f);
		Assert.True(flashing(ai));
	}

	[Fact]
	public void slowWallScrapesAndCarsPinnedAgainstAWallAreReset() {
		// 60 slow contacts reset the car; a fast contact starts the count again.
		RaceExample.Host host = RaceTests.racing(2f);
		XCarController obstacle = host.race.cars["OBST"], ai = host.race.cars["AI1"], ai2 = host.race.cars["AI2"];
		// The 30 degrees in hitWall is the same for every car; the difference is speed. OBST,
		// still at rest as in the obstacle test, scrapes slowly, while the racing AI1 does not.
		host.hitWall("OBST", 58, 30f);
		host.wait(1.2f);
		Assert.False(flashing(obstacle));
		host.hitWall("OBST", 61, 30f);
		host.wait(1.3f);
		// 58 contacts fall short; 61 pass the 60 limit and the car resets.
		Assert.True(flashing(obstacle));
		host.hitWall("AI1", 70, 30f);
		host.wait(1.5f);
		Assert.False(flashing(ai));
		// Fast contacts leave AI1 unflashed with its scrape count at 0.
		Assert.Equal(0, ai.stayHitRoadSideCount);

		// Against a wall and a car: past 30 car contacts, a flash and a reset 1 s later.
		host.hitWall("AI2", 80, 30f);
		host.hitCar("AI2", "AI1", 30);
		host.wait(0.7f);
		// 30 car contacts are not enough; 31 flash the car, and the reset a second later turns its
		// heading.
		Assert.False(flashing(ai2));
		host.hitCar("AI2", "AI1", 31);
		host.wait(0.64f);
		Assert.True(flashing(ai2));
		float heading = ai2.trans.eulerAngles.y;
		host.wait(1f);
		Assert.NotEqual(heading, ai2.trans.eulerAngles.y);
	}

	[Fact]
	public void aLapCountsOnlyOnceTheOtherNodesWerePassed() {
		RaceExample.Host host = RaceTests.racing(1f);
		XCarController player = host.race.player;
		// From node 0 round the track missing node 8: no lap, the target waits at node 8.
		for (int i = 0; i <= 16; i++) {
			if (i != 8) {
				// i = 16 wraps to node 0; node 8 is skipped.
				player.trans.position = RaceExample.nodes[i % 16];
				host.wait(0.2f);
			}
		}
		Assert.Equal(0, player.getCurLap());
		Assert.Equal("Lap 1/2", host.race.ui.lapText.text);
		// The missed node holds the target at 8 and no lap counts.
		Assert.Equal(8, player.curTargetIdx);

		// On to node 14, then a reset 40 m past node 0: node 0 behind, it targets node 1, skipping 15 and 0;
		// the lap counts.
		for (int i = 8; i < 15; i++) {
			player.trans.position = RaceExample.nodes[i];
			host.wait(0.2f);
		}
		// 40 m in +z from node 0, the reset sets the target past node 0.
		player.trans.position = RaceExample.nodes[0] + new Vector3(0, 0, 40);
		player.resetCar();
		host.step();
		Assert.Equal(1, player.curTargetIdx);
		Assert.Equal(1, player.getCurLap());

		// Round again: none on reaching the last node, one once node 0 is passed; a second call within 0.1 s
		// is ignored.
		for (int i = 1; i < 16; i++) {
			player.trans.position = RaceExample.nodes[i];
			host.wait(0.2f);
		}
		// Reaching node 15 only moves the target to 0; the lap waits for node 0.
		Assert.Equal(0, player.curTargetIdx);
		Assert.Equal(1, player.getCurLap());
		player.trans.position = RaceExample.nodes[0];
		while (player.getCurLap() == 1)
			host.step();
		for (int i = 1; i < 16; i++)
			player.addDetectedPoint(i);
		// The same lap claimed again at once, with every node marked detected, leaves the count at
		// 2.
		player.updateLap(1);
		Assert.Equal(2, player.getCurLap());
	}

	// The obstacle car's heading and first target node, on the west straight (the race runs -z there, between
	// nodes 8 at z 100 and 9 at z 0).
	[Theory]
	[InlineData(false, true, 180f, 9)]
	[InlineData(false, false, 0f, 8)]
	[InlineData(true, true, 180f, 7)]
	[InlineData(true, false, 0f, 8)]
	public void obstacleCarsTakeTheirWayOnClockwiseAndAnticlockwiseTracks(bool antiClockwise, bool clockwise, float heading, int target) {
		// Clockwise obstacles face 180 (-z), with target 9 on the clockwise track and 7 on the
		// anticlockwise one. The others face 0 (+z) and target 8 on both tracks.
		RaceExample.Host host = RaceTests.start(antiClockwise);
		// Set before any time has passed, then read after 1 s.
		host.race.obstacle.clockwise = clockwise;
		host.wait(1f);
		XCarController obstacle = host.race.cars["OBST"];
		Assert.Equal(0f, Mathf.DeltaAngle(heading, obstacle.trans.eulerAngles.y), 0);
		Assert.Equal(target, obstacle.curTargetIdx);
	}
}
