// A plain stand-in for the Unity engine: line casts against box colliders and rigidbodies that move
// by their velocity; no gravity or contacts for bodies, no collision response.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public static class Physics
	{
		public static Vector3 gravity = new Vector3 (0, -9.81f, 0);

		/// <summary>
		/// The nearest hit of the segment on an enabled collider of an active object, triggers too;
		/// a collider is the transform's unit cube, and a segment that starts inside it misses it.
		/// </summary>
		public static bool Linecast (Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit ();
			float nearest = float.MaxValue;
			foreach (Component c in PlayerLoop.components.ToArray ()) {
				if (!(c is Collider collider) || !collider.enabled || !c.gameObject.activeInHierarchy)
					continue;
				Transform t = c.transform;
				Vector3 s = t.lossyScale;
				if (Math.Abs (s.x * s.y * s.z) < 1e-12f)
					continue;
				Quaternion inverse = Quaternion.Inverse (t.rotation);
				Vector3 a = Divide (inverse * (start - t.position), s), b = Divide (inverse * (end - t.position), s);
				float enter = 0, exit = 1;
				Vector3 normal = Vector3.zero;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++) {
					float from = Get (a, axis), d = Get (b, axis) - from;
					if (Math.Abs (d) < 1e-12f) {
						miss = from < -0.5f || from > 0.5f;
						continue;
					}
					float t0 = (-0.5f - from) / d, t1 = (0.5f - from) / d;
					float sign = -1;
					if (t0 > t1) {
						(t0, t1) = (t1, t0);
						sign = 1;
					}
					if (t0 > enter) {
						enter = t0;
						normal = Vector3.zero;
						Set (ref normal, axis, sign);
					}
					exit = Math.Min (exit, t1);
					miss = enter > exit;
				}
				// No entering face: the segment starts inside the box.
				if (miss || normal == Vector3.zero || enter >= nearest)
					continue;
				nearest = enter;
				hitInfo.point = start + (end - start) * enter;
				hitInfo.normal = (t.rotation * Divide (normal, s)).normalized;
				hitInfo.collider = collider;
			}
			return hitInfo.collider;
		}

		static Vector3 Divide (Vector3 v, Vector3 s) { return new Vector3 (v.x / s.x, v.y / s.y, v.z / s.z); }
		static float Get (Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
		static void Set (ref Vector3 v, int axis, float value)
		{
			if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public Collider collider;

		/// <summary>The hit rigidbody's transform, else the collider's.</summary>
		public Transform transform { get { return rigidbody ? rigidbody.transform : collider ? collider.transform : null; } }
		/// <summary>On the collider's object or an ancestor.</summary>
		public Rigidbody rigidbody
		{
			get
			{
				for (Transform t = collider ? collider.transform : null; t; t = t.parent)
					if (t.GetComponent<Rigidbody> () is Rigidbody body)
						return body;
				return null;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider { }
	public class MeshCollider : Collider { }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1;

		public Vector3 worldCenterOfMass { get { return transform.position; } }
		/// <summary>A solid box of the body's mass and size.</summary>
		public Vector3 inertiaTensor
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float x = s.x * s.x, y = s.y * s.y, z = s.z * s.z;
				return mass / 12 * new Vector3 (y + z, x + z, x + y);
			}
		}

		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode)
		{
			if (mode == ForceMode.Impulse)
				velocity += force / mass;
			else if (mode == ForceMode.VelocityChange)
				velocity += force;
			else if (mode == ForceMode.Acceleration)
				velocity += force * Time.fixedDeltaTime;
			else
				velocity += force / mass * Time.fixedDeltaTime;
		}
	}
}
