/*
 * Instruction slideshow. After at least a second since the last slide and with no slide moving, a
 * button press slides the next child RectTransform in from startPosition toward the x of
 * images[0]. A press on the last image loads LevelToLoad.
 */
using UnityEngine;
using InControl;

public class InstructionBehaviour : MonoBehaviour {
	public float accruedTime;
	public string LevelToLoad = "busty";

	private RectTransform[] images;
	public float startPosition = 3280;
	private float tweenedTime;
	private bool animationStarted;
	private int idx = 1;

	void Start () {
		Cursor.visible = false;
		// Includes this object's own RectTransform as images[0], the target the slides move to.
		images = GetComponentsInChildren<RectTransform>();
	}
	
	void Update () {
		if(Input.GetKey(KeyCode.Escape)) {
			Application.Quit();
		}
		accruedTime += Time.deltaTime;
		if(HitShoot() && accruedTime > 1 && !animationStarted) {
			if(idx == images.Length - 1) {
				Application.LoadLevel(LevelToLoad);
			}
			idx = (idx+1)%images.Length;
			animationStarted = true;
			images[idx].position = new Vector3(startPosition, images[idx].position.y, idx);
			Debug.Log("idx: " + idx + " accruedTime: " + accruedTime + " animationStarted: " + animationStarted);
		}

		if(animationStarted){
			tweenedTime += Time.deltaTime;
			// Lerps from the current x by a growing factor, so the slide eases in and arrives by
			// one second.
			images[idx].position = new Vector3(Mathf.Lerp(images[idx].position.x, images[0].position.x, tweenedTime), images[idx].position.y, images[idx].position.z);

			if(tweenedTime > 1.0f){
				tweenedTime = 0;
				accruedTime = 0;
				animationStarted = false;
			}
		}
	}

	private bool HitShoot(){
		return InputManager.ActiveDevice.AnyButton.IsPressed;
	}
}
