// The host: plays Unity's part for the scripts. It runs level 0 (SplashScreen) until that calls
// Application.LoadLevel(1), then builds level 1 around MainController and runs one frame; then it runs the frames
// of each command read from standard input and prints a line of state after the start and after each command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Program {
	/// <summary>
	/// LoadLevel1 replaces this list, so SplashScreen gets no frames after level 1 is built.
	/// </summary>
	private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
	/// <summary>
	/// Frame calls Start for a behaviour only when Add returns true, which happens on its first
	/// active frame.
	/// </summary>
	private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
	private static MainController main;
	/// <summary>
	/// Set through Application.quitting; once true, Frame runs no script and Main reads no more
	/// commands.
	/// </summary>
	private static bool quit;

	public static void Main() {
		Application.quitting += () => quit = true;
		// A fixed step: every frame counts as a thirtieth of a second, so wait 30 is one second
		// for scripts that use Time.deltaTime.
		Time.deltaTime = 1f / 30f;
		behaviours.Add(new GameObject("SplashScreen").AddComponent<SplashScreen>());
		while(Application.loadedLevel != 1) {
			Frame();
		}
		LoadLevel1();
		Frame();
		PrintState();
		string line;
		while(!quit && (line = Console.ReadLine()) != null) {
			// Repeated spaces give no empty words; a blank line gives no words, so it runs nothing
			// and prints no state.
			string[] command = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if(command.Length > 0) {
				Run(command);
				PrintState();
			}
		}
	}

	private static void LoadLevel1() {
		main = new GameObject("MainController").AddComponent<MainController>();
		behaviours = new List<MonoBehaviour> { main };
		main.batteryScreen = new GameObject("BatteryScreen");
		main.exitScreen = Inactive(new GameObject("ExitScreen"));
		main.rateScreen = Inactive(new GameObject("RateScreen"));
		main.facebookScreen = Inactive(new GameObject("FacebookScreen"));
		// Six fields named PowerField0 to PowerField5, each with a renderer and hidden at first;
		// PrintState strips the ten-letter prefix to show only the digit.
		main.powerFields = Enumerable.Range(0, 6).Select(i => Inactive(Shown("PowerField" + i))).ToArray();
		main.materialPowerFieldGreen = new Material { name = "Green" };
		main.materialPowerFieldYellow = new Material { name = "Yellow" };
		main.materialPowerFieldRed = new Material { name = "Red" };
		main.audioSource = main.gameObject.AddComponent<AudioSource>();
		main.chargingStartClip = new AudioClip { name = "chargingStart" };
		main.chargingStopClip = new AudioClip { name = "chargingStop" };
		new GameObject("BatteryLevelValue").AddComponent<TextMesh>();
		new GameObject("ProducedEnergyValue").AddComponent<TextMesh>();
		foreach(string name in new[] { "ChargerPlus", "ChargerMinus", "ChargerPlus2", "ChargerMinus2" }) {
			Shown(name);
		}
		// Screen-pixel rectangles (xMin, yMin, xMax, yMax) that don't overlap, so Raycast hits
		// just one object at a point.
		Touchable(Shown("Charger"), 100, 300, 700, 400).tag = "Charger";
		Touchable(Shown("Charger2"), 100, 500, 700, 600).tag = "Charger2";
		Touchable(new GameObject("ButtonGPGAchievements"), 100, 800, 300, 900);
		Touchable(new GameObject("ButtonGPGLeaderboards"), 400, 800, 600, 900);
		Touchable(new GameObject("ButtonYes"), 100, 1000, 300, 1100);
		Touchable(new GameObject("ButtonNo"), 400, 1000, 600, 1100);
	}

	private static GameObject Inactive(GameObject g) {
		g.SetActive(false);
		return g;
	}

	/// <summary>
	/// A new Material starts white, so Rgb prints 255,255,255 for a bar until a script changes its
	/// colour.
	/// </summary>
	private static GameObject Shown(string name) {
		GameObject g = new GameObject(name);
		g.AddComponent<Renderer>().material = new Material();
		return g;
	}

	private static GameObject Touchable(GameObject g, float xMin, float yMin, float xMax, float yMax) {
		Collider c = g.AddComponent<Collider>();
		c.xMin = xMin;
		c.yMin = yMin;
		c.xMax = xMax;
		c.yMax = yMax;
		return g;
	}

	// Calls Start once, then Update, on every active MonoBehaviour, as Unity does; none after Application.Quit.
	private static void Frame(KeyCode key = KeyCode.None, params Touch[] touches) {
		Input.keyDown = key;
		Input.touches = touches;
		foreach(MonoBehaviour b in behaviours.ToArray()) {
			// An inactive object gets neither call, and its Start waits for its first active
			// frame; checking quit inside the loop stops the rest of a frame after Quit.
			if(quit || !b.gameObject.activeSelf) {
				continue;
			}
			if(started.Add(b)) {
				Call(b, "Start");
			}
			Call(b, "Update");
		}
	}

	private static void Call(MonoBehaviour b, string method) {
		// Finds public or private instance methods by name; a behaviour without the method gives
		// null and is passed over.
		b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
	}

	private static void Run(string[] command) {
		// One collider per name after the verb; a name with no active object, or one without a
		// collider, gives null.
		Collider[] targets = command.Skip(1).Select(name => GameObject.Find(name)?.GetComponent<Collider>()).ToArray();
		bool touchable = targets.Length > 0 && !targets.Contains(null);
		if(command[0] == "escape") {
			Frame(KeyCode.Escape);
		} else if(command[0] == "wait" && command.Length == 2 && int.TryParse(command[1], out int frames)) {
			for(int i = 0; i < frames; i++) {
				Frame();
			}
		} else if(command[0] == "tap" && touchable && targets.Length == 1) {
			// Centre of the rectangle; for Charger (100, 300, 700, 400) it is (400, 350).
			Vector2 centre = new Vector2((targets[0].xMin + targets[0].xMax) / 2, (targets[0].yMin + targets[0].yMax) / 2);
			Frame(KeyCode.None, Finger(0, centre, TouchPhase.Began));
			Frame(KeyCode.None, Finger(0, centre, TouchPhase.Ended));
		} else if((command[0] == "swipe" || command[0] == "swipe-right") && touchable && targets.Length <= 2) {
			Swipe(targets, command[0] == "swipe" ? -1 : 1);
		} else {
			// Names that don't resolve land here too; Main still prints the state afterwards.
			Console.WriteLine("commands: tap NAME, swipe NAME [NAME2], swipe-right NAME [NAME2], escape, wait N (NAME: an active object that can be touched)");
		}
	}

	// One finger a bar, put down at one end and moved to the other in 20 steps of one frame each, then lifted.
	private static void Swipe(Collider[] bars, int direction) {
		const int steps = 20;
		// 22 frames: step 0 is Began, steps 1 to 20 are Moved, and step 21 is Ended at the same
		// point as step 20.
		for(int step = 0; step <= steps + 1; step++) {
			TouchPhase phase = step == 0 ? TouchPhase.Began : (step > steps ? TouchPhase.Ended : TouchPhase.Moved);
			// Each bar gets its own finger, its index in bars, so two bars are swiped at once.
			Frame(KeyCode.None, bars.Select((c, finger) => {
				// Distance moved, a pixel in from each end: for Charger's 600 pixels it is 598 *
				// step / 20, so a left swipe is at x = 400 at step 10 and x = 101 at the end.
				float length = (c.xMax - c.xMin - 2) * Math.Min(step, steps) / steps;
				float x = direction < 0 ? c.xMax - 1 - length : c.xMin + 1 + length;
				return Finger(finger, new Vector2(x, (c.yMin + c.yMax) / 2), phase);
			}).ToArray());
		}
	}

	private static Touch Finger(int fingerId, Vector2 position, TouchPhase phase) {
		return new Touch { fingerId = fingerId, position = position, phase = phase };
	}

	// Both texts, the active screen, the lit power fields and their material, the bars' colours (0-255 each, as shown).
	private static void PrintState() {
		GameObject[] screens = { main.batteryScreen, main.exitScreen, main.rateScreen, main.facebookScreen };
		// Only lit fields, as digit:material; for example, PowerField3 with the Red material gives
		// 3:Red.
		IEnumerable<string> fields = main.powerFields.Where(f => f.activeSelf).Select(f => f.name.Substring(10) + ":" + f.GetComponent<Renderer>().material.name);
		Console.WriteLine("state: " + Text("BatteryLevelValue") + " | " + Text("ProducedEnergyValue")
			+ " | screen " + string.Join(",", screens.Where(s => s.activeSelf).Select(s => s.name))
			+ " | fields " + string.Join(" ", fields) + " | bar1 " + Rgb("Charger") + " | bar2 " + Rgb("Charger2"));
	}

	private static string Text(string name) {
		return GameObject.Find(name).GetComponent<TextMesh>().text;
	}

	private static string Rgb(string name) {
		Color c = GameObject.Find(name).GetComponent<Renderer>().material.color;
		// Each channel is clamped to 0-1, scaled and rounded, so 0.5 gives 127.5, which Math.Round
		// takes to 128.
		return string.Join(",", new[] { c.r, c.g, c.b }.Select(v => Mathf.RoundToInt(Math.Clamp(v, 0f, 1f) * 255)));
	}
}
