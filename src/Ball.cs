using UnityEngine;

public class Ball : TrackThing {
	public static Ball instance;
	public Car possessor;
	public Car shooter;
	// Across the track, up, and along it in units a second.
	public Vector3 vel;
	public float y;
	[System.NonSerialized]
	public bool scoring;
	public float throwUp = 40;
	public float gravity = 40;
	public float rollFriction = 40;

	public override void TrackStart() {
		instance = this;
	}

	// Throws the ball along the track and upward; the sign of speed is the direction along the path.
	public void Shoot(float speed) {
		shooter = possessor;
		possessor = null;
		vel = new Vector3(0, throwUp, speed);
	}

	public override void UpdateTrack() {
		if(scoring)
			return;
		if(possessor != null) {
			currentPath = possessor.currentPath;
			dist = possessor.dist;
			offset = possessor.offset;
		}
		else {
			dist += vel.z * Time.deltaTime;
			vel.y -= gravity * Time.deltaTime;
			y += vel.y * Time.deltaTime;
			// Landing ends the shot; the ball rolls on and slows to a stop.
			if(y <= 0) {
				y = 0;
				vel.y = 0;
				shooter = null;
				vel.z -= Mathf.Clamp(vel.z, -rollFriction * Time.deltaTime, rollFriction * Time.deltaTime);
			}
		}
		transform.position = new Vector3(transform.position.x, y, transform.position.z);
	}
}
