/*
 * Catches a shot ball at the hoop and scores it or flags the wrong net. frame works as a timer: 0
 * when idle, set just above 0 on a hit, then counted in seconds until it passes 1. ScoreDone
 * returns the ball to its stored dist at height 10, at a time that depends on the randomly chosen
 * half of the animation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Hoop : MonoBehaviour {
	List<Sprite> sprites;
	float frame;
	SpriteRenderer renderer;
	public Camera kasketCam;
	public Car car;
	float storedDist;
	bool otherHoop;

	public Material right;
	public Material wrong;
    public int mydir;
	bool wrongNet;
    public GameObject x;
    public AudioSource horn;
    public AudioSource scoresound;
	void Start () {
		sprites = Resources.LoadAll<Sprite>("Hoop").ToList();
		renderer = GetComponent<SpriteRenderer>();
	}


	// Update is called once per frame
	void Update () {
		// frame == 0 allows only one trigger per animation.
		if(Vector3.Distance(Ball.instance.transform.position, transform.position) < 20 && Ball.instance.shooter != null && frame == 0) {
            // Correct only when shot by this hoop's car while its rightdir matches mydir; flipping
            // rightdir makes the other hoop the next target.
            wrongNet = Ball.instance.shooter != this.car || !(mydir == this.car.rightdir);
            Ball.instance.shooter.scored=true;
            if(!wrongNet) {
                this.car.rightdir *= -1;
                this.car.Score += 2;
                scoresound.Play();
            }
            else {
                x.SetActive(true);
                if(!horn.isPlaying) {
                    horn.Play();
                }
            }
			Ball.instance.vel = Vector3.zero;
			Ball.instance.offset = 0;
			storedDist = Ball.instance.dist;
			Ball.instance.scoring = true;
			kasketCam.gameObject.SetActive(true);
			otherHoop = Random.value > 0.5f;
			frame = 0.0001f;
		}

		transform.parent.GetComponent<Renderer>().material = this.mydir == this.car.rightdir ? right : wrong;

		if(frame > 0) {
			frame += Time.deltaTime;
		}
		// The handback comes after about 0.34 s, or 0.75 s for the alternate animation.
		if(!otherHoop && frame > 0.34375f && Ball.instance.scoring) {
			ScoreDone();
		}
		if(otherHoop && frame > 0.75f && Ball.instance.scoring) {
			ScoreDone();
		}

		if(frame > 1) {
			frame = 0;
            kasketCam.gameObject.SetActive(false);
		}
        if(frame == 0) {
            x.SetActive(false);
        }
	}

	public void ScoreDone() {
		Ball.instance.shooter = null;
		Ball.instance.dist = storedDist;
		Ball.instance.y = 10;
		Ball.instance.scoring = false;
	}
	void OnWillRenderObject() {
		transform.rotation = Camera.current.transform.rotation;
		// With 21 sprites, mid is 10; frame 0.5 shows sprite 6, or 16 for the alternate half.
		int mid = Mathf.FloorToInt((sprites.Count-1)/2);

		renderer.sprite = sprites[frame > 0 ? Mathf.FloorToInt(frame * mid + 1 + (otherHoop ? mid : 0)) : 0];
	}
}
