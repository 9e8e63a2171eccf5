/*
 * Follows one car in LateUpdate. Each frame it restores the unshaken position from unrumble,
 * computes a new one, and then adds random shake, so the shake never builds up. It also sets the
 * car's engine and scrape sounds from speed, rumble and collide.
 */
using UnityEngine;

public class ChaseCam : MonoBehaviour {
	public Car car;
	Vector3 unrumble;
	float vel;
	float smoothDir;
	public float DistanceBehindCar = 5;
	public float LookBeyondCar = 5;
	// Use this for initialization
	void Start () {
		unrumble = transform.position;
	}

	float backaway;
	// Update is called once per frame
	void LateUpdate () {
		transform.position = unrumble;

		// Rises 2 per second while this car is the ball's shooter; the cubic ease-out pulls the
		// camera up to 10 units further back.
		backaway += Time.deltaTime * (Ball.instance.shooter == car ? 1 : -1) * 2;

		backaway = Mathf.Clamp01(backaway);

		float ease = 1 - (1-backaway) * (1-backaway) * (1-backaway);

		Vector3 pos = transform.position;
		float y = pos.y;
		Vector3 forward = Quaternion.Euler(0, smoothDir, 0) * Vector3.forward;

		// Follows heading plus 35% of the steering angle, converted from turns to degrees.
		smoothDir = Mathf.SmoothDampAngle(smoothDir, (car.direction + car.curAngle*0.35f) * 360.0f,ref vel, 0.2f);
		float cl = car.camLeft;
		cl = 1 - (1-cl) * (1-cl);
		// Speed adds distance: at 200, (200−100)/200 = 0.5 adds 5. An eased camLeft blends toward
		// half distance and 3 units sideways.
		pos = car.transform.position - forward * Mathf.Lerp(DistanceBehindCar + ease*10 + Mathf.Clamp01((car.vel-100)/200) * 10, DistanceBehindCar/2, cl);
		pos += Vector3.Cross(forward, Vector3.up).normalized * cl * 3;
		Vector3 lookAt = car.transform.position + forward * LookBeyondCar;
		pos.y = y;

		if(car.engine != null) {
			float pitch = Mathf.Clamp01(car.vel / 200);
			car.engine.pitch = pitch;
			// Volume is pitch − 0.2, so silent until speed reaches 40.
			car.engine.volume = Mathf.Clamp01(pitch - 0.6f+0.4f);
		}
		if(car.scrape != null) {
			car.scrape.volume = car.collide ? 1 : Mathf.Clamp01(car.rumble * Mathf.Clamp01(car.vel / 100));
		}

		Quaternion rotation = Quaternion.LookRotation(lookAt - transform.position);
	 	unrumble = pos;
		float angle = UnityEngine.Random.Range(0, 2 * Mathf.PI);
		// Shake radius is 1 on contact; otherwise at most 0.125, scaled by rumble and speed up to
		// 100.
		Vector3 randomness = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * (car.collide ? 1 : (car.rumble * 0.125f) * Mathf.Clamp01(car.vel / 100));
		transform.position = pos + randomness;
		transform.rotation = Quaternion.Slerp(transform.rotation, rotation, 0.2f);
	}
}
