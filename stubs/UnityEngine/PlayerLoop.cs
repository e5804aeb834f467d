// A plain stand-in for the Unity engine: the player loop that a host calls once a frame, with the
// time, input, screen, cursor and log that the scripts read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The stand-in's own class: plays the engine's player loop for the host. One call to Frame runs
	/// one frame of 0.02 s of real time; the host sets the input of the coming frame before it.
	/// </summary>
	public static class PlayerLoop
	{
		public const float frameTime = 0.02f;
		internal static List<GameObject> gameObjects = new List<GameObject> ();
		internal static List<Component> components = new List<Component> ();
		internal static int frameCount;
		static double gameTime, fixedTime;
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo> ();

		internal static HashSet<string> held = new HashSet<string> (), lastHeld = new HashSet<string> (), down = new HashSet<string> (), up = new HashSet<string> ();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode> ();
		internal static Dictionary<string, float> axes = new Dictionary<string, float> ();
		internal static Vector2? click;

		/// <summary>The scene's objects, in the order they were made.</summary>
		public static IReadOnlyList<GameObject> GameObjects { get { return gameObjects; } }
		/// <summary>What the last OnGUI pass drew: kind, rect, colour and text.</summary>
		public static List<string> Drawn = new List<string> ();

		/// <summary>Empties the scene and sets the clock, input, cursor and time scale back.</summary>
		public static void Reset ()
		{
			foreach (GameObject go in gameObjects.ToArray ())
				if (!go.transform.parent)
					go.DestroyTree ();
			gameObjects.Clear ();
			components.Clear ();
			frameCount = 0;
			gameTime = fixedTime = 0;
			Time.time = 0;
			Time.timeScale = 1;
			Time.deltaTime = frameTime;
			held.Clear ();
			lastHeld.Clear ();
			keys.Clear ();
			axes.Clear ();
			click = null;
			Drawn.Clear ();
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
			Event.current.mousePosition = Vector2.zero;
		}

		/// <summary>Buttons held in the coming frame ("Fire1", "Fire2").</summary>
		public static void Hold (params string[] buttons) { held.UnionWith (buttons); }
		/// <summary>A key pressed in the coming frame.</summary>
		public static void Press (KeyCode key) { keys.Add (key); }
		/// <summary>An axis value ("Mouse X", "Horizontal", …) for the coming frame.</summary>
		public static void SetAxis (string name, float value) { axes [name] = value; }
		/// <summary>A click at this GUI position in the coming frame.</summary>
		public static void Click (Vector2 position) { click = position; }

		/// <summary>
		/// The pending Start calls; the fixed steps that the game time passed, each with FixedUpdate,
		/// the physics step and the resumes of WaitForFixedUpdate; Update; OnGUI.
		/// </summary>
		public static void Frame ()
		{
			frameCount++;
			down = new HashSet<string> (held.Except (lastHeld));
			up = new HashSet<string> (lastHeld.Except (held));
			foreach (MonoBehaviour mb in Behaviours ())
				if (!mb.started && mb.awake && mb.isActiveAndEnabled) {
					mb.started = true;
					Call (mb, "Start", null);
				}
			gameTime += frameTime * Time.timeScale;
			while (fixedTime + Time.fixedDeltaTime <= gameTime + 1e-6) {
				fixedTime += Time.fixedDeltaTime;
				Time.time = (float)fixedTime;
				Time.deltaTime = Time.fixedDeltaTime;
				CallAll ("FixedUpdate");
				foreach (Component c in components.ToArray ())
					if (c is Rigidbody body && body.gameObject.activeInHierarchy)
						body.transform.position += body.velocity * Time.fixedDeltaTime;
				Resume (true);
			}
			Time.time = (float)gameTime;
			Time.deltaTime = frameTime * Time.timeScale;
			CallAll ("Update");
			Resume (false);
			Drawn.Clear ();
			GUI.color = Color.white;
			CallAll ("OnGUI");
			lastHeld = new HashSet<string> (held);
			held.Clear ();
			keys.Clear ();
			axes.Clear ();
			click = null;
		}

		static IEnumerable<MonoBehaviour> Behaviours ()
		{
			return components.OfType<MonoBehaviour> ().ToArray ();
		}

		static void CallAll (string method)
		{
			foreach (MonoBehaviour mb in Behaviours ())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					Call (mb, method, null);
		}

		static void Resume (bool fixedStep)
		{
			foreach (MonoBehaviour mb in Behaviours ())
				foreach (Coroutine c in mb.coroutines.ToArray ()) {
					if ((c.routine.Current is WaitForFixedUpdate) != fixedStep || !fixedStep && c.frame == frameCount)
						continue;
					c.frame = frameCount;
					if (!mb.coroutines.Contains (c))
						continue;
					if (!c.routine.MoveNext ())
						mb.coroutines.Remove (c);
				}
		}

		/// <summary>Awake the first time, then OnEnable when active and enabled.</summary>
		internal static void Wake (MonoBehaviour mb)
		{
			if (!mb.awake) {
				mb.awake = true;
				Call (mb, "Awake", null);
			}
			if (mb.isActiveAndEnabled)
				Call (mb, "OnEnable", null);
		}

		internal static void Activate (GameObject go)
		{
			foreach (Component c in go.components.ToArray ())
				if (c is MonoBehaviour mb && go.activeInHierarchy)
					Wake (mb);
			foreach (Transform child in go.transform.children.ToArray ())
				if (child.gameObject.activeInHierarchy)
					Activate (child.gameObject);
		}

		/// <summary>A deactivated object's coroutines stop.</summary>
		internal static void Deactivate (GameObject go)
		{
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour> ())
				mb.coroutines.Clear ();
		}

		/// <summary>Calls the method of that name, public or private, as the engine does; an exception is logged.</summary>
		internal static void Call (MonoBehaviour mb, string name, object arg)
		{
			MethodInfo method = Find (mb.GetType (), name, 1) ?? Find (mb.GetType (), name, 0);
			if (method == null)
				return;
			try {
				method.Invoke (mb, method.GetParameters ().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				Console.WriteLine ("Exception: " + e.InnerException);
			}
		}

		static MethodInfo Find (Type type, string name, int parameters)
		{
			if (methods.TryGetValue ((type, name, parameters), out MethodInfo found))
				return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault (m => m.Name == name && m.GetParameters ().Length == parameters);
			return methods [(type, name, parameters)] = found;
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime = PlayerLoop.frameTime;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1;
	}

	public enum KeyCode { None, C, L, N, R, V }

	public static class Input
	{
		public static bool GetButton (string buttonName) { return PlayerLoop.held.Contains (buttonName); }
		public static bool GetButtonDown (string buttonName) { return PlayerLoop.down.Contains (buttonName); }
		public static bool GetButtonUp (string buttonName) { return PlayerLoop.up.Contains (buttonName); }
		public static bool GetKeyDown (KeyCode key) { return PlayerLoop.keys.Contains (key); }
		public static float GetAxis (string axisName) { return PlayerLoop.axes.TryGetValue (axisName, out float v) ? v : 0; }
		public static float GetAxisRaw (string axisName) { return GetAxis (axisName); }
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public static class Debug
	{
		public static void Log (object message) { Console.WriteLine ("Log: " + message); }
		public static void LogWarning (object message) { Console.WriteLine ("Warning: " + message); }
	}
}
