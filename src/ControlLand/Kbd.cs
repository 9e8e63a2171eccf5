/*
 * Keyboard profile for InControl. X or Q maps to Action1, Return or Enter to Menu, which
 * CarManager watches to claim a car, Up to the throttle trigger, Z or semicolon to the brake
 * trigger, and the arrows to the left stick's x axis.
 */
using UnityEngine;
using InControl;
namespace ControlLand {
	public class Kbd : InControl.CustomInputDeviceProfile {
		public Kbd() {
			Name = "Keyboard/Mouse";
			Meta = "A keyboard profile.";
			
			// No dead zone and unit sensitivity, so each key reads as plain 0 or 1.
			Sensitivity            = 1.0f;
			LowerDeadZone          = 0.0f;
			UpperDeadZone          = 1.0f;
			ButtonMappings = new InputControlMapping[] {
				new InputControlMapping {
					Handle = "Shoot",
					Target = InputControlType.Action1,
					Source = KeyCodeButton( KeyCode.X, KeyCode.Q )
				},
				new InputControlMapping {
					Handle = "Start",
					Target = InputControlType.Menu,
					Source = KeyCodeButton( KeyCode.Return, KeyCode.KeypadEnter )
				}
			};
			// Keys driving analog targets make throttle and brake all-or-nothing and steering
			// always full lock.
			AnalogMappings = new InputControlMapping[]{
				new InputControlMapping {
					Handle = "Boost",
					Target = InputControlType.RightTrigger,
					Source = KeyCodeButton( KeyCode.UpArrow )
				},
				new InputControlMapping {
					Handle = "Break",
					Target = InputControlType.LeftTrigger,
					Source = KeyCodeButton( KeyCode.Z, KeyCode.Semicolon )
				},
				new InputControlMapping {
					Handle = "Move Left",
					Target = InputControlType.LeftStickLeft,
					Source = KeyCodeButton( KeyCode.LeftArrow )
				},
				new InputControlMapping {
					Handle = "Move Right",
					Target = InputControlType.LeftStickRight,
					Source = KeyCodeButton( KeyCode.RightArrow )
				}
			};
		}
	}
}
