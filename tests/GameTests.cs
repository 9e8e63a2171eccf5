using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// The game keeps static state (Car.cars, CarManager.mappings, Ball.instance), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test for each thing the game does, played through the levels, devices and frame loop of example/, then the
// rules that those rest on. Player one is on the keyboard and drives car0; player two on the pad, car1.
public class GameTests {
	static Car Car0 => Car.cars[0];
	static Car Car1 => Car.cars[1];
	static Ball ball => Ball.instance;

	// Each test starts from a freshly loaded level with no mappings.
	static void Boot (int level) {
		Car.cars.Clear();
		CarManager.mappings.Clear();
		Program.Boot(level);
	}

	static void Play (params string[] lines) {
		foreach(var line in lines)
			Program.Step(line);
	}

	static void Claimed () {
		Boot(1);
		Play("1 Return", "1 pad.Menu");
	}

	static GameObject Named (string name) => Program.objects.Single(o => o.name == name);

	static float Behind (Car car) {
		var back = Named("camera of " + car.gameObject.name).transform.position - car.transform.position;
		back.y = 0;
		return back.magnitude;
	}

	[Fact]
	public void InstructionSlides () {
		Boot(0);
		var slide = Named("slide2").transform;
		Play("30 X");
		Assert.Equal(3280, slide.position.x);
		Play("31", "1 X", "60");
		Assert.Equal(0, slide.position.x);
		Play("1 X");
		Assert.Equal(0, Application.loadedLevel);
		Play("61", "1 X");
		Assert.Equal(1, Application.loadedLevel);
	}

	[Fact]
	public void EscapeQuitsOnBothLevels () {
		foreach(int level in new[] { 0, 1 }) {
			Boot(level);
			Play("1");
			Assert.False(Application.quitting);
			Play("1 Escape");
			Assert.True(Application.quitting);
		}
	}

	[Fact]
	public void StartClaimsTheNextFreeCarAndNoCarMovesUntilAllAreClaimed () {
		Boot(1);
		Play("1 Return", "30 UpArrow");
		Assert.Same(InputManager.Devices[0], Car0.controller);
		Assert.False(Car0.start.enabled);
		Assert.True(Car1.start.enabled);
		Assert.Equal(450, Car0.dist);
		Play("1 pad.Menu", "30 UpArrow");
		Assert.Same(Program.pad, Car1.controller);
		Assert.True(Car0.dist < 450);
		Application.LoadLevel(Application.loadedLevel);
		Play("2");
		Assert.Same(InputManager.Devices[0], Car0.controller);
		Assert.Same(Program.pad, Car1.controller);
	}

	[Fact]
	public void KeyboardControls () {
		Boot(0);
		var keyboard = InputManager.Devices[0];
		var controls = new (string, Func<float>)[] {
			("UpArrow", () => keyboard.RightTrigger), ("Z", () => keyboard.LeftTrigger), ("Semicolon", () => keyboard.LeftTrigger),
			("LeftArrow", () => -keyboard.LeftStick.Value.x), ("RightArrow", () => keyboard.LeftStick.Value.x),
			("X", () => keyboard.Action1), ("Q", () => keyboard.Action1),
			("Return", () => keyboard.MenuWasPressed ? 1 : 0), ("KeypadEnter", () => keyboard.MenuWasPressed ? 1 : 0) };
		foreach(var (key, control) in controls) {
			Play("1");
			Assert.Equal(0, control());
			Play("1 " + key);
			Assert.Equal(1, control());
		}
	}

