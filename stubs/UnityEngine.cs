// Stand-in for the Unity engine (UnityEngine), a host program that can't be had here: only the members that
// the scripts and the host call. The host in example/ plays the rest of Unity's part: it builds the scenes,
// sets the input and runs the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name;
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		private List<Component> components = new List<Component>();
		public string tag;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			all.Add(this);
		}

		public static GameObject Find(string name) {
			return all.Find(g => g.activeSelf && g.name == name);
		}

		public T GetComponent<T>() {
			foreach(Component component in components) {
				if(component is T found) {
					return found;
				}
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
	}

	public class MonoBehaviour : Component {
	}

	public class TextMesh : Component {
		public string text;
	}

	public class Renderer : Component {
		public Material material;
	}

	public class Material : Object {
		public Color color = new Color(1f, 1f, 1f);
	}

	// The rectangle of the screen that the object covers, in pixels.
	public class Collider : Component {
		public float xMin, yMin, xMax, yMax;
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Component {
		public void PlayOneShot(AudioClip clip) {
			Console.WriteLine("sound " + clip.name);
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b) {
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v) {
			return new Vector3(v.x, v.y, 0f);
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public static Vector3 zero = new Vector3(0f, 0f, 0f);
		public static Vector3 forward = new Vector3(0f, 0f, 1f);

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static bool operator ==(Vector3 a, Vector3 b) {
			// Exact comparison, unlike Unity, whose == treats vectors within a tiny distance as
			// equal.
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return other is Vector3 v && this == v;
		}

		public override int GetHashCode() {
			return HashCode.Combine(x, y, z);
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public Vector2 position;
		public int fingerId;
		public TouchPhase phase;
	}

	public enum KeyCode { None, Escape }

	// The host sets the touches and the key pressed down for each frame.
	public static class Input {
		public static Touch[] touches = new Touch[0];
		public static KeyCode keyDown;

		public static int touchCount {
			get { return touches.Length; }
		}

		public static bool GetKeyDown(KeyCode key) {
			return key == keyDown;
		}
	}

	public class Camera {
		public static Camera main = new Camera();

		// Screen pixels are world units here.
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return position;
		}
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public static class Physics {
		// Hits the active object whose rectangle holds the point.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			// Direction and maxDistance are ignored and, where rectangles overlap, the object
			// created first wins, unlike Unity, which casts a ray and reports the nearest hit.
			foreach(GameObject g in GameObject.all) {
				Collider c = g.GetComponent<Collider>();
				if(g.activeSelf && c != null && origin.x >= c.xMin && origin.x <= c.xMax && origin.y >= c.yMin && origin.y <= c.yMax) {
					hitInfo.collider = c;
					return true;
				}
			}
			return false;
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Mathf {
		public static int RoundToInt(float f) {
			return (int)Math.Round(f);
		}
	}

	public static class Random {
		public static float value {
			get { return System.Random.Shared.NextSingle(); }
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine("error: " + message);
		}
	}

	public static class Application {
		public static int loadedLevel { get; private set; }
		public static event Action quitting;

		// Prints the address, as the phone would open it.
		public static void OpenURL(string url) {
			Console.WriteLine("open " + url);
		}

		public static void LoadLevel(int index) {
			loadedLevel = index;
		}

		public static void Quit() {
			// Only raises quitting and leaves the process running, unlike Unity, whose Quit closes
			// the player.
			quitting?.Invoke();
		}
	}

	public class WaitForSeconds {
		/// <summary>
		/// The seconds are ignored, unlike Unity, where yielding this in a coroutine waits that
		/// long.
		/// </summary>
		public WaitForSeconds(float seconds) {
		}
	}
}
