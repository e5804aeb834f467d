/*
 * Holds the environment in public statics that bullets read in OnEnable and FixedUpdate. Awake
 * copies the inspector fields into them. Every tenth physics step, changes from either the
 * inspector or a script are synced both ways, and an orthonormal up/north/east frame is rebuilt
 * from gravity and north. Wind is rebuilt from that frame every step.
 */
using UnityEngine;
namespace TrueBullet
{
	public class Environment_True : MonoBehaviour
	{
		/// <summary>
		/// Bullets use these constants for barometric density and the speed of sound.
		/// </summary>
		public static float M_s = .0289644f; //molar mass of dry earth air
		public static float R_s = 8.31432f;
		public static float L_s = -.0065f; //-.0065 is the temperature lapse rate of the Earth's Atmosphere

		public static Vector3 gravity_s;
		public static Vector3 gravity_Hat_s;
		public static float gravityMagnitude_s;
		public static Vector3 north_Hat_s;
		public static Vector3 east_Hat_s;
		public static Vector3 up_Hat_s;
		public static Vector3 windVelocity_s;
		public static float windNorth_s;
		public static float windEast_s;
		public static float windUp_s;
		public static float latitude_s;
		public static float hoursOfDay_s;
		public static float airDensity_s;
		/// <summary>
		/// Set true in Awake; Bullet_True moves with no hit only while this is true.
		/// </summary>
		public static bool active;
		public static float altitude_s;
		public static float temperature_s;
		public static float barometricPressure_s;

		[SerializeField]
		private Vector3 gravity = Physics.gravity;
		[SerializeField]
		private Vector3 north = Vector3.forward;
		[SerializeField]
		[Range(-30f, 30f)]
		private float windEast = 20f;
		[Range(-30f, 30f)]
		[SerializeField]
		private float windNorth;
		[Range(-30f, 30f)]
		[SerializeField]
		private float windUp;
		[Range(-90f, 90f)]
		[SerializeField]
		private float latitude = 60f;
		[Range(-0.01f, 1.4f)]
		[SerializeField]
		private float airDensity = 1.204f; // kg/m^3 //1.204 is air density at 20°C 
		[SerializeField]
		private float hoursOfDay = 24f;
		[SerializeField]
		private float altitude;
		[SerializeField]
		private float temperature = 20f;
		[SerializeField]
		private float barometricPressure = 101300f;

		private int updateInterval = 10;

		/// <summary>
		/// Values after the last sync, one set per side, let UpdateFields tell which side changed.
		/// </summary>
		private Vector3 lastGravity;
		private Vector3 lastNorth;
		private float lastWindNorth;
		private float lastWindEast;
		private float lastWindUp;
		private float lastLatitude;
		private float lastHoursOfDay;
		private float lastAirDensity;
		private float lastAltitude;
		private float lastTemperature;
		private float lastBarometricPressure;

		private Vector3 lastGravity_s;
		private Vector3 lastNorth_s;
		private float lastWindNorth_s;
		private float lastWindEast_s;
		private float lastWindUp_s;
		private float lastLatitude_s;
		private float lastHoursOfDay_s;
		private float lastAirDensity_s;
		private float lastAltitude_s;
		private float lastTemperature_s;
		private float lastBarometricPressure_s;

		private int updateCounter;

		/// <summary>
		/// Bullets read these statics in OnEnable, so they hold inspector values only after this
		/// Awake has run.
		/// </summary>
		void Awake ()
		{
			active = true;
			gravity_s = gravity;
			north_Hat_s = north;
			windNorth_s = windNorth;
			windEast_s = windEast;
			windUp_s = windUp;
			latitude_s = latitude;
			hoursOfDay_s = hoursOfDay;
			airDensity_s = airDensity;
			altitude_s = altitude;
			temperature_s = temperature;
			barometricPressure_s = barometricPressure;

			lastWindNorth = lastWindNorth_s = windNorth;
			lastWindEast = lastWindEast_s = windEast;
			lastWindUp = lastWindUp_s = windUp;
			gravity_Hat_s = gravity.normalized;
			gravityMagnitude_s = gravity_s.magnitude;
			up_Hat_s = -gravity_Hat_s;
			// Removes the up component of north and normalizes it: gravity (0,-9.81,0) and north
			// (0,0.5,1) give up (0,1,0), north (0,0,1) and east (1,0,0).
			north_Hat_s = (north_Hat_s - Vector3.Dot (north_Hat_s, up_Hat_s) * up_Hat_s).normalized;
			east_Hat_s = Vector3.Cross (up_Hat_s, north_Hat_s);
			windVelocity_s = windNorth_s * north_Hat_s + windEast_s * east_Hat_s + windUp_s * up_Hat_s;

		}