	[Fact]
	public void DriveLapsTheTrackInItsTrackDir () {
		Claimed();
		Play("10 UpArrow pad.LeftStickLeft");
		Assert.True(Car1.offset > 10);
		Play("30 UpArrow pad.LeftStickLeft");
		Assert.Equal(32.5f, Car1.offset);
		Assert.Equal(1, Car1.rumble);
		Assert.True(Car1.vel < 30);
		float vel = Car0.vel;
		Play("20 Z");
		Assert.True(Car0.vel < vel - 35);
		Play("120 UpArrow");
		Assert.Equal(200, Car0.vel);
		Play("60 UpArrow");
		Assert.True(Car0.dist > 450, "car0 runs toward lower dist and wraps past the first node");
		Play("300");
		Assert.Equal(0, Car0.vel);
	}

	[Fact]
	public void AtTheEdgeByABranchTheCarGoesOverToTheOtherPath () {
		Claimed();
		Vector3 before;
		do {
			before = Car0.transform.position;
			Play("1 UpArrow RightArrow pad.RightTrigger pad.LeftStickRight");
		} while(Car0.currentPath.root.gameObject.name == "main" && Time.time < 10);
		Assert.Equal("second", Car0.currentPath.root.gameObject.name);
		Assert.True(Vector3.Distance(before, Car0.transform.position) < 5);
		Play("30 UpArrow RightArrow pad.RightTrigger pad.LeftStickRight");
		Assert.Equal(-32.5f, Car1.offset);
		Assert.Equal("main", Car1.currentPath.root.gameObject.name);
	}

	[Fact]
	public void GrabDribbleAimAndShoot () {
		Claimed();
		Play("70 UpArrow X pad.LeftTrigger");
		Assert.Equal(ArmMode.Dribble, Car0.mode);
		Assert.Same(Car0, ball.possessor);
		float vel = Car0.vel;
		Play("5 pad.LeftTrigger", "10 X pad.LeftTrigger");
		Assert.Equal(ArmMode.Aim, Car0.mode);
		Assert.True(Math.Abs(ball.dist - Car0.dist) < 5);
		Assert.True(Car0.vel < vel - 30);
		float dist = ball.dist;
		Play("15 pad.LeftTrigger");
		Assert.Null(ball.possessor);
		Assert.Same(Car0, ball.shooter);
		Assert.True(ball.y > 0 && ball.dist < dist);
	}

	[Fact]
	public void ACarNearADribblerKnocksTheBallLoose () {
		Claimed();
		Play("70 UpArrow X pad.LeftTrigger", "60 Z pad.LeftTrigger");
		Assert.Same(Car0, ball.possessor);
		Play("60 pad.RightTrigger");
		Assert.Null(ball.possessor);
		Assert.Equal(ArmMode.Resting, Car0.mode);
		Assert.True(ball.vel.z > 0);
	}

	[Fact]
	public void CarsPassingWithArmsOutSpinAround () {
		Claimed();
		ball.dist = 1500;
		Play("6 pad.LeftStickRight");
		float lane0 = Car0.offset, lane1 = Car1.offset;
		Play("85 X UpArrow pad.Action1 pad.RightTrigger", "20");
		Assert.Equal(1, Car0.TrackDir);
		Assert.Equal(-1, Car1.TrackDir);
		Assert.Equal(lane1, Car0.offset, 1);
		Assert.Equal(lane0, Car1.offset, 1);
	}

	[Fact]
	public void AShotAtTheCarsOwnHoopForItsDirectionScores () {
		Claimed();
		var hoop = Program.All<Hoop>().Single(h => h.car == Car0 && h.mydir == -1);
		var other = Program.All<Hoop>().Single(h => h.car == Car0 && h.mydir == 1);
		for(int shot = 0; shot < 2; shot++) {
			ball.shooter = Car0;
			ball.dist = 50;
			ball.y = 10;
			Play("2");
			Assert.True(ball.scoring);
			Assert.Equal(shot == 1, hoop.x.activeSelf);
			Assert.NotEqual("Hoop_0", hoop.GetComponent<SpriteRenderer>().sprite.name);
			Play("55");
			Assert.True(ball.y < 9.5f, "the ball drops back into play while the hoop still animates");
			Play("5");
			Assert.False(ball.scoring);
			Assert.Null(ball.shooter);
		}
		Assert.Equal(2, Car0.Score);
		Assert.Equal(1, Car0.rightdir);
		Assert.Equal("wrong", hoop.transform.parent.GetComponent<Renderer>().material.name);
		Assert.Equal("right", other.transform.parent.GetComponent<Renderer>().material.name);
		Assert.True(hoop.horn.isPlaying);
		Assert.False(other.horn.isPlaying);
	}

