/*
 * Simulates one pooled projectile that advances once per physics step. OnEnable reads the
 * Environment_True statics and precomputes drag, air and spin constants from the launch state.
 * FixedUpdate then changes velocity by drag (scaled by the air density at the bullet's height),
 * gravity, a spin term and an Earth-rotation term, and moves the bullet by the averaged step.
 * Before the first solid impact, separate drift velocities track how far wind, Earth rotation and
 * spin each moved the bullet. Each step is linecast; hits can push rigidbodies, place a mark, fill
 * GUI_True readouts, ricochet or end the flight. After its lifetime the bullet hides its mesh,
 * waits for the trail, then returns under parent and deactivates.
 */
using UnityEngine;
using System.Collections;
namespace TrueBullet
{
	public class Bullet_True : MonoBehaviour
	{
		/// <summary>
		/// Null when there is no main camera or it lacks GUI_True; first-impact statistics are then
		/// skipped.
		/// </summary>
		private GUI_True gUI_True;

		/// <summary>
		/// Transform the bullet is reparented to, at local zero, when it deactivates after its
		/// lifetime.
		/// </summary>
		public Transform parent;
		public Renderer bulletMesh;
		public TrailRenderer trailRenderer;

		public Transform ricochetAudioPrefab;
		/// <summary>
		/// Instance of ricochetAudioPrefab, or null when there is no prefab or the prefab has no
		/// AudioSource; null selects the self-made AudioSource and the computed-volume branch.
		/// </summary>
		public Transform ricochetAudio;
		public AudioClip[] ricochetSounds;
		public Material bulletMarkMaterial;
		public float bulletMarkSize;

		public float ricochetSoundVolume;
		public float ricochetFactor;
		/// <summary>
		/// Compared with the count of solid impacts made before the current one; a hit at or past
		/// this count stops the bullet.
		/// </summary>
		public float ricochetMaxBounces;
		public bool noGravityDrop;
		public float bulletLifeTime;


		public float bulletSpeed;
		public float bulletMass;
		/// <summary>
		/// The aim unit vectors are only used to project impact offsets and drifts into the GUI
		/// readouts.
		/// </summary>
		public Vector3 aimForward_Hat;
		public Vector3 aimUp_Hat;
		public Vector3 aimRight_Hat;
		public Vector3 gunVelocity;
		public float Cd;
		public float d;
		public float hollywoodFactor;
		/// <summary>
		/// Grace period after bulletLifeTime during which only the trail stays visible; it is also
		/// restored to the trail two physics steps after enabling.
		/// </summary>
		public float trailRendererTime;
		private AudioSource audioSource;
		private Transform bulletMarkQuad;

		private float gamma = 1.4f;
		private RaycastHit bulletHit;
		private Vector3 w_Earth;
		/// <summary>
		/// The bullet's position is kept as birthPosition + toBullet.
		/// </summary>
		private Vector3 birthPosition;
		private Vector3 g;
		private Vector3 g_Hat;
		private Vector3 velocity;
		/// <summary>
		/// Each drift pair is the running difference between the real solution and a shadow
		/// solution that leaves out one effect.
		/// </summary>
		private Vector3 windDrift;
		private Vector3 windDriftVelocity;
		private Vector3 lastWindDriftVelocity;
		private Vector3 coriolisDrift;
		private Vector3 coriolisDriftVelocity;
		private Vector3 lastCoriolisDriftVelocity;
		private Vector3 toBullet;
		/// <summary>
		/// Am folds the dynamic-pressure half and the frontal area into one value per unit mass;
		/// CdArm is the factor on |v|·v in the drag acceleration.
		/// </summary>
		private float Am;
		private float Arm;
		private float CdAm;
		private float CdArm;
		/// <summary>
		/// gMRL is the exponent and pMRT0 the launch-level density in the barometric density
		/// formula used in FixedUpdate.
		/// </summary>
		private float gMRL;
		private float pMRT0;
		private float gammaRM;
		private float time;
		private float deltaTime;
		/// <summary>
		/// Starts at bulletLifeTime; it is set to the current time when the bullet stops, so the
		/// next step begins the trail fade.
		/// </summary>
		private float repoolTime;

