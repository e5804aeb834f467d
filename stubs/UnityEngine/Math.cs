// A plain stand-in for the Unity engine: the vector, rotation and curve math that the scripts use,
// in the engine's left-handed axes (right +x, up +y, forward +z).
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Gives the scripts vector, quaternion, colour, rect, curve and random math in Unity's
	/// left-handed axes, printing floats with two decimals through Vector3.F. Quaternion.Euler
	/// turns about z, then x, then y; LookRotation builds a rotation from right, up and forward
	/// columns; AnimationCurve holds its end values and blends neighbouring keys by cubic Hermite.
	/// </summary>
	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }
		public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }
		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }
		public static Vector3 right { get { return new Vector3 (1, 0, 0); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt (sqrMagnitude); } }
		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator + (Vector3 a) { return a; }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return a * d; }
		public static Vector3 operator / (Vector3 a, float d) { return new Vector3 (a.x / d, a.y / d, a.z / d); }
		public static bool operator == (Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
		public static bool operator != (Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals (object other) { return other is Vector3 v && x == v.x && y == v.y && z == v.z; }
		public override int GetHashCode () { return HashCode.Combine (x, y, z); }

		public static float Dot (Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
		/// <summary>Degrees between the two; 0 when either is zero.</summary>
		public static float Angle (Vector3 from, Vector3 to)
		{
			float m = (float)Math.Sqrt (from.sqrMagnitude * to.sqrMagnitude);
			if (m < 1e-15f)
				return 0;
			return (float)(Math.Acos (Mathf.Clamp (Dot (from, to) / m, -1, 1)) * 180 / Math.PI);
		}
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp (t, 0, 1);
			return a + (b - a) * t;
		}
		public static Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z); }

		public override string ToString ()
		{
			return "(" + F (x) + ", " + F (y) + ", " + F (z) + ")";
		}
		internal static string F (float f) { return f.ToString ("F2", CultureInfo.InvariantCulture); }
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2 (0, 0); } }

		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2 (a.x + b.x, a.y + b.y); }
		public static Vector2 operator * (Vector2 a, float d) { return new Vector2 (a.x * d, a.y * d); }
		public static bool operator == (Vector2 a, Vector2 b) { return (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) < 1e-10f; }
		public static bool operator != (Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals (object other) { return other is Vector2 v && x == v.x && y == v.y; }
		public override int GetHashCode () { return HashCode.Combine (x, y); }
		public override string ToString () { return "(" + Vector3.F (x) + ", " + Vector3.F (y) + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion (0, 0, 0, 1); } }

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			axis = axis.normalized;
			double half = angle * Math.PI / 360;
			float s = (float)Math.Sin (half);
			return new Quaternion (axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos (half));
		}

		/// <summary>Turns about z, then x, then y, in degrees.</summary>
		public static Quaternion Euler (float x, float y, float z)
		{
			return AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);
		}
		public static Quaternion Euler (Vector3 euler) { return Euler (euler.x, euler.y, euler.z); }

		public static Quaternion LookRotation (Vector3 forward) { return LookRotation (forward, Vector3.up); }
		public static Quaternion LookRotation (Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity silently here, where Unity also logs that the look
			// rotation viewing vector is zero.
			if (f == Vector3.zero)
				return identity;
			Vector3 r = Vector3.Cross (up, f).normalized;
			if (r == Vector3.zero)
				return FromToRotation (Vector3.forward, f);
			Vector3 u = Vector3.Cross (f, r);
			// The rotation whose matrix has the columns r, u and f.
			float trace = r.x + u.y + f.z;
			Quaternion q;
			if (trace > 0) {
				float s = (float)Math.Sqrt (trace + 1) * 2;
				q = new Quaternion ((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			} else if (r.x > u.y && r.x > f.z) {
				float s = (float)Math.Sqrt (1 + r.x - u.y - f.z) * 2;
				q = new Quaternion (0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			} else if (u.y > f.z) {
				float s = (float)Math.Sqrt (1 + u.y - r.x - f.z) * 2;
				q = new Quaternion ((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			} else {
				float s = (float)Math.Sqrt (1 + f.z - r.x - u.y) * 2;
				q = new Quaternion ((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
			}
			return q.Normalized ();
		}

		public static Quaternion FromToRotation (Vector3 from, Vector3 to)
		{
			float angle = Vector3.Angle (from, to);
			Vector3 axis = Vector3.Cross (from, to);
			if (axis.normalized == Vector3.zero) {
				if (angle < 90)
					return identity;
				// Opposite directions: any axis at right angles to them will do.
				axis = Vector3.Cross (from, Vector3.right);
				if (axis.normalized == Vector3.zero)
					axis = Vector3.Cross (from, Vector3.up);
			}
			return AngleAxis (angle, axis);
		}

		public static float Dot (Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		/// <summary>Degrees of the turn from a to b.</summary>
		public static float Angle (Quaternion a, Quaternion b)
		{
			float d = Math.Min (Math.Abs (Dot (a, b)), 1);
			return d > 1 - 1e-6f ? 0 : (float)(Math.Acos (d) * 2 * 180 / Math.PI);
		}

		public static Quaternion Slerp (Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp (t, 0, 1);
			float d = Dot (a, b);
			if (d < 0) {
				b = new Quaternion (-b.x, -b.y, -b.z, -b.w);
				d = -d;
			}
			float wa = 1 - t, wb = t;
			if (d < 0.9995f) {
				double theta = Math.Acos (d), sin = Math.Sin (theta);
				wa = (float)(Math.Sin ((1 - t) * theta) / sin);
				wb = (float)(Math.Sin (t * theta) / sin);
			}
			return new Quaternion (wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w).Normalized ();
		}

		public static Quaternion RotateTowards (Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle (from, to);
			return angle == 0 ? to : Slerp (from, to, Math.Min (1, maxDegreesDelta / angle));
		}

		public static Quaternion Inverse (Quaternion q) { return new Quaternion (-q.x, -q.y, -q.z, q.w); }

		public static Quaternion operator * (Quaternion a, Quaternion b)
		{
			return new Quaternion (
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3 (q.x, q.y, q.z);
			Vector3 t = 2 * Vector3.Cross (u, v);
			return v + q.w * t + Vector3.Cross (u, t);
		}

		Quaternion Normalized ()
		{
			float m = (float)Math.Sqrt (Dot (this, this));
			return new Quaternion (x / m, y / m, z / m, w / m);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Epsilon = float.Epsilon;

		public static float Sin (float f) { return (float)Math.Sin (f); }
		public static float Cos (float f) { return (float)Math.Cos (f); }
		public static float Tan (float f) { return (float)Math.Tan (f); }
		public static float Sqrt (float f) { return (float)Math.Sqrt (f); }
		public static float Pow (float f, float p) { return (float)Math.Pow (f, p); }
		public static float Abs (float f) { return Math.Abs (f); }
		/// <summary>1 for zero and above, else -1.</summary>
		public static float Sign (float f) { return f >= 0 ? 1 : -1; }
		public static float Max (float a, float b) { return a > b ? a : b; }
		public static float Min (float a, float b) { return a < b ? a : b; }
		public static float Clamp (float value, float min, float max) { return value < min ? min : value > max ? max : value; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color black { get { return new Color (0, 0, 0, 1); } }
		public static Color white { get { return new Color (1, 1, 1, 1); } }
		public static Color cyan { get { return new Color (0, 1, 1, 1); } }
		public static Color yellow { get { return new Color (1, 0.92f, 0.016f, 1); } }

		public static Color operator - (Color x, Color y) { return new Color (x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
		public override string ToString ()
		{
			return "RGBA(" + Vector3.F (r) + ", " + Vector3.F (g) + ", " + Vector3.F (b) + ", " + Vector3.F (a) + ")";
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect (Vector2 position, Vector2 size) : this (position.x, position.y, size.x, size.y) { }

		public Vector2 position { get { return new Vector2 (x, y); } }
		public Vector2 size { get { return new Vector2 (width, height); } }

		public bool Contains (Vector2 point)
		{
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}
		public override string ToString ()
		{
			return "(x:" + Vector3.F (x) + ", y:" + Vector3.F (y) + ", width:" + Vector3.F (width) + ", height:" + Vector3.F (height) + ")";
		}
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe (float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }

		public int length { get { return keys.Length; } }

		/// <summary>Held at the end values outside the keys; a cubic Hermite curve between two keys.</summary>
		public float Evaluate (float time)
		{
			if (keys.Length == 0)
				return 0;
			if (time <= keys [0].time)
				return keys [0].value;
			for (int i = 1; i < keys.Length; i++) {
				Keyframe k0 = keys [i - 1], k1 = keys [i];
				if (time > k1.time)
					continue;
				float dt = k1.time - k0.time;
				float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
					+ (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
			}
			return keys [keys.Length - 1].value;
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random ();

		/// <summary>An int from min up to max, max excluded.</summary>
		public static int Range (int min, int max) { return max <= min ? min : random.Next (min, max); }
	}
}