	[Fact]
	public void SixPointsWinAndAButtonASecondLaterRestarts () {
		Claimed();
		var won = Car0;
		var mixer = Program.All<CarManager>().Single().mixer;
		won.Score = 6;
		Play("30 X");
		float crowd, jam;
		mixer.GetFloat("Crowd", out crowd);
		mixer.GetFloat("Jam", out jam);
		Assert.True(won.win.enabled);
		Assert.Equal(10, crowd);
		Assert.Equal(-80, jam);
		Assert.Same(won, Car0);
		Play("31", "1 X", "1");
		Assert.NotSame(won, Car0);
		Assert.Same(InputManager.Devices[0], Car0.controller);
		Assert.Same(Program.pad, Car1.controller);
	}

	[Fact]
	public void ChaseCamFollowsFromBehindPullsBackOnAShotAndMovesInWithTheArmOut () {
		Claimed();
		Play("60");
		float follow = Behind(Car0);
		Assert.True(Named("camera of car0").transform.position.z > Car0.transform.position.z);
		Assert.Equal(Car0.vel / 200, Car0.engine.pitch, 3);
		Play("30 X");
		Assert.True(Behind(Car0) < follow - 1);
		Assert.True(Named("camera of car0").transform.position.x - Car0.transform.position.x > 2);
		ball.possessor = Car0;
		ball.Shoot(0);
		Play("60");
		Assert.True(Behind(Car0) > follow + 5);
	}

	[Fact]
	public void CarSpriteFollowsTheCameraAngleAndThePose () {
		Claimed();
		Named("camera of car1").SetActive(false);
		Play("60");
		Assert.Equal("Car_0", Car0.GetComponent<SpriteRenderer>().sprite.name);
		Play("1 X");
		Assert.Equal("Car_29", Car0.GetComponent<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void SplineReturnsEachNodeAndFindsTheBranchAheadAndBehind () {
		Boot(1);
		var path = Program.All<TrackManager>().Single().paths[0];
		foreach(var node in path.si.mNodes) {
			var at = path.si.GetReparametrized(path.si.DistToReal(node.Len, path.sc.Len), path.sc.RealLen);
			Assert.True(Vector3.Distance(node.gameObject.transform.position, at.pos) < 0.01f);
		}
		Assert.Equal(1, path.si.GetReparametrized(150, path.sc.RealLen).tangent.z, 3);
		float branch = path.si.DistToReal(path.si.mNodes[3].Len, path.sc.Len);
		Assert.NotNull(path.si.GetBranchIfExist(branch - 1, path.sc.RealLen).Node);
		Assert.NotNull(path.si.GetBranchBehindIfExist(branch + 1, path.sc.RealLen).Node);
		Assert.Null(path.si.GetBranchIfExist(branch + 1, path.sc.RealLen).Node);
		Assert.Null(path.si.GetBranchBehindIfExist(branch - 1, path.sc.RealLen).Node);
	}

	[Fact]
	public void AShotEndsWhenTheBallLandsAndTheBallRollsToAStop () {
		Boot(1);
		ball.possessor = Car0;
		ball.Shoot(60);
		Play("60");
		Assert.Same(Car0, ball.shooter);
		Play("70");
		Assert.Null(ball.shooter);
		Assert.Equal(0, ball.y);
		Assert.True(ball.vel.z > 0);
		Play("90");
		Assert.Equal(0, ball.vel.z);
	}
}
