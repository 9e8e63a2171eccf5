// Stand-in for InControl, the third-party input library, which no registry serves: a small working
// replacement with only the members that the game and the example use. A device made from a profile reads
// its keys on every update; a device with no profile is a gamepad whose controls the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl {
	public enum InputControlType { Action1, Menu, LeftTrigger, RightTrigger, LeftStickLeft, LeftStickRight }

	public class InputControl {
		public float Value;
		internal float lastValue;
		public bool IsPressed => Value > 0;
		public static implicit operator bool(InputControl control) => control.IsPressed;
		public static implicit operator float(InputControl control) => control.Value;
	}

	public class TwoAxisInputControl {
		public Vector2 Value;
	}

	public class InputControlMapping {
		public string Handle;
		public InputControlType Target;
		public KeyCode[] Source;
	}

	public class CustomInputDeviceProfile {
		public string Name, Meta;
		public float Sensitivity, LowerDeadZone, UpperDeadZone;
		public InputControlMapping[] ButtonMappings = new InputControlMapping[0], AnalogMappings = new InputControlMapping[0];
		// A control that is 1 while any of the keys is down.
		protected static KeyCode[] KeyCodeButton(params KeyCode[] keys) => keys;
	}

	public class InputDevice {
		readonly CustomInputDeviceProfile profile;
		readonly InputControl[] controls = Enum.GetValues<InputControlType>().Select(t => new InputControl()).ToArray();
		// Each control's value for the next update, by InputControlType.
		public readonly float[] State = new float[Enum.GetValues<InputControlType>().Length];
		public readonly InputControl AnyButton = new InputControl();
		public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();

		public InputDevice(CustomInputDeviceProfile profile = null) { this.profile = profile; }

		public InputControl Action1 => controls[(int)InputControlType.Action1];
		public InputControl LeftTrigger => controls[(int)InputControlType.LeftTrigger];
		public InputControl RightTrigger => controls[(int)InputControlType.RightTrigger];
		InputControl Menu => controls[(int)InputControlType.Menu];
		// Holds on the update in which Menu goes down.
		public bool MenuWasPressed => Menu.IsPressed && Menu.lastValue <= 0;
		internal bool AnyPressed => controls.Any(c => c.IsPressed);

		internal void Update() {
			if(profile != null)
				foreach(var mapping in profile.ButtonMappings.Concat(profile.AnalogMappings))
					State[(int)mapping.Target] = mapping.Source.Any(Input.GetKey) ? 1 : 0;
			for(int i = 0; i < controls.Length; i++) {
				controls[i].lastValue = controls[i].Value;
				controls[i].Value = State[i];
			}
			AnyButton.Value = Math.Max(Action1.Value, Menu.Value);
			LeftStick.Value = new Vector2(controls[(int)InputControlType.LeftStickRight].Value - controls[(int)InputControlType.LeftStickLeft].Value, 0);
		}
	}

	public static class InputManager {
		public static readonly List<InputDevice> Devices = new List<InputDevice>();
		// The device that last had a control pressed.
		public static InputDevice ActiveDevice { get; private set; } = new InputDevice();

		public static void Setup() {
			Devices.Clear();
			ActiveDevice = new InputDevice();
		}

		// The host calls it once a frame.
		public static void Update() {
			foreach(var device in Devices) {
				device.Update();
				if(device.AnyPressed)
					ActiveDevice = device;
			}
		}
	}
}