		/// <summary>
		/// True only during the trail-only phase between repoolTime and repoolTime +
		/// trailRendererTime.
		/// </summary>
		[HideInInspector]
		public bool repoolWarning;
		/// <summary>
		/// Number of solid impacts this flight. While it is zero, drift tracking, spin drift, the
		/// mark and GUI statistics run.
		/// </summary>
		private int ricochetBounces;
		private int ricochetSoundIndex;

		public bool useFixedAirdensity;
		private float kelvin;

		public bool useSpinDrift = true;
		public SpinDrift_True spinDriftScript;
		private Vector3 spinDrift;
		private Vector3 spinDriftVelocity;
		private Vector3 lastSpinDriftVelocity;
		private float Iz;
		private float Lz;
		private float w_Bullet;
		private Vector3 lastVelocity;

		public VelocityDependentCd_True Cd_Script;
		private float kelvinThere;
		private float speedOfSoundThere;
		private float CdThere;
		/// <summary>
		/// Mach number of the last CdCurve key; faster speeds are clamped to it before evaluating
		/// the curve.
		/// </summary>
		private float maxMach;

		public bool useVelocityDependentCd;
		public GoodRicochets_True ricochetScript;

		/// <summary>
		/// Builds the mark quad once per bullet, as a hidden child, so each flight can reuse it.
		/// </summary>
		void Awake ()
		{
			if (Camera.main) {
				gUI_True = Camera.main.GetComponent<GUI_True> ();
			} else {
				Debug.LogWarning ("There is no main Camera in the scene\n");
			}

			bulletMarkQuad = GameObject.CreatePrimitive (PrimitiveType.Quad).transform;
			// Removing the collider keeps the mark from being hit by later linecasts.
			Destroy(bulletMarkQuad.GetComponent<MeshCollider>());
			bulletMarkQuad.name = "BulletMarkQuad";
			bulletMarkQuad.parent = transform;
			bulletMarkQuad.localPosition = Vector3.zero;
			bulletMarkQuad.gameObject.SetActive (false);

		}

		/// <summary>
		/// Uses a child instance of the audio prefab if it carries an AudioSource; otherwise it
		/// adds a non-spatial AudioSource to the bullet. It then deactivates the bullet so it waits
		/// in the pool.
		/// </summary>
		void Start () // For initial values
		{
			if (ricochetAudioPrefab) {
				ricochetAudio = Instantiate (ricochetAudioPrefab);
				ricochetAudio.parent = transform;
				ricochetAudio.localPosition = Vector3.zero;
				if (!(audioSource = ricochetAudio.GetComponent<AudioSource> ())) {
					ricochetAudio = null;
					Debug.LogWarning ("No AudioSource on " + ricochetAudioPrefab.name + "\n");
				}
			}
			if (!ricochetAudio) {
				audioSource = gameObject.AddComponent<AudioSource> ();
				audioSource.volume = 1f;
				audioSource.spatialBlend = 0f;
				audioSource.playOnAwake = false;
			}

			bulletMarkQuad.localScale = Vector3.one * bulletMarkSize;
			// Divides by the bullet's scale so the mark's size matches bulletMarkSize while it is
			// a child of the bullet: a lossyScale of 0.5 with size 0.1 gives a localScale of 0.2.
			bulletMarkQuad.localScale = bulletMarkSize * new Vector3 (1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z);
			gameObject.SetActive (false);
		}

