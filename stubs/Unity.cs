// Stand-in for the Unity engine, which is not rebuilt here: only the types and members that the game in
// src/ and the start in example/ use. The maths is real and keeps Unity's conventions (left-handed, y up,
// z forward, angles in degrees); the rest holds the state that the host in example/ drives and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 right => new Vector3(1, 0, 0);
		public float magnitude => (float)Math.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static Vector3 operator *(float f, Vector3 a) => a * f;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		static Quaternion AngleAxis(float degrees, Vector3 axis) {
			float half = degrees * Mathf.Deg2Rad / 2, s = Mathf.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(half));
		}

		// Turns about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

		// Faces along forward with y up; a positive x angle tilts the view down.
		public static Quaternion LookRotation(Vector3 forward) =>
			Euler(-Mathf.Atan2(forward.y, (float)Math.Sqrt(forward.x * forward.x + forward.z * forward.z)) * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);

		// The angles that Euler takes, read off the rotation matrix, each within [0, 360).
		public Vector3 eulerAngles {
			get {
				float m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y), m12 = 2 * (y * z - w * x);
				float m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
				return new Vector3(Degrees(Math.Asin(Math.Clamp(-m12, -1, 1))), Degrees(Math.Atan2(m02, m22)), Degrees(Math.Atan2(m10, m11)));
			}
		}

		static float Degrees(double radians) => (float)((radians * Mathf.Rad2Deg % 360 + 360) % 360);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			var u = new Vector3(q.x, q.y, q.z);
			var t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		// Turns from a toward b by the shorter way, at an even rate in t.
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = dot < 0 ? -1 : 1;
			double angle = Math.Acos(Math.Min(1, dot * sign)), sin = Math.Sin(angle);
			float wa = sin < 1e-4 ? 1 - t : (float)(Math.Sin((1 - t) * angle) / sin);
			float wb = (sin < 1e-4 ? t : (float)(Math.Sin(t * angle) / sin)) * sign;
			var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}
	}

	public static class Mathf {
		public const float PI = (float)Math.PI, Rad2Deg = 180 / PI, Deg2Rad = PI / 180;
		public static float Abs(float f) => Math.Abs(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);

		// Eases current toward target, by the shorter way round, as a critically damped spring that settles
		// in about smoothTime seconds; velocity carries the spring's speed from frame to frame.
		public static float SmoothDampAngle(float current, float target, ref float velocity, float smoothTime) {
			target = current + ((target - current) % 360 + 540) % 360 - 180;
			float omega = 2 / smoothTime, change = current - target, step = (velocity + omega * change) * Time.deltaTime;
			float decay = (float)Math.Exp(-omega * Time.deltaTime);
			velocity = (velocity - omega * step) * decay;
			return target + (change + step) * decay;
		}
	}

	// The host sets both each frame.
	public static class Time {
		public static float deltaTime, time;
	}

	public enum KeyCode { Escape, Return, KeypadEnter, UpArrow, LeftArrow, RightArrow, Semicolon, Q, X, Z }

	public static class Input {
		// The keys held down this frame, as the host sets them.
		public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) => held.Contains(key);
	}

	// Records the level asked for, which the host loads after the frame, and that the game quits.
	public static class Application {
		public static string[] levels = new string[0];
		public static int loadedLevel;
		public static int? levelAsked;
		public static bool quitting;
		public static void LoadLevel(int level) { levelAsked = level; }
		public static void LoadLevel(string name) { LoadLevel(Array.IndexOf(levels, name)); }
		public static void Quit() { quitting = true; }
	}

	public static class Cursor {
		public static bool visible = true;
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		public static float value => (float)random.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;
	}

	public static class Resources {
		// Cuts the art that ships with the game, Resources/<path>.png beside the program, into square frames
		// as tall as the sheet, one sprite a frame; the PNG header holds the width and height.
		public static T[] LoadAll<T>(string path) where T : Object {
			byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png"));
			int width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
			return Enumerable.Range(0, width / height).Select(i => new Sprite { name = path + "_" + i }).Cast<T>().ToArray();
		}
	}

	public class Object {
		public string name;
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
	}

	public class GameObject : Object {
		public bool activeSelf = true;
		readonly List<Component> components = new List<Component>();
		public GameObject(string name) { this.name = name; AddComponent<Transform>(); }
		public Transform transform => (Transform)components[0];

		// A Transform added later, such as a RectTransform, takes the place of the first.
		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			if(c is Transform && components.Count > 0)
				components[0] = c;
			else
				components.Add(c);
			return c;
		}

		public void SetActive(bool value) { activeSelf = value; }
		public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		// Its own first, then each child's, depth first.
		public T[] GetComponentsInChildren<T>() => GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	// Positions and rotations are world ones: a parent does not carry its children.
	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 eulerAngles => rotation.eulerAngles;
		public Transform parent;
		public readonly List<Transform> children = new List<Transform>();
		public void SetParent(Transform p) { parent = p; p.children.Add(this); }
		public List<Transform>.Enumerator GetEnumerator() => children.GetEnumerator();
	}

	public class RectTransform : Transform { }

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Camera : Behaviour {
		public static Camera current;
	}

	public class Renderer : Component {
		public Material material;
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
	}

	public class Sprite : Object { }

	public class Material : Object { }

	public struct Color { }

	// Nothing is drawn.
	public class ParticleSystem : Component {
		public void Play() { }
		public void Stop() { }
	}

	// Plays until stopped.
	public class AudioSource : Behaviour {
		public bool isPlaying, loop;
		public float pitch = 1, volume = 1;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour { }

	public class Text : Behaviour {
		public string text;
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
	}
}
