// A plain stand-in for the Unity engine: cameras, sound, renderers and the immediate-mode GUI, with no
// rendering and no sound device. A sound played prints a line; what OnGUI draws is kept as text.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Component c in PlayerLoop.components)
					if (c is Camera camera && camera.isActiveAndEnabled && camera.tag == "MainCamera")
						return camera;
				return null;
			}
		}
	}

	public class AudioListener : Behaviour { }

	public class AudioClip : Object { }

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioSource : Behaviour
	{
		public float volume = 1, spatialBlend;
		public bool playOnAwake = true;
		public AudioClip clip;
		public AudioRolloffMode rolloffMode;

		public void Play () { Sound (clip, volume); }
		public void PlayOneShot (AudioClip clip, float volumeScale) { Sound (clip, volume * volumeScale); }
		void Sound (AudioClip sound, float level)
		{
			Console.WriteLine ("Sound: " + (sound ? sound.name : "(no clip)") + " volume " + Vector3.F (level) + " on " + name);
		}
	}

	public class Texture : Object { }

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color> ();

		public Material () { }
		public Material (Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color> (source.colors);
		}

		public Color GetColor (string propertyName) { return colors.TryGetValue (propertyName, out Color c) ? c : Color.black; }
		public void SetColor (string propertyName, Color color) { colors [propertyName] = color; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool ownMaterial;

		/// <summary>This renderer's own copy of its material, made when first read.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial) {
					sharedMaterial = new Material (sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = false;
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5;
	}

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class GUIStyle
	{
		public static GUIStyle none { get; } = new GUIStyle ();
	}

	public class Event
	{
		public static Event current { get; } = new Event ();
		public Vector2 mousePosition;
	}

	public static class GUI
	{
		public static Color color = Color.white;

		public static void Box (Rect position, string text) { Draw ("Box", position, text); }
		public static void Box (Rect position, string text, GUIStyle style) { Draw ("Box", position, text); }
		/// <summary>True when the host clicked inside the rect in this frame.</summary>
		public static bool Button (Rect position, string text)
		{
			Draw ("Button", position, text);
			return PlayerLoop.click is Vector2 click && position.Contains (click);
		}
		public static void DrawTexture (Rect position, Texture image, ScaleMode scaleMode) { Draw ("Texture", position, image.name); }

		static void Draw (string kind, Rect position, string text)
		{
			PlayerLoop.Drawn.Add (kind + " " + position + " " + color + " " + text);
		}
	}
}
