// The host's part: builds the example scene in code, as a scene file and the inspector would, and
// plays it frame by frame on typed input with the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TrueBullet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Builds a small shooting scene entirely in code and then drives it one typed line at a time.
	/// The constructor makes each root object inactive while it adds components and sets fields,
	/// wires the slider, button and pointer events, and only then activates the roots in a fixed
	/// order. Play turns a line into a command: show prints camera, time and drawn GUI state or one
	/// object's tree; slider, button, enter, exit and set change the scene; any other line becomes
	/// frame input that Frames passes to PlayerLoop. Find and Field are the lookups these commands
	/// share.
	/// </summary>
	public class Host
	{
		/// <summary>
		/// The three tables run in parallel and must keep one length and order: index i gives the
		/// slider object's name, the panel method its value goes to, and row i of sliderRanges as
		/// min and max, so index 2 makes CycleTime, wired to CycleTime_Changed, ranging 0.05 to
		/// 0.3.
		/// </summary>
		static readonly string[] sliderNames = { "WindEast", "WindNorth", "CycleTime", "BulletSpeed", "Cd", "BulletDiameter", "BulletMass", "Latitude", "Ricochets", "RicochetVolume" };
		static readonly string[] sliderHandlers = { "WindEast_Changed", "WindNorth_Changed", "CycleTime_Changed", "BulletSpeed_Changed", "Cd_Changed", "BulletDiameter_Changed", "BulletMass_Changed", "Latitude_Changed", "Ricochets_Changed", "RicochetSoundVolume_Changed" };
		static readonly float[,] sliderRanges = { { -30, 30 }, { -30, 30 }, { 0.05f, 0.3f }, { 0, 40 }, { 0, 1 }, { 0, 0.3f }, { 0, 0.3f }, { -90, 90 }, { 0, 5 }, { 0, 1 } };
		/// <summary>
		/// Keyed by the whole trimmed input line, such as "enter Panel"; Play does not collapse
		/// inner spaces, so the typed line must match the key exactly.
		/// </summary>
		readonly Dictionary<string, UnityEvent> pointerEvents = new Dictionary<string, UnityEvent> ();

		/// <summary>Builds the scene with its objects inactive and their fields set, then activates it.</summary>
		public Host ()
		{
			PlayerLoop.Reset ();
			// Prefabs are roots that Make leaves inactive and the final activation skips; scripts
			// get them through fields and clone them, and Instantiate activates each clone.
			Transform bullet = Prefab ("Bullet", typeof(Renderer));
			Transform trail = Prefab ("Trail", typeof(TrailRenderer));
			trail.GetComponent<TrailRenderer> ().time = 0.5f;
			// Set before any plane is cloned, so each clone copies the trigger setting.
			Transform hitPlane = Prefab ("HitPlane", typeof(HitPlane_True), typeof(BoxCollider));
			hitPlane.GetComponent<BoxCollider> ().isTrigger = true;
			Make ("Mark", hitPlane, Vector3.zero, typeof(Renderer)).GetComponent<Renderer> ().sharedMaterial.SetColor ("_Color", new Color (1, 0, 0, 1));
			Transform windArrow = Prefab ("WindArrow"), northArrow = Prefab ("NorthArrow");

			GameObject worldCamera = Make ("World Camera", null, new Vector3 (0, 150, 100), typeof(Camera), typeof(AudioListener));
			worldCamera.transform.rotation = Quaternion.LookRotation (-Vector3.up, Vector3.forward);

			// Ground is 400 wide and 1200 long with its top face at y 0 (centre -0.5 plus half of
			// height 1); along z it runs from 500 - 600 = -100 to 1100.
			GameObject ground = Make ("Ground", null, new Vector3 (0, -0.5f, 500), typeof(BoxCollider), typeof(Environment_True));
			ground.transform.localScale = new Vector3 (400, 1, 1200);

			GameObject mainCamera = Make ("Main Camera", null, new Vector3 (0, 1.6f, 0), typeof(Camera), typeof(AudioListener), typeof(GUI_True),
				typeof(Crosshair_True), typeof(SimpleMouseLook_True), typeof(ToggleLockCursor_True));
			// Camera.main only returns a camera tagged "MainCamera", so this must be set before
			// anything reads Camera.main.
			mainCamera.tag = "MainCamera";
			mainCamera.GetComponent<Crosshair_True> ().crosshair = new Texture { name = "crosshair" };
			// As a child of the main camera the gun turns with it; it is active itself, but its
			// scripts are not woken until the camera's root is activated at the end.
			GameObject gun = Make ("Gun", mainCamera.transform, new Vector3 (0.2f, -0.2f, 0.5f), typeof(AudioSource), typeof(Gun_True), typeof(SpinDrift_True),
				typeof(VelocityDependentCd_True), typeof(GoodRicochets_True), typeof(BulletCamera_True), typeof(WindIndicator_True));
			Gun_True gunScript = gun.GetComponent<Gun_True> ();
			gunScript.bulletMeshPrefab = bullet;
			gunScript.trailRendererPrefab = trail;
			gunScript.gunSound = new AudioClip { name = "gunshot" };
			gunScript.ricochetSounds = new[] { new AudioClip { name = "ricochet1" }, new AudioClip { name = "ricochet2" } };
			gunScript.bulletMarkMaterial = new Material { name = "bulletMark" };
			Set (gunScript, "useSpinDrift", true);
			Set (gunScript, "useVelocityDependentCd", true);
			gun.GetComponent<BulletCamera_True> ().worldCameraTransform = worldCamera.transform;
			WindIndicator_True indicator = gun.GetComponent<WindIndicator_True> ();
			indicator.windArrowPrefab = windArrow;
			indicator.northArrowPrefab = northArrow;
			indicator.showNorth = true;

			GameObject targets = Make ("Targets", null, Vector3.zero, typeof(HitPlaneDistributor_True));
			targets.GetComponent<HitPlaneDistributor_True> ().hitPlanrPrefab = hitPlane;
			GameObject target = Make ("Target", targets.transform, new Vector3 (0, 1.4f, 90), typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource), typeof(CircularMotion_True));
			target.GetComponent<AudioSource> ().clip = new AudioClip { name = "targetHit" };
			Set (target.GetComponent<CircularMotion_True> (), "center", new Vector3 (5, 0, 100));
			Make ("Plate", targets.transform, new Vector3 (0.2f, 1.4f, 200), typeof(BoxCollider)).transform.localScale = new Vector3 (2.5f, 2.5f, 0.2f);
			Make ("Target88", targets.transform, new Vector3 (-20, 1, 50), typeof(BoxCollider));

			GameObject panel = Make ("Panel", null, Vector3.zero, typeof(GUI_Panel_True));
			GUI_Panel_True panelScript = panel.GetComponent<GUI_Panel_True> ();
			panelScript.Gun = gun.transform;
			for (int i = 0; i < sliderNames.Length; i++) {
				Slider slider = Make (sliderNames [i], panel.transform, Vector3.zero, typeof(Slider)).GetComponent<Slider> ();
				slider.minValue = sliderRanges [i, 0];
				slider.maxValue = sliderRanges [i, 1];
				Make (sliderNames [i], slider.transform, Vector3.zero, typeof(Text)).GetComponent<Text> ().text = sliderNames [i];
				// The handle sits at the right of the screen, in screen coordinates (y up).
				slider.handleRect = (RectTransform)new GameObject ("Handle", typeof(RectTransform)).transform;
				slider.handleRect.parent = slider.transform;
				// Handles stack downward 40 apart: WindEast (i 0) at y 600, CycleTime at 520,
				// RicochetVolume (i 9) at 240, each with a 20 by 20 rect centred on that point.
				slider.handleRect.position = new Vector3 (1100, 600 - 40 * i, 0);
				slider.handleRect.rect = new Rect (-10, -10, 20, 20);
				// Indices 3, 5 and 6 are BulletSpeed, BulletDiameter and BulletMass; they must
				// follow sliderNames if that table is reordered.
				bool quadratic = i == 3 || i == 5 || i == 6;
				Component label = slider.gameObject.AddComponent (quadratic ? typeof(GUI_SliderQuadratic_True) : typeof(GUI_Slider_True));
				// Each value change reaches the panel's handler first and the label's
				// MySliderChanged second; Handler binds by method name, so a wrong name throws
				// here while the scene is built.
				slider.onValueChanged.AddListener (Handler<float> (panelScript, sliderHandlers [i]));
				slider.onValueChanged.AddListener (Handler<float> (label, "MySliderChanged"));
			}
			Button (panel.transform, "Autoreload").AddListener (panelScript.Autoreload_Clicked);
			Button (panel.transform, "Autofire").AddListener (panelScript.Autofire_Clicked);
			// Hide and Show each point at the other through otherButton; only Hide is activated at
			// the end, so Show starts inactive and cannot be clicked.
			Button hide = Make ("Hide", null, Vector3.zero, typeof(Button), typeof(GUI_Button_True)).GetComponent<Button> ();
			Button show = Make ("Show", null, Vector3.zero, typeof(Button), typeof(GUI_Button_True)).GetComponent<Button> ();
			hide.GetComponent<GUI_Button_True> ().otherButton = show;
			show.GetComponent<GUI_Button_True> ().otherButton = hide;
			hide.onClick.AddListener (hide.GetComponent<GUI_Button_True> ().MyButtonClicked);
			// Deactivating the panel makes its sliders and buttons inactive in hierarchy, so Play
			// then refuses slider and button commands for them until Show is clicked.
			hide.onClick.AddListener (() => panel.SetActive (false));
			show.onClick.AddListener (show.GetComponent<GUI_Button_True> ().MyButtonClicked);
			show.onClick.AddListener (() => panel.SetActive (true));
			pointerEvents ["enter Panel"] = new UnityEvent ();
			pointerEvents ["enter Panel"].AddListener (panelScript.PointerEnterPanel);
			pointerEvents ["exit Panel"] = new UnityEvent ();
			pointerEvents ["exit Panel"].AddListener (panelScript.PointerExitPanel);

			// Each Awake finds what it reads: the world camera before the gun hides it, the main
			// camera before whatever looks for Camera.main.
			foreach (GameObject go in new[] { worldCamera, ground, mainCamera, targets, panel, hide.gameObject })
				go.SetActive (true);
		}

		/// <summary>Plays one line of input: a command, or the input of one or more frames.</summary>
		public void Play (string line)
		{
			// Repeated spaces collapse, and a blank line gives no words, an empty command and so
			// one frame with no input.
			string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			string command = words.Length > 0 ? words [0] : "";
			string rest = string.Join (" ", words.Skip (1));
			// A slider line takes its last word as the value and the words before it as the object
			// name, so "slider WindEast 5" sets WindEast to 5; a set line takes its last three
			// words as component, field and value. A slider, button, enter, exit or set line that
			// fails its check is reported and runs no frame.
			if (command == "show" && words.Length == 1)
				Show ();
			else if (command == "show")
				Show (Find (rest).transform, "");
			else if (command == "slider" && Find (string.Join (" ", words.Skip (1).SkipLast (1))) is GameObject go && go.activeInHierarchy)
				go.GetComponent<Slider> ().value = Number (words.Last ());
			else if (command == "button" && Find (rest) is GameObject button && button.activeInHierarchy)
				button.GetComponent<Button> ().onClick.Invoke ();
			else if ((command == "enter" || command == "exit") && pointerEvents.TryGetValue (line.Trim (), out UnityEvent pointer))
				pointer.Invoke ();
			else if (command == "set" && words.Length >= 5)
				SetField (string.Join (" ", words.Skip (1).SkipLast (3)), words [^3], words [^2], words [^1]);
			else if (command == "slider" || command == "button" || command == "enter" || command == "exit" || command == "set")
				Console.WriteLine ("Cannot do: " + line);
			else
				Frames (words);
		}

		/// <summary>
		/// The count comes from a word like *10, the last such word winning and 1 by default; every
		/// word's input is applied again before each of those frames.
		/// </summary>
		void Frames (string[] words)
		{
			int count = 1;
			foreach (string word in words)
				if (word.StartsWith ("*"))
					count = int.Parse (word.Substring (1));
			for (int frame = 0; frame < count; frame++) {
				foreach (string word in words) {
					string[] pair = word.Split ('=');
					// Fire1 and Fire2 are held, a one-character word that parses as a KeyCode is
					// pressed, mouse=x,y moves the GUI mouse, click=x,y clicks, and any other
					// name=value sets an axis with MouseX and MouseY given their spaced names, so
					// "MouseX=2 *3" sets Mouse X to 2 in each of three frames.
					if (word == "Fire1" || word == "Fire2")
						PlayerLoop.Hold (word);
					else if (Enum.TryParse (word, out KeyCode key) && word.Length == 1)
						PlayerLoop.Press (key);
					else if (pair.Length == 2 && (pair [0] == "mouse" || pair [0] == "click")) {
						Vector2 position = new Vector2 (Number (pair [1].Split (',') [0]), Number (pair [1].Split (',') [1]));
						if (pair [0] == "mouse")
							Event.current.mousePosition = position;
						else
							PlayerLoop.Click (position);
					} else if (pair.Length == 2)
						PlayerLoop.SetAxis (pair [0].Replace ("MouseX", "Mouse X").Replace ("MouseY", "Mouse Y"), Number (pair [1]));
				}
				PlayerLoop.Frame ();
			}
		}

		/// <summary>The first object of that name, active or not.</summary>
		public GameObject Find (string name)
		{
			// Inactive objects are found too; each slider shares its name with its child Text and
			// is made before it, which matters because the slider command reads a Slider from the
			// object found.
			return PlayerLoop.GameObjects.FirstOrDefault (go => go.name == name);
		}

		void Show ()
		{
			Camera camera = Camera.main;
			Console.WriteLine (camera ? "Camera.main: " + camera.name + " at " + camera.transform.position + " forward " + camera.transform.forward
				+ " fieldOfView " + F (camera.fieldOfView) : "Camera.main: none");
			Console.WriteLine ("Time.time " + F (Time.time) + " timeScale " + F (Time.timeScale) + "; cursor " + Cursor.lockState + (Cursor.visible ? ", visible" : ", hidden"));
			foreach (string drawn in PlayerLoop.Drawn)
				Console.WriteLine (drawn.Replace ("\n", " | "));
		}

		void Show (Transform t, string indent)
		{
			// The "(inactive)" mark follows activeSelf, so a child of an inactive object shows
			// none.
			Console.WriteLine (indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " at " + t.position + " forward " + t.forward + " scale " + t.lossyScale
				+ ": " + string.Join (", ", t.GetComponents<Component> ().Select (c => c.GetType ().Name)) + Shown (t));
			for (int i = 0; i < t.childCount; i++)
				Show (t.GetChild (i), indent + "  ");
		}

		/// <summary>What the screen shows of the object: its label's text, its slider's value, its renderer.</summary>
		static string Shown (Transform t)
		{
			string shown = "";
			if (t.GetComponent<Text> () is Text text)
				shown += "; text \"" + text.text + "\"";
			if (t.GetComponent<Slider> () is Slider slider)
				shown += "; value " + F (slider.value);
			if (t.GetComponent<Renderer> () is Renderer renderer)
				shown += "; " + (renderer.enabled ? "enabled" : "disabled") + (renderer.sharedMaterial ? ", _Color " + renderer.sharedMaterial.GetColor ("_Color") : "");
			return shown;
		}

		/// <summary>
		/// The component is matched by exact type name, as in "set Target CircularMotion_True
		/// center 5,0,100"; Vector3 fields take three comma parts, bool and int fields parse as
		/// such, and any other field gets a float.
		/// </summary>
		void SetField (string objectName, string componentName, string field, string value)
		{
			Component component = Find (objectName)?.GetComponents<Component> ().FirstOrDefault (c => c.GetType ().Name == componentName);
			FieldInfo info = component == null ? null : Field (component.GetType (), field);
			if (info == null) {
				Console.WriteLine ("No field " + field + " on " + componentName + " of " + objectName);
				return;
			}
			string[] parts = value.Split (',');
			object parsed = info.FieldType == typeof(Vector3) ? new Vector3 (Number (parts [0]), Number (parts [1]), Number (parts [2]))
				: info.FieldType == typeof(bool) ? bool.Parse (value)
				: info.FieldType == typeof(int) ? (object)int.Parse (value)
				: Number (value);
			info.SetValue (component, parsed);
		}

		static string F (float f) { return f.ToString ("F2", CultureInfo.InvariantCulture); }
		static float Number (string text) { return float.Parse (text, CultureInfo.InvariantCulture); }

		/// <summary>A field of the type or of a base type, public or private.</summary>
		public static FieldInfo Field (Type type, string name)
		{
			// The walk up base types is needed because GetField without DeclaredOnly still misses
			// private fields declared on a base type.
			for (; type != null; type = type.BaseType)
				if (type.GetField (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is FieldInfo field)
					return field;
			return null;
		}

		/// <summary>A field set as a scene file sets it, private [SerializeField] ones too.</summary>
		static void Set (object target, string name, object value) { Field (target.GetType (), name).SetValue (target, value); }

		static UnityAction<T> Handler<T> (object target, string method)
		{
			return (UnityAction<T>)Delegate.CreateDelegate (typeof(UnityAction<T>), target, method);
		}

		/// <summary>
		/// A root is deactivated before any component is added, so AddComponent wakes no script
		/// while its fields are unset; a child made under such a root waits on it. The position is
		/// set after parenting, so it is relative to the parent, and each renderer gets its own new
		/// material named after the object.
		/// </summary>
		static GameObject Make (string name, Transform parent, Vector3 position, params Type[] components)
		{
			GameObject go = new GameObject (name);
			if (parent)
				go.transform.parent = parent;
			else
				go.SetActive (false);
			go.transform.localPosition = position;
			foreach (Type type in components)
				go.AddComponent (type);
			// Art is a blank placeholder.
			if (go.GetComponent<Renderer> () is Renderer renderer)
				renderer.sharedMaterial = new Material { name = name };
			return go;
		}

		/// <summary>A prefab is an object that the scene keeps inactive.</summary>
		static Transform Prefab (string name, params Type[] components) { return Make (name, null, Vector3.zero, components).transform; }

		/// <summary>
		/// Returns the button's click event so the caller adds the listener.
		/// </summary>
		static Button.ButtonClickedEvent Button (Transform parent, string name)
		{
			return Make (name, parent, Vector3.zero, typeof(Button)).GetComponent<Button> ().onClick;
		}
	}
}
