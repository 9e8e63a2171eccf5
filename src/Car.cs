/*
 * Drives one player's vehicle along a track path each frame. It turns the controller's triggers
 * and stick into speed, sideways offset and a smoothed steering angle, and it runs the
 * ball-handling states in ArmMode. TrackThing.Update wraps dist, handles branch switches and calls
 * UpdateTrack, then places the object from dist and offset. Switch sets a flag that makes the next
 * UpdateTrack skip its heading correction. All cars share the static cars list, which is used to
 * wait for every controller and to find nearby cars. OnWillRenderObject picks a sprite from camera
 * angle, heading and mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using InControl;

public enum ArmMode { Resting, Out, Dribble, Aim, Shoot };
public class Car : TrackThing {
	/// <summary>
	/// Length of the steering ring buffer; curAngle becomes the mean of the last 8 raw steering
	/// values.
	/// </summary>
	static int smoothing = 8;
	/// <summary>
	/// Score that shows the win image; CarManager also reads it to change mixer levels.
	/// </summary>
	public static float WIN = 6;
    public Image win;

	public string carName = "Car";
	public string inputPrefix = string.Empty;
	/// <summary>
	/// Filled by TrackStart and emptied on level load, so a reload starts from an empty list.
	/// </summary>
	public static List<Car> cars = new List<Car>();
	public InputDevice controller;
	public Image start;

	public AudioSource spinaround;
	/// <summary>
	/// Heading as a fraction of a turn in [0,1), rebuilt from the path tangent every frame.
	/// </summary>
	public float direction;
	public float curAngle;
	List<Sprite> sprites;
	float[] average = new float[smoothing];
	SpriteRenderer renderer;
	/// <summary>
	/// Count of plain rotation frames; sprite indices above this range hold the arm poses.
	/// </summary>
	int rotationSprites = 29;
	public AudioSource scrape;
	public AudioSource screech;
	public AudioSource engine;
	public AudioSource dribble;
	float spinCool = 0;
    /// <summary>
    /// Hoop compares this with its mydir to decide which net counts, and negates it after a correct
    /// score.
    /// </summary>
    public int rightdir;
	[NonSerialized]
	public bool scored = false;

	void OnLevelWasLoaded() {
		cars.Clear();
	}

	[NonSerialized]
	public int Score;

	float targetOffset;

	public float rumble;
	Quaternion rotation;
	/// <summary>
	/// Either +1 or -1: the sign applied to speed when dist advances. A spin-around flips it.
	/// </summary>
	public int TrackDir = -1;
	public float vel = 70;
	float boostMod = 100;
	float brakeMod = 80;
	float breaks;


	public float distanceForceExit = 1;

	ParticleSystem smoke;

	public Color color;
	[NonSerialized]
	public ArmMode mode;

	bool holdShoot;

	public override void TrackStart() {
		rightdir = TrackDir;
		cars.Add(this);
		smoke = GetComponentInChildren<ParticleSystem>();
		smoke.Stop();
		sprites = Resources.LoadAll<Sprite>(carName).ToList();
		renderer = GetComponent<SpriteRenderer>();
	}

	static float SA(float angle) {
		return ((angle - 0.5f) % 1f + 1f) % 1f - 0.5f;
	}

	/// <summary>
	/// Wraps into [0,1): MA(-0.25) = (-0.25 + 1) % 1 = 0.75.
	/// </summary>
	static float MA(float angle) {
		return (angle % 1f + 1f) % 1f;
	}

	/// <summary>
	/// Signed angle in degrees from v1 to v2 about axis n, from atan2 of the triple product and the
	/// dot product.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n) {
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	public SplineInterpolator.TransformRotation CurrentPoint() {
		return currentPath.si.GetReparametrized(dist, currentPath.sc.RealLen);
	}

	float oldOffset;
	bool switched;
	[NonSerialized]
	public bool collide;

	float stealCool;
	public Text ScoreText;
    public float camLeft;


	float smoothbreak;
	bool holdbreak;
	bool dribbled;

	float winTime;
	float shot;

	public override void UpdateTrack() {
		start.enabled = controller == null;
		if(Score >= WIN && !win.enabled) {
			win.enabled = true;
			winTime = Time.time;
		}
		// Once the win image has been up for over a second, any button reloads the level.
		if(win.enabled && Time.time - winTime > 1 && InputManager.ActiveDevice.AnyButton) {
			Application.LoadLevel(Application.loadedLevel);
		}

		// Nothing below runs until every registered car has a controller, so controller is
		// non-null past here.
		if(cars.Where(c => c.controller == null).Any())
			return;

		if(ScoreText != null) {
			ScoreText.text = Score.ToString();
		}
		bool action = controller.Action1.IsPressed;
		// Aim and Shoot add 1 before the clamp, so braking is full in both modes.
		float leftTrigger = Mathf.Clamp01(controller.LeftTrigger.Value) + ((mode == ArmMode.Aim || mode == ArmMode.Shoot)?1:0);
		float breakAmount = Mathf.Clamp01(leftTrigger);
		float rightTrigger = Mathf.Clamp01(controller.RightTrigger);
		// Set on pickup and kept until the button is released, so the press that grabbed the ball
		// does not also start aiming.
		if(!action)
			holdShoot = false;
		if(mode == ArmMode.Resting && action) {
			mode = ArmMode.Out;
		}
        // Moves between 0 and 1 at 4 per second; ChaseCam uses it to pull in and shift sideways.
        if(mode == ArmMode.Out) {
            this.camLeft += Time.deltaTime * 4;
        }
        else {
            this.camLeft -= Time.deltaTime * 4;
        }
        this.camLeft = Mathf.Clamp01(this.camLeft);
		if(mode == ArmMode.Out && !action) {
			mode = ArmMode.Resting;
		}

		if(mode == ArmMode.Aim && !action) {
			shot = 0;
			mode = ArmMode.Shoot;
		}
		if(action && mode == ArmMode.Dribble && !holdShoot) {
			mode = ArmMode.Aim;
		}

		if(mode == ArmMode.Dribble) {
			// Time.time*10 % 5 cycles 0..4 every half second; the sound plays at phase 1 and
			// rearms at phase 0, so once per cycle.
			if(Mathf.FloorToInt(Time.time * 10)%5 == 1 && !dribbled) {
				dribble.Stop();
				dribbled = true;
				dribble.Play();
			}
			if(Mathf.FloorToInt(Time.time * 10)%5 == 0) {
				dribbled = false;
			}
			if(!Ball.instance.possessor) {
				mode = ArmMode.Resting;
			}
		}

		if(mode == ArmMode.Shoot) {
			// shot rises 3 per second, so launch happens after about 0.17 s, from the car's path
			// position with its signed speed, if this car still holds the ball.
			if(shot > 0.5f && Ball.instance.possessor == this) {
				Ball.instance.currentPath = this.currentPath;
				Ball.instance.dist = this.dist;
				Ball.instance.offset = this.offset;
				Ball.instance.Shoot(vel * TrackDir);
			}
			if(shot >= 1) {
				mode = ArmMode.Resting;
				shot = 0;
			}
			else {
				shot += Time.deltaTime * 3;
				shot = Mathf.Clamp01(shot);
			}
		}

		float throttle = rightTrigger;
		// Per second: +100 × throttle, −100 × brake, −20 drag. For example, full throttle alone
		// nets +80, and Aim's brake of 2 gives −200.
		vel += throttle * 100 * Time.deltaTime;
		breaks = mode == ArmMode.Aim ? 2 : breakAmount;
		// Moves halfway toward the target each frame, so a one-frame brake tap stays below the
		// screech threshold.
		smoothbreak = Mathf.Lerp(smoothbreak, breaks, 0.5f);
		// Screech volume runs from 0 at 0.3 to 1 at 1.0; holdbreak blocks a restart until braking
		// falls to 0.1.
		if(!screech.isPlaying && smoothbreak > 0.3f && !holdbreak) {
			holdbreak = true;
			screech.Play();
			smoke.Play();
			screech.loop = false;
			screech.volume = Mathf.Clamp01((smoothbreak - 0.3f) / 0.7f);
		}
		if(smoothbreak <= 0.1f) {
			screech.Stop();
			smoke.Stop();
			holdbreak = false;
		}
		vel -= breaks * 100 * Time.deltaTime;
		vel -= 20f * Time.deltaTime;
		vel = Mathf.Clamp(vel, 0, 200);
		dist += vel * Time.deltaTime * TrackDir;
		// Wraps both directions into [0, RealLen): with a length of 1000, -10 becomes 990.
		dist = (dist%currentPath.sc.RealLen + currentPath.sc.RealLen)%currentPath.sc.RealLen;

		float curAngle = 0;
		float amount = controller.LeftStick.Value.x;
		if(mode == ArmMode.Aim || mode == ArmMode.Shoot) {
			// While aiming or shooting, the stick strafes at trackwidth per second instead of
			// steering.
			curAngle = -0.3f+1f/rotationSprites * amount * TrackDir;
			offset -= amount * trackwidth * Time.deltaTime * TrackDir;
		}
		else {
			// Gain is 0.06 with no triggers, falls to 0.03 at full throttle and rises to 0.13 at
			// full brake.
			curAngle = amount * Mathf.Lerp(Mathf.Lerp(0.06f, 0.03f, rightTrigger), 0.13f, breakAmount);
			// Braking cuts the drift: full brake alone gives factor 0, and full brake with full
			// throttle gives 0.5.
			offset += TrackDir * Mathf.Sin(-curAngle*Mathf.PI*2) * trackwidth * Time.deltaTime * (1-(breakAmount * Mathf.Lerp(1, 0.5f, rightTrigger))) * 7;
		}

		SplineInterpolator.TransformRotation next = CurrentPoint();
		Vector3 nextCarPos = transform.position;
		nextCarPos.y = 5;


		Vector3 ballPos = Ball.instance.transform.position;
		if(mode == ArmMode.Out) {
			// Measured from a point 3 units to the car's side. stealCool then protects the catch
			// for 0.5 s.
			if(Vector3.Distance(nextCarPos + Vector3.Cross(next.tangent, Vector3.up).normalized * 3, ballPos) < 20 && Ball.instance.possessor == null) {
				mode = ArmMode.Dribble;
				Ball.instance.possessor = this;
				Ball.instance.shooter = null;
				holdShoot = true;
				stealCool = 0.5f;
			}
		}


		collide = false;
		foreach(Car car in cars.Where(c=>c != this)) {
			Vector3 pos = car.transform.position;
			pos.y = 0;
			if(mode == ArmMode.Out) {
				// Both cars have arms out and face opposite ways, with a lateral gap of −5..20 and
				// 15..25 ahead. Both reverse and swap offsets over a quarter second.
				if(car.TrackDir != TrackDir && (offset - car.offset) * -TrackDir > -5 && (offset - car.offset) * -TrackDir < 20 && spinCool == 0 && car.mode == ArmMode.Out && (dist - car.dist) * TrackDir > 15 && (dist - car.dist) * TrackDir < 25) {
					mode = ArmMode.Resting;
					spinCool = 1;
					TrackDir *= -1;
					spinaround.Play();
					car.mode = ArmMode.Resting;
					car.spinCool = 1;
					car.TrackDir *= -1;

					car.targetOffset = offset;
					car.oldOffset = car.offset;
					targetOffset = car.offset;
					oldOffset = offset;
				}
			}
			// Within 20 counts as contact: ChaseCam shakes on it, and a dribbling car past
			// stealCool loses the ball, launched with the other car's signed speed.
			if(Vector3.Distance(pos, nextCarPos)<20) {
				collide = true;
				if(mode == ArmMode.Dribble && stealCool <= 0) {
					Ball.instance.currentPath = this.currentPath;
					Ball.instance.dist = this.dist;
					Ball.instance.offset = this.offset;
					Ball.instance.Shoot(car.vel*car.TrackDir);
					Ball.instance.possessor = null;
					Ball.instance.shooter = null;
					mode = ArmMode.Resting;
				}
			}
		}
		if(stealCool > 0) {
			stealCool -= Time.deltaTime;
		}

		if(spinCool > 0) {
			// Runs from 1 to 0 in a quarter second, driving the offset blend.
			spinCool -= Time.deltaTime * 4;
			spinCool = Mathf.Clamp01(spinCool);
			offset = Mathf.Lerp(oldOffset, targetOffset, 1 - spinCool);
		}

		direction = MA(direction);

		float nextAngle = Quaternion.LookRotation(TrackDir * next.tangent).eulerAngles.y / 360.0f;
		nextAngle = MA(nextAngle);

		// A heading change pushes offset sideways; skipped right after a path switch, because
		// direction still belongs to the old path.
		if(!switched) {
			offset += Mathf.Sin((nextAngle-direction)*Mathf.PI*2)*trackwidth*1.6f*TrackDir;
		}
		switched = false;

		// 0 while more than one unit inside the edge, 1 at the edge; it costs up to 5% speed per
		// frame.
		rumble = 1-Mathf.Clamp01(trackwidth-Mathf.Abs(offset));
		vel *= Mathf.Lerp(1, 0.95f, rumble);

		offset = Mathf.Clamp(offset, -trackwidth, trackwidth);

		direction = nextAngle;

		float curSmooth = 0;
		// Shifts the buffer left, sums the older 7 with the new value and divides by 8.
		for(int i =1; i < smoothing; i++) {
			average[i-1] = average[i];
			curSmooth += average[i];
		}
		curSmooth += curAngle;
		average[smoothing-1] = curAngle;
		curSmooth /= smoothing;
		this.curAngle = curSmooth;
	}

	public override void Switch(SplineInterpolator.TransformRotation from, SplineInterpolator.TransformRotation to) {
		switched = true;
	}

	void OnWillRenderObject() {
		transform.rotation = Camera.current.transform.rotation;
		float camAngle = Camera.current.transform.eulerAngles.y / 360;
		float am = camAngle - direction - curAngle;
		// Relative angle wrapped and scaled to 29 frames; am = 0.25 gives 7.25, which rounds to 7.
		int rm = Mathf.RoundToInt((((am) % 1 + 1) % 1) * rotationSprites) % rotationSprites;
		// Out uses 29..46, Aim 47..64, Shoot from 65, and Dribble from 80 with 6 slots per angle
		// plus the 5-phase animation.
		if(mode == ArmMode.Out && rm < 18) {
			rm += rotationSprites;
		}
		else if(mode == ArmMode.Dribble && rm < 15) {
			rm = rm * 6 + Mathf.FloorToInt(Time.time * 10) % 5;
			rm += 80;
		}
		else if(mode == ArmMode.Dribble && rm >= 27) {
			rm = ((rm - 27) + 15) * 6 + Mathf.FloorToInt(Time.time * 10) % 5;
			rm += 80;
		}
		else if(mode == ArmMode.Aim && rm < 18) {
			rm += rotationSprites + 18;
		}
		else if(mode == ArmMode.Shoot && rm < 18 && rm >= 6 && rm < 9) {
			rm = (rm - 6) * 5;
			rm += 65 + Mathf.FloorToInt(shot*5);
		}
		renderer.sprite = sprites[rm];
	}
}