		void FixedUpdate()
		{
			// Runs every updateInterval (10) physics steps; wind is recombined every step in case
			// a script writes the static components.
			if (updateCounter++ % updateInterval == 0) {
				// Keeps hoursOfDay at least 0.05, since bullets divide by it. A zero gravity
				// becomes a tiny upward vector so normalizing still gives a direction.
				hoursOfDay = Mathf.Max (hoursOfDay, 0.05f);
				if (gravity == Vector3.zero) {
					gravity = Vector3.up * 0.00001f;
				}
				// Make sure editor changes get to all scripts.
				UpdateFields (ref gravity_s, ref gravity, ref lastGravity_s, ref lastGravity);
				UpdateFields (ref north_Hat_s, ref north, ref lastNorth_s, ref lastNorth);
				UpdateFields (ref windNorth_s, ref windNorth, ref lastWindNorth_s, ref lastWindNorth);
				UpdateFields (ref windEast_s, ref windEast, ref lastWindEast_s, ref lastWindEast);
				UpdateFields (ref windUp_s, ref windUp, ref lastWindUp_s, ref lastWindUp);
				UpdateFields (ref latitude_s, ref latitude, ref lastLatitude_s, ref lastLatitude);
				UpdateFields (ref hoursOfDay_s, ref hoursOfDay, ref lastHoursOfDay_s, ref lastHoursOfDay);
				UpdateFields (ref airDensity_s, ref airDensity, ref lastAirDensity_s, ref lastAirDensity);
				UpdateFields (ref altitude_s, ref altitude, ref lastAltitude_s, ref lastAltitude);
				UpdateFields (ref temperature_s, ref temperature, ref lastTemperature_s, ref lastTemperature);
				UpdateFields (ref barometricPressure_s, ref barometricPressure, ref lastBarometricPressure_s, ref lastBarometricPressure);

				// gravity equals gravity_s here, because UpdateFields just synced them.
				gravity_Hat_s = gravity.normalized;
				gravityMagnitude_s = gravity_s.magnitude;
				up_Hat_s = -gravity_Hat_s;
				north_Hat_s = (north_Hat_s - Vector3.Dot (north_Hat_s, up_Hat_s) * up_Hat_s).normalized;
				east_Hat_s = Vector3.Cross (up_Hat_s, north_Hat_s);
			}
			windVelocity_s = windNorth_s * north_Hat_s + windEast_s * east_Hat_s + windUp_s * up_Hat_s;
		}

		/// <summary>
		/// A script write to the static wins over an inspector edit in the same interval. Example:
		/// an inspector change of windEast from 20 to 25, with the static unchanged, sets the
		/// static to 25.
		/// </summary>
		private void UpdateFields (ref float field_s, ref float field, ref float lastField_s, ref float lastField)
		{
			if (field_s != lastField_s) {
				field = field_s;
			} else if (field != lastField) {
				field_s = field;
			}
			lastField_s = lastField = field_s;
		}

		/// <summary>
		/// Unity's Vector3 == compares approximately, so changes below its tolerance are not
		/// propagated.
		/// </summary>
		private void UpdateFields (ref Vector3 field_s, ref Vector3 field, ref Vector3 lastField_s, ref Vector3 lastField)
		{
			if (field_s != lastField_s) {
				field = field_s;
			} else if (field != lastField) {
				field_s = field;
			}
			lastField_s = lastField = field_s;
		}

	}
}