		/// <summary>
		/// Runs on each activation, so position, rotation, bulletSpeed, gunVelocity and the aim
		/// vectors must be set before SetActive(true).
		/// </summary>
		public void OnEnable ()
		{
			repoolWarning = false;
			repoolTime = bulletLifeTime;
			ricochetBounces = 0;
			deltaTime = Time.fixedDeltaTime;
			birthPosition = transform.position;
			velocity = bulletSpeed * transform.forward + gunVelocity;
			lastVelocity = velocity;

			// Equals 0.5·(π·d²/4)/mass. With d 0.01, mass 0.01, Cd 0.3 and density 1.204, drag at
			// 800 m/s is about 0.3·0.003927·1.204·640000 ≈ 907 m/s².
			Am = Mathf.PI * d * d * 0.125f / bulletMass;
			Arm = Am * Environment_True.airDensity_s;
			CdAm = Cd * Am;
			CdArm = CdAm * Environment_True.airDensity_s;
			kelvin = Environment_True.temperature_s + 273.15f;
			kelvinThere = kelvin;
			gMRL = Environment_True.gravityMagnitude_s * Environment_True.M_s / Environment_True.R_s / Environment_True.L_s;
			// Ideal-gas density at launch: 101300·0.0289644/8.31432/293.15 ≈ 1.204 kg/m³ for the
			// default 20 °C.
			pMRT0 = Environment_True.barometricPressure_s * Environment_True.M_s / Environment_True.R_s / kelvin;
			// Gives the speed of sound as sqrt(gammaRM·T); at 293.15 K that is about 343 m/s.
			gammaRM = gamma * Environment_True.R_s / Environment_True.M_s;
			windDrift = Vector3.zero;
			windDriftVelocity = Vector3.zero;

			// g_Hat is kept even without drop, because it still orients the rotation, the
			// spin-drift axes and the Earth-rotation vector.
			if (noGravityDrop) {
				g = Vector3.zero;
				g_Hat = Environment_True.gravity_s.normalized;
			} else {
				g = Environment_True.gravity_s;
				g_Hat = g.normalized;
			}

			const float degToRad = Mathf.PI / 180f;
			// Angular speed is 2π/(hours·3600), ≈7.27e-5 rad/s for 24 h. The axis points north at
			// latitude 0 and straight up at 90°.
			w_Earth = 2f * Mathf.PI / Environment_True.hoursOfDay_s / 3600f * (Mathf.Sin (Environment_True.latitude_s * degToRad) * -g_Hat + Mathf.Cos (Environment_True.latitude_s * degToRad) * Environment_True.north_Hat_s);
			coriolisDrift = Vector3.zero;
			coriolisDriftVelocity = Vector3.zero;

			toBullet = Vector3.zero;
			time = 0f;

			spinDrift = Vector3.zero;
			spinDriftVelocity = Vector3.zero;
			lastSpinDriftVelocity = Vector3.zero;
			if (spinDriftScript && useSpinDrift) {
				// A solid cylinder: m*r*r/2 with the radius d/2.
				Iz = bulletMass * d * d * 0.125f;
				// Gives one turn per riflePitch_in_calibers·d of travel, based on bulletSpeed
				// without gunVelocity: 800 m/s, pitch 30 and d 0.01 give 800/0.3·2π ≈ 16755 rad/s.
				w_Bullet = bulletSpeed / spinDriftScript.riflePitch_in_calibers / d * 2f * Mathf.PI;
				Lz = (Iz * w_Bullet);
			} else {
				useSpinDrift = false;
			}

			if (Cd_Script && useVelocityDependentCd) {
				// Reads the last key, so CdCurve needs at least one key.
				maxMach = Cd_Script.CdCurve.keys [Cd_Script.CdCurve.length - 1].time;
			} else {
				useVelocityDependentCd = false;
			}

			bulletMarkQuad.gameObject.GetComponent<Renderer> ().material = bulletMarkMaterial;
			StartCoroutine (hackTrailRenderer ());
		}

		/// <summary>
		/// Shows the mesh and restores the trail time only after two FixedUpdate steps have moved
		/// the bullet.
		/// </summary>
		private IEnumerator hackTrailRenderer () {
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();
			if (bulletMesh) {
				bulletMesh.enabled = true;
			}
			if (trailRenderer) {
				trailRenderer.time = trailRendererTime;
			}
		}

