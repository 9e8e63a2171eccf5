/*
 * Binds input devices to cars and sets the crowd and music mixer levels. For each car without a
 * controller, Update scans devices: a device already listed in the static mappings goes back to
 * its mapped car, and otherwise the first device pressing Menu claims the car. Mappings and mixer
 * baselines are static, so they outlast level reloads.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Linq;
using System.Collections.Generic;
using InControl;

public class CarManager : MonoBehaviour {
	public List<Car> cars;

	public static Dictionary<int, int> mappings = new Dictionary<int, int>();

	void Start () {
		Cursor.visible = false;
		// Baselines are read only while crowd is still 0, so later reloads keep the first values.
		if(crowd == 0) {
			mixer.GetFloat("Crowd", out crowd);
			mixer.GetFloat("Jam", out jam);
		}
	}

	public AudioMixer mixer;
	static float crowd;
	static float jam;
	// Update is called once per frame
	void Update () {
		Debug.Log("MAPPINGS: " + mappings.Count);
		if(Input.GetKey(KeyCode.Escape)) {
			Application.Quit();
		}
		for(int i = 0; i < cars.Count; i++) {
			var car = cars[i];
			if(car.controller == null) {
				for(int c = 0; c < InputManager.Devices.Count; c++) {
					var check = InputManager.Devices[c];
					if(mappings.ContainsKey(c)) {
						cars[mappings[c]].controller = check;
					}
					else if(check.MenuWasPressed) {
						car.controller = check;
						mappings[c] = i;
						break;
					}
				}
			}
		}

		// Any winner mutes Jam to -80 and raises Crowd to 10.
		bool win = Car.cars.Any(c => c.Score >= Car.WIN);
		mixer.SetFloat("Jam", win ? -80 : jam);
		mixer.SetFloat("Crowd", win ? 10 : crowd);
	}
}
