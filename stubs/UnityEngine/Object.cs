// A plain stand-in for the Unity engine: objects, components, the transform hierarchy and the
// engine's calls to a script (Awake, OnEnable, Start, coroutines), made by name as the engine makes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps objects, components and the transform tree in memory and registers each new object and
	/// component with PlayerLoop so lookups such as Camera.main see them. The Transform is attached
	/// first and read as component 0; SetActive hands objects whose hierarchy state changes to
	/// PlayerLoop, and AddComponent wakes a script at once only on an active object.
	/// </summary>
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		/// <summary>False for null and for a destroyed object.</summary>
		public static implicit operator bool (Object o) { return !ReferenceEquals (o, null) && !o.destroyed; }

		public static T Instantiate<T> (T original) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			Transform t = source.transform;
			return Instantiate (original, t.position, t.rotation);
		}

		/// <summary>Clones the whole hierarchy with copies of its components; the clone starts active.</summary>
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			var map = new Dictionary<Object, Object> ();
			GameObject clone = source.CloneTree (map);
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = position;
			clone.transform.localRotation = rotation;
			// References to objects inside the cloned hierarchy are pointed at their copies.
			foreach (Object copy in map.Values) {
				if (!(copy is Component) || copy is Transform)
					continue;
				for (Type type = copy.GetType (); type != typeof(Component); type = type.BaseType)
					foreach (FieldInfo field in type.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (field.GetValue (copy) is Object value && map.TryGetValue (value, out Object mapped))
							field.SetValue (copy, mapped);
			}
			// The clone always ends active here, even from an inactive original, unlike Unity,
			// where it keeps the original's active state.
			clone.SetActive (true);
			return (T)map [original];
		}

		/// <summary>
		/// Destruction happens at once here, where Unity delays it until after the current frame's
		/// update.
		/// </summary>
		public static void Destroy (Object obj)
		{
			if (!obj)
				return;
			if (obj is GameObject go) {
				go.transform.parent = null;
				go.DestroyTree ();
			} else if (obj is Component c) {
				c.gameObject.components.Remove (c);
				PlayerLoop.components.Remove (c);
				c.destroyed = true;
			}
		}

		internal Object Clone () { return (Object)MemberwiseClone (); }
		public override string ToString () { return name; }
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component> ();
		bool active = true;
		public string tag = "Untagged";

		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			PlayerLoop.gameObjects.Add (this);
			Attach ((Component)Activator.CreateInstance (Array.Find (components, t => typeof(Transform).IsAssignableFrom (t)) ?? typeof(Transform)));
			foreach (Type type in components)
				if (!typeof(Transform).IsAssignableFrom (type))
					AddComponent (type);
		}

		/// <summary>
		/// Every primitive gets a MeshCollider here, while Unity picks the collider by shape, such
		/// as a BoxCollider for a cube.
		/// </summary>
		public static GameObject CreatePrimitive (PrimitiveType type)
		{
			GameObject go = new GameObject (type.ToString ());
			go.AddComponent<Renderer> ().sharedMaterial = new Material ();
			go.AddComponent<MeshCollider> ();
			return go;
		}

		public Transform transform { get { return (Transform)components [0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (!transform.parent || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive (bool value)
		{
			if (value == active)
				return;
			bool wasActive = activeInHierarchy;
			active = value;
			if (!wasActive && activeInHierarchy)
				PlayerLoop.Activate (this);
			else if (wasActive && !activeInHierarchy)
				PlayerLoop.Deactivate (this);
		}

		public T AddComponent<T> () where T : Component { return (T)AddComponent (typeof(T)); }
		public Component AddComponent (Type type)
		{
			Component c = Attach ((Component)Activator.CreateInstance (type));
			if (c is MonoBehaviour mb && activeInHierarchy)
				PlayerLoop.Wake (mb);
			return c;
		}

		internal Component Attach (Component c)
		{
			c.go = this;
			components.Add (c);
			PlayerLoop.components.Add (c);
			return c;
		}

		public T GetComponent<T> () where T : class
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return null;
		}
		public T[] GetComponents<T> () where T : class { return components.OfType<T> ().ToArray (); }
		public T GetComponentInChildren<T> () where T : class
		{
			T[] all = GetComponentsInChildren<T> ();
			return all.Length > 0 ? all [0] : null;
		}
		/// <summary>In hierarchy order, the object itself first; inactive children are left out.</summary>
		public T[] GetComponentsInChildren<T> () where T : class
		{
			var found = new List<T> ();
			Collect (found, true);
			return found.ToArray ();
		}
		void Collect<T> (List<T> found, bool self) where T : class
		{
			if (!self && !active)
				return;
			foreach (Component c in components)
				if (c is T t)
					found.Add (t);
			foreach (Transform child in transform.children)
				child.gameObject.Collect (found, false);
		}

		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in components.ToArray ())
				if (c is MonoBehaviour mb)
					PlayerLoop.Call (mb, methodName, value);
		}

		internal GameObject CloneTree (Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject (name, transform.GetType ());
			copy.active = active;
			copy.tag = tag;
			map [this] = copy;
			map [transform] = copy.transform;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components) {
				if (c is Transform)
					continue;
				// MemberwiseClone copies every field, unserialized private ones included, where
				// Unity's Instantiate copies only serialized state.
				Component cc = (Component)c.Clone ();
				if (cc is MonoBehaviour mb)
					mb.ResetLife ();
				map [c] = copy.Attach (cc);
			}
			foreach (Transform child in transform.children)
				child.gameObject.CloneTree (map).transform.SetParent (copy.transform, false);
			return copy;
		}

		internal void DestroyTree ()
		{
			PlayerLoop.Deactivate (this);
			foreach (Transform child in transform.children.ToArray ())
				child.gameObject.DestroyTree ();
			foreach (Component c in components) {
				c.destroyed = true;
				PlayerLoop.components.Remove (c);
			}
			destroyed = true;
			PlayerLoop.gameObjects.Remove (this);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T> () where T : class { return go.GetComponent<T> (); }
		public T[] GetComponents<T> () where T : class { return go.GetComponents<T> (); }
		public T GetComponentInChildren<T> () where T : class { return go.GetComponentInChildren<T> (); }
		public T[] GetComponentsInChildren<T> () where T : class { return go.GetComponentsInChildren<T> (); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { go.SendMessage (methodName, value, options); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field: changing it calls no OnEnable or OnDisable, unlike Unity's enabled
		/// property.
		/// </summary>
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && go.activeInHierarchy; } }
	}

	public class WaitForFixedUpdate { }

	public class Coroutine
	{
		internal IEnumerator routine;
		internal int frame;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awake, started;
		internal List<Coroutine> coroutines = new List<Coroutine> ();

		internal void ResetLife ()
		{
			awake = started = false;
			coroutines = new List<Coroutine> ();
		}

		/// <summary>Runs to the first yield at once; then resumes after a physics step or after Update.</summary>
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			Coroutine c = new Coroutine { routine = routine, frame = PlayerLoop.frameCount };
			if (routine.MoveNext ())
				coroutines.Add (c);
			return c;
		}
	}

	public class Transform : Component
	{
		Vector3 localPositionValue, localScaleValue = Vector3.one;
		Quaternion localRotationValue = Quaternion.identity;
		Transform parentValue;
		internal List<Transform> children = new List<Transform> ();

		public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
		public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
		public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

		public Vector3 position
		{
			get { return parentValue ? parentValue.TransformPoint (localPositionValue) : localPositionValue; }
			set { localPositionValue = parentValue ? parentValue.InverseTransformPoint (value) : value; }
		}
		public Quaternion rotation
		{
			get { return parentValue ? parentValue.rotation * localRotationValue : localRotationValue; }
			set { localRotationValue = parentValue ? Quaternion.Inverse (parentValue.rotation) * value : value; }
		}
		public Vector3 lossyScale { get { return parentValue ? Vector3.Scale (parentValue.lossyScale, localScaleValue) : localScaleValue; } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint (Vector3 p)
		{
			return position + rotation * Vector3.Scale (lossyScale, p);
		}
		public Vector3 InverseTransformPoint (Vector3 p)
		{
			Vector3 local = Quaternion.Inverse (rotation) * (p - position), s = lossyScale;
			return new Vector3 (local.x / s.x, local.y / s.y, local.z / s.z);
		}

		/// <summary>Keeps the world position, rotation and scale.</summary>
		public Transform parent { get { return parentValue; } set { SetParent (value, true); } }
		public void SetParent (Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentValue)
				return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			parentValue?.children.Remove (this);
			parentValue = newParent;
			newParent?.children.Add (this);
			if (!worldPositionStays)
				return;
			position = p;
			rotation = r;
			Vector3 ps = newParent ? newParent.lossyScale : Vector3.one;
			localScaleValue = new Vector3 (s.x / ps.x, s.y / ps.y, s.z / ps.z);
		}

		public Transform root { get { return parentValue ? parentValue.root : this; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild (int index) { return children [index]; }

		public void Rotate (Vector3 eulers) { Rotate (eulers, Space.Self); }
		public void Rotate (Vector3 eulers, Space relativeTo)
		{
			rotation = relativeTo == Space.Self ? rotation * Quaternion.Euler (eulers) : Quaternion.Euler (eulers) * rotation;
		}
		public void Translate (Vector3 translation) { Translate (translation, Space.Self); }
		public void Translate (Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// Settable here; in Unity rect is read-only and computed by the layout.
		/// </summary>
		public Rect rect;
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class SerializeField : Attribute { }
	[AttributeUsage (AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
	[AttributeUsage (AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute (float min, float max) { }
	}
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// Does nothing here, since AddComponent never reads it, while Unity adds the required
		/// component along with the script.
		/// </summary>
		public RequireComponent (Type type) { }
	}
}