		void FixedUpdate () // For physics
		{
			// With a lifetime of 3 and trailRendererTime 0.5, steps from 3 to 3.5 s only hide the
			// mesh; after 3.5 s the bullet is pooled.
			time += deltaTime;
			if (time > repoolTime) {
				if (time > repoolTime + trailRendererTime) {
					repoolWarning = false;
					transform.parent = parent;
					transform.localPosition = Vector3.zero;
					gameObject.SetActive (false);
					return;
				} else {
					repoolWarning = true;
					if (bulletMesh) {
						bulletMesh.enabled = false;
					}
					return;
				}
			}

			// Height is altitude_s plus the rise above launch, and temperature falls by L_s per
			// metre. At 1000 m this gives 286.65 K and a density of about
			// 1.204·(293.15/286.65)^-5.26 ≈ 1.07 with 9.81 gravity.
			if (!useFixedAirdensity) {
				kelvinThere = kelvin + Environment_True.L_s * (Environment_True.altitude_s - Vector3.Dot (toBullet, Environment_True.gravity_Hat_s));
				float airDensityThere = pMRT0 * Mathf.Pow (kelvin / kelvinThere, gMRL);
				Arm = Am * airDensityThere;
				CdArm = CdAm * airDensityThere;
			}

			// Replaces Cd with the curve value at the current Mach number, e.g. 686 m/s at 343 m/s
			// gives Mach 2.
			if (Cd_Script && useVelocityDependentCd) {
				speedOfSoundThere = Mathf.Sqrt (gammaRM * kelvinThere);
				float mach = velocity.magnitude / speedOfSoundThere;
				mach = mach < maxMach ? mach : maxMach;
				CdThere = Cd_Script.CdCurve.Evaluate (mach);
				CdArm = Arm * CdThere * Cd_Script.CdMultiplier;
			}

			Vector3 spinDriftAcceleration = Vector3.zero;
			// alpha is how far the velocity pitched in the vertical plane since the last step, so
			// it is zero on the first step. Lz·sin(alpha)/deltaTime gives a gyroscopic angle,
			// which sets a Magnus force perpendicular to that plane.
			if (useSpinDrift && ricochetBounces < 1) {
				Vector3 v_A1 = Vector3.Cross (velocity, g_Hat);
				Vector3 spinDriftDirection = v_A1.normalized;
				Vector3 lastVelocityProjectedOnV_A1 = lastVelocity - Vector3.Dot (lastVelocity, spinDriftDirection) * spinDriftDirection;
				float alpha = Vector3.Angle (velocity, lastVelocityProjectedOnV_A1) * Mathf.PI / 180f; //angle between velocity and lastVelocity in radians
				float angularMomentum1 = Lz * Mathf.Sin(alpha) / deltaTime; //Magnus moment of momentum around v_A1
				
				float dynamicPressure = 0.5f * Environment_True.airDensity_s * velocity.sqrMagnitude;
				float gyroscopicAngle = angularMomentum1 / (spinDriftScript.dM_dAlpha * dynamicPressure);
				float Cd_Magnus = spinDriftScript.dCd_dAlphaSquared * gyroscopicAngle * gyroscopicAngle;
				// Epsilon keeps the denominator nonzero when the angle is zero, where Cd_Magnus is
				// zero as well.
				float Cd_Magnus_2 = Cd_Magnus * dynamicPressure / (Mathf.Tan (gyroscopicAngle) + Mathf.Epsilon);
				Vector3 v_A2 = Vector3.Cross (lastVelocityProjectedOnV_A1, velocity);
				spinDriftAcceleration = Cd_Magnus_2 * v_A2.normalized / bulletMass;
			}

			// The pre-step velocity is kept for the averaged displacement and the shadow
			// solutions.
			lastVelocity = velocity;

			Vector3 relativeVelocity = velocity - Environment_True.windVelocity_s;
			// Acceleration is evaluated at the start-of-step velocity: drag on the velocity
			// relative to the wind, gravity, spin, and 2·w_Earth×velocity.
			Vector3 deltaVelocity = (-CdArm * relativeVelocity.magnitude * relativeVelocity + g + spinDriftAcceleration + 2f * Vector3.Cross (w_Earth, velocity)) * deltaTime;
			velocity += deltaVelocity;

			Vector3 displacement = (lastVelocity + velocity) * 0.5f * deltaTime;

			// Each shadow step recomputes this step for a velocity with one drift removed and that
			// effect left out: still air, no Earth rotation, or no spin. The change in velocity
			// that differs feeds that drift's velocity, which is integrated with the trapezoid
			// rule.
			if (ricochetBounces < 1) { //calculate wind and Coriolis drift prior to Impact
				Vector3 deltaVelocity2;

				Vector3 lastRelativeVelocity = lastVelocity - windDriftVelocity;
				deltaVelocity2 = (-CdArm * lastRelativeVelocity.magnitude * lastRelativeVelocity + g + spinDriftAcceleration + 2f * Vector3.Cross (w_Earth, lastVelocity)) * deltaTime;
				lastWindDriftVelocity = windDriftVelocity;
				windDriftVelocity += deltaVelocity - deltaVelocity2;
				windDrift += (lastWindDriftVelocity + windDriftVelocity) * 0.5f * deltaTime;

				lastRelativeVelocity = relativeVelocity - coriolisDriftVelocity;
				deltaVelocity2 = (-CdArm * lastRelativeVelocity.magnitude * lastRelativeVelocity + g + spinDriftAcceleration) * deltaTime;
				lastCoriolisDriftVelocity = coriolisDriftVelocity;
				coriolisDriftVelocity += deltaVelocity - deltaVelocity2;
				coriolisDrift += (lastCoriolisDriftVelocity + coriolisDriftVelocity) * 0.5f * deltaTime;
				if (useSpinDrift) {
					lastRelativeVelocity = relativeVelocity - spinDriftVelocity;
					deltaVelocity2 = (-CdArm * lastRelativeVelocity.magnitude * lastRelativeVelocity + g + 2f * Vector3.Cross (w_Earth, lastVelocity)) * deltaTime;
					lastSpinDriftVelocity = spinDriftVelocity;
					spinDriftVelocity += deltaVelocity - deltaVelocity2;
					spinDrift += (lastSpinDriftVelocity + spinDriftVelocity) * 0.5f * deltaTime;
				}
			}

			displacement = (lastVelocity + velocity) * 0.5f * deltaTime;
			Vector3 velocity_Hat = velocity.normalized;
			toBullet += displacement;
			// The bullet faces its step direction, with its up side against gravity.
			transform.rotation = Quaternion.LookRotation (displacement, -g_Hat);

			// Impact
			if (Physics.Linecast (transform.position, transform.position + displacement, out bulletHit)) {

				bool noMoreImpacts = false;
				// Handles chains of hits within one step. Each pass handles bulletHit and then
				// linecasts the rest of the step. The loop ends when that cast is clear or the
				// bullet stops.
				while (!noMoreImpacts) {
					// Every hit, trigger or not, is told the current velocity, mass and hit data.
					bulletHit.transform.SendMessage ("ReceiveBulletHit", new BulletInfo_True (velocity, bulletMass, bulletHit), SendMessageOptions.DontRequireReceiver);

					if (!bulletHit.collider.isTrigger) {

						// Ricochet
						Vector3 ricochetVector;
						if (ricochetScript) {
							ricochetVector = ricochetScript.GetRicochetVector (velocity, bulletMass, bulletHit, ricochetFactor);
						} else {
							// Mirrors the direction about the surface. With direction (0.707,
							// -0.707, 0) and normal up it gives (0.707, 0.707, 0); ricochetTangent
							// is the in-plane part of the direction.
							Vector3 ricochetReverseBullet = 2f * Vector3.Dot (-velocity_Hat, bulletHit.normal) * bulletHit.normal + velocity_Hat;
							Vector3 ricochetReverseBullet_Hat = ricochetReverseBullet.normalized;
							Vector3 ricochetTangent = Vector3.Cross (Vector3.Cross (bulletHit.normal, velocity_Hat), bulletHit.normal);
							Vector3 ricochetTangent_Hat = ricochetTangent.normalized;

							// "98% efficiency in reflection angles..." http://hyperphysics.phy-astr.gsu.edu/hbase/Mechanics/colsim.html
							float ricochetScale = Vector3.Dot (velocity, ricochetTangent_Hat) * Vector3.Dot (velocity_Hat, ricochetTangent_Hat) * ricochetFactor;
							// The direction is halfway between the mirrored and in-plane
							// directions. The speed is |v|·cos²θ·ricochetFactor: a 45° hit at 800
							// m/s with factor 0.5 leaves 200 m/s.
							ricochetVector = (ricochetTangent_Hat + ricochetReverseBullet_Hat).normalized * ricochetScale;
						}

						if (bulletHit.transform.GetComponent<Rigidbody> ()) {
							// The impulse is the momentum the bullet lost, scaled by
							// hollywoodFactor.
							bulletHit.transform.GetComponent<Rigidbody> ().AddForceAtPosition ((velocity - ricochetVector) * bulletMass * hollywoodFactor, bulletHit.point, ForceMode.Impulse);
						}

						// Only the first solid hit places the single reused mark, which is
						// reparented so it follows a moving target.
						if (bulletMarkMaterial && ricochetBounces == 0) {
							bulletMarkQuad.parent = transform;
							bulletMarkQuad.position = bulletHit.point + bulletHit.normal * 0.003f; // to prevent z-fighting
							bulletMarkQuad.rotation = Quaternion.LookRotation (-bulletHit.normal); // Minus Sign to Avoid Parallel Faces
							bulletMarkQuad.parent = bulletHit.transform;
							bulletMarkQuad.gameObject.SetActive (true);
						}

						if (gUI_True && ricochetBounces == 0) {
							Vector3 fromStartToTarget = bulletHit.point - birthPosition;
							// The fraction of the step flown before impact: a hit 0.3 m into a 1.2
							// m step gives 0.25. The unflown rest is then removed from time, speed
							// and drifts.
							float partialFrameTime = (bulletHit.point - transform.position).magnitude / displacement.magnitude;
							Vector3 aimDeviationFromBullseyeVector = Vector3.Cross (aimForward_Hat, fromStartToTarget);
							Vector3 targetDeviationFromBullseyeVector = Vector3.Cross (Vector3.Cross (aimForward_Hat, fromStartToTarget), aimForward_Hat);
							// Gives the target offset perpendicular to the aim, with magnitude
							// |toTarget|·sinθ.
							targetDeviationFromBullseyeVector = targetDeviationFromBullseyeVector.normalized * aimDeviationFromBullseyeVector.magnitude;

							gUI_True.hitTransform = bulletHit.transform.name;
							gUI_True.distance = fromStartToTarget.magnitude;
							gUI_True.totalBulletDrop = Vector3.Dot (targetDeviationFromBullseyeVector, aimUp_Hat);
							gUI_True.totalBulletDriftRight = Vector3.Dot (targetDeviationFromBullseyeVector, aimRight_Hat);

							gUI_True.Velocity = (lastVelocity + deltaVelocity * partialFrameTime).magnitude;
							gUI_True.timeOfFlight = time - deltaTime * (1f - partialFrameTime);
							windDrift -= (lastWindDriftVelocity + windDriftVelocity) * 0.5f * deltaTime * (1f - partialFrameTime);
							gUI_True.windRight = Vector3.Dot (windDrift, aimRight_Hat);
							gUI_True.windDrop = Vector3.Dot (windDrift, aimUp_Hat);
							spinDrift -= (lastSpinDriftVelocity + spinDriftVelocity) * 0.5f * deltaTime * (1f - partialFrameTime);
							gUI_True.spinDriftDrop = Vector3.Dot (spinDrift, aimUp_Hat);
							gUI_True.spinDriftRight = Vector3.Dot (spinDrift, aimRight_Hat);
							coriolisDrift -= (lastCoriolisDriftVelocity + coriolisDriftVelocity) * 0.5f * deltaTime * (1f - partialFrameTime);
							gUI_True.coriolisDrop = Vector3.Dot (coriolisDrift, aimUp_Hat);
							gUI_True.coriolisRight = Vector3.Dot (coriolisDrift, aimRight_Hat);

							if (bulletHit.transform.GetComponent<Rigidbody> ()) {
								// Lead is the target's speed across the aim line times time of
								// flight.
								gUI_True.totalLead = gUI_True.timeOfFlight * (bulletHit.transform.GetComponent<Rigidbody> ().velocity - Vector3.Dot (bulletHit.transform.GetComponent<Rigidbody> ().velocity, aimForward_Hat) * aimForward_Hat).magnitude;
							} else {
								gUI_True.totalLead = 0f;
							}
						}

						// Audio on ricochet
						if (ricochetBounces++ < ricochetMaxBounces && ricochetFactor > 0f) {
							// The count was compared before the increment, so with
							// ricochetMaxBounces 2 the first two solid hits ricochet and the third
							// stops the bullet.
							ricochetSoundIndex = Random.Range(0, ricochetSounds.Length);
							// Sounds play only for the first two ricochets.
							if (ricochetSoundVolume > 0f && ricochetBounces <= 2 && ricochetSounds.Length > 0) {
								if (ricochetAudio) {
									// If the prefab's AudioSource has its own clip, that clip
									// plays instead of a random one.
									if (!audioSource.clip) {
										audioSource.PlayOneShot (ricochetSounds [ricochetSoundIndex], ricochetSoundVolume);
									} else {
										audioSource.Play ();
									}
								} else {
									float ricochetScale = ricochetVector.magnitude;
									// Volume falls linearly with the distance from launch (factor
									// 2 at 200 m). It also scales with the two speed ratios and
									// the cosine of incidence.
									float combinedVolume = ricochetSoundVolume * (3f - (bulletHit.point - birthPosition).magnitude / 200f) * ricochetScale / velocity.magnitude * ricochetScale / bulletSpeed * Vector3.Dot (-velocity_Hat, bulletHit.normal);
									audioSource.PlayOneShot (ricochetSounds [ricochetSoundIndex], combinedVolume);
								}
							}

							displacement -= (bulletHit.point - transform.position); // floating point correction 
							// Keeps the remaining time of the step: 0.9 m left at 800 m/s is 1.125
							// ms, which is 0.225 m at a 200 m/s ricochet.
							displacement = ricochetVector * displacement.magnitude / velocity.magnitude;
							velocity = ricochetVector;
							velocity_Hat = velocity.normalized;

							transform.position = bulletHit.point;
							// The flown path now ends where the rest of this step leaves the bullet.
							toBullet = transform.position + displacement - birthPosition;
							// Starting 1 cm past the hit avoids catching the same surface again.
							if (!Physics.Linecast (bulletHit.point + velocity_Hat * 0.01f, transform.position + displacement + velocity_Hat * 0.001f, out bulletHit)) {
								transform.position += displacement;
								noMoreImpacts = true;
							}
						} else {
							// The transform stays where this step began; the next step starts the
							// trail fade.
							repoolTime = time;
							noMoreImpacts = true;
						}

					} else {
						// Triggers are passed through by recasting the rest of the step from just
						// beyond them.
						if (!Physics.Linecast (bulletHit.point + velocity_Hat * 0.01f, transform.position + displacement, out bulletHit)) {
							transform.position = birthPosition + toBullet;
							noMoreImpacts = true;
						}
					}
				}
			// No Impact
			} else {
				// Movement with no hit happens only while Environment_True has set active.
				if (Environment_True.active) {
					transform.position = birthPosition + toBullet;
				}
			}
		}

	}
}
