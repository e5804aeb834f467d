/*
 * Exercises the ballistics example end to end. Each test builds a fresh Play scene, drives it with
 * typed input lines, and then reads bullet transforms, GUI fields, private fields through
 * Play.Field, or the printed and drawn output. Physical checks compare against closed-form
 * results, several of them using the drag constant k, so a change to the integration or to a
 * default shows up as a numeric mismatch. Successive shots in one scene come from the gun's pool
 * at indices 15, 14, 13 and so on, which is why each check reads a lower index than the one
 * before.
 */
using System;
using TrueBullet;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The rules and branches that the jobs rest on.</summary>
	public class RuleTests
	{
		/// <summary>The default bullet's drag per metre: Cd 0.3, pi d d / 8 over its mass, air of 1.204 kg/m3.</summary>
		const float k = 0.3f * Mathf.PI * 0.009f * 0.009f / 8 / 0.009f * 1.204f;

		/// <summary>
		/// Here k works out to about 0.3·π·0.009/8·1.204 ≈ 0.00128 per metre, because the diameter
		/// squared over the mass leaves one factor of 0.009.
		/// </summary>
		[Fact]
		public void GravityDropDragAndAirDensityFollowTheirEquations ()
		{
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			// Zero wind, latitude, Cd, spin drift and Mach curve leave gravity as the only force
			// on the first shot.
			play.Run ("", "slider WindEast 0", "slider Latitude 0", "slider Cd 0", "set Gun Gun_True useSpinDrift false",
				"set Gun Gun_True useVelocityDependentCd false", "Fire1", "*25");
			// Half a second of free fall from the muzzle.
			Assert.Equal (1.4f - 0.5f * 9.81f * 0.25f, gun.bullets [15].position.y, 3);
			// 64 m/s for 0.5 s from a muzzle at z 0.5 gives 32.5 m, and the drop gives y ≈ 1.4 −
			// 1.226 = 0.174.
			Assert.Equal (0.5f + 64 * 0.5f, gun.bullets [15].position.z, 3);

			// Drag alone: dv/dt = -k v v, so the path is ln(1 + k v0 t) / k.
			play.Run ("set Gun Gun_True noGravityDrop true", "slider Cd 0.3", "", "Fire1", "*25");
			// With k·64·0.5 ≈ 0.0409, ln(1.0409)/k ≈ 31.4 m, so the path is about 31.9 m, roughly
			// 0.6 m short of the drag-free 32.5.
			float path = 0.5f + (float)Math.Log (1 + k * 64 * 0.5f) / k;
			// This second shot uses bullets[14]. Its height stays at the muzzle's 1.4 because
			// gravity drop is off.
			Assert.Equal (1.4f, gun.bullets [14].position.y, 3);
			Assert.Equal (path, gun.bullets [14].position.z, 1);

			// Density from pressure and temperature: about the fixed 1.204 at sea level, thinner higher up.
			play.Run ("set Gun Gun_True useFixedAirdensity false", "", "Fire1", "*25");
			// Computed density at the default altitude must land within the same 0.1 m as the
			// fixed 1.204.
			Assert.Equal (path, gun.bullets [13].position.z, 1);
			// The ten frames after raising the altitude let Environment_True publish the new value
			// before the shot.
			play.Run ("set Ground Environment_True altitude 3000", "*10", "Fire1", "*25");
			// At 3000 m the thinner air drags less, so the bullet gets more than 0.15 m past the
			// sea-level path.
			Assert.True (gun.bullets [12].position.z > path + 0.15f);
		}

		[Fact]
		public void DriftsFollowTheWindAndTheHemisphere ()
		{
			Play play = new Play ();
			play.ShootPlate ();
			GUI_True gui = play.Get<GUI_True> ("Main Camera");
			// The default wind pushes the bullet more than half a metre to the right over 200 m.
			Assert.True (gui.windRight > 0.5f);
			// Northern hemisphere, shooting north: to the right by about omega sin(latitude) x t.
			Assert.InRange (gui.coriolisRight, 0.0028f, 0.0036f);
			Assert.True (gui.spinDriftRight > 0);
			// The spin's angular momentum: a solid cylinder of the bullet's mass and radius at the twist's rate.
			float spin = 900 / (30 * 0.009f) * 2 * Mathf.PI;
			// A twist of one turn per 30 diameters is 0.27 m, so 900 m/s spins at about 20 944
			// rad/s. With I = m r²/2 ≈ 9.11e-8, Lz is about 1.91e-3.
			Assert.Equal (0.009f * 0.0045f * 0.0045f / 2 * spin, (float)Play.Field (play.Get<Gun_True> ("Gun").bullets [15].GetComponent<Bullet_True> (), "Lz"), 6);

			play = new Play ();
			// A negative latitude flips the sign of sin(latitude), and a negative east wind blows
			// the other way. Both drifts should mirror the first shot.
			play.Run ("", "slider WindEast -20", "slider Latitude -60");
			play.ShootPlate ();
			gui = play.Get<GUI_True> ("Main Camera");
			Assert.True (gui.windRight < -0.5f);
			Assert.InRange (gui.coriolisRight, -0.0036f, -0.0028f);
		}

		[Fact]
		public void TheMachCurveIsUsedOnlyWithItsComponent ()
		{
			Play play = new Play ();
			play.ShootPlate ();
			// The Velocity reached at the plate with the default Mach curve is the baseline for
			// both variants below.
			float curve = play.Get<GUI_True> ("Main Camera").Velocity;

			play = new Play ();
			play.Run ("", "set Gun VelocityDependentCd_True CdMultiplier 2");
			play.ShootPlate ();
			// Doubling the curve's Cd must cost more than 100 m/s over the 200 m.
			Assert.True (play.Get<GUI_True> ("Main Camera").Velocity < curve - 100);

			// Without the component the gun's Cd of 0.3 holds: v = v0 exp(-k x).
			play = new Play ();
			UnityEngine.Object.Destroy (play.Get<VelocityDependentCd_True> ("Gun"));
			play.ShootPlate ();
			GUI_True gui = play.Get<GUI_True> ("Main Camera");
			// At about 200 m, k·x ≈ 0.255 and exp(−0.255) ≈ 0.775, so v ≈ 697 m/s, allowed ±6.
			Assert.InRange (gui.Velocity, 900 * Math.Exp (-k * gui.distance) - 6, 900 * Math.Exp (-k * gui.distance) + 6);
			// The fixed 0.3 must leave the bullet more than 5 m/s faster than the Mach curve did.
			Assert.True (gui.Velocity > curve + 5);
		}

		[Fact]
		public void RicochetsStopAtTheLimitAndTriggersLetBulletsThrough ()
		{
			Play play = new Play ();
			Assert.Contains ("Sound: ricochet", play.ShootPlate ());

			play = new Play ();
			// With zero ricochets allowed, a plate hit has to end the bullet instead of bouncing
			// it.
			play.Run ("", "slider Ricochets 0");
			Assert.DoesNotContain ("ricochet", play.ShootPlate ());
			Bullet_True bullet = play.Get<Gun_True> ("Gun").bullets [15].GetComponent<Bullet_True> ();
			// The stopped bullet raises repoolWarning and rests in front of the plate, between 180
			// and 200 m.
			Assert.True (bullet.repoolWarning);
			Assert.InRange (bullet.transform.position.z, 180, 200);

			play = new Play ();
			// A trigger plate is passed through, so the bullet flies on and lands on the ground
			// past 250 m.
			play.Run ("", "set Plate BoxCollider isTrigger true");
			play.ShootPlate ();
			Assert.Equal ("Ground", play.Get<GUI_True> ("Main Camera").hitTransform);
			Assert.True (play.Get<GUI_True> ("Main Camera").distance > 250);

			// A trigger crossed on the way back from a ricochet leaves the bullet on the bounced path.
			play = new Play ();
			GameObject veil = new GameObject ("Veil", typeof(BoxCollider));
			veil.GetComponent<BoxCollider> ().isTrigger = true;
			// The veil is 0.2 m deep at z 199.5, covering 199.4 to 199.6 just before the plate.
			// The bounced bullet crosses it going back.
			veil.transform.position = new Vector3 (0.2f, 1.4f, 199.5f);
			veil.transform.localScale = new Vector3 (3, 3, 0.2f);
			play.ShootPlate ();
			Assert.True (play.Get<Gun_True> ("Gun").bullets [15].position.z < 199.9f);
		}

		[Fact]
		public void RicochetRulesForTheGroundAndForMovingBodies ()
		{
			Play play = new Play ();
			GoodRicochets_True ricochets = play.Get<GoodRicochets_True> ("Gun");
			// This segment hits the ground. Mirroring (0,−100,100) gives (0,100,100) and sliding
			// gives (0,0,100). The midpoint (0,50,100) at half speed is the expected (0,25,50).
			Physics.Linecast (new Vector3 (0, 1, 0), new Vector3 (0, -1, 2), out RaycastHit ground);
			// Half way between the mirror bounce and sliding along the ground, at half the speed.
			Play.Near (new Vector3 (0, 25, 50), ricochets.GetRicochetVector (new Vector3 (0, -100, 100), 0.01f, ground, 0.5f));

			// A body moving along the shot gives the same bounce in its own frame.
			GameObject body = new GameObject ("Body", typeof(BoxCollider), typeof(Rigidbody));
			// The box sits at z 10, offset 0.3 in x, so the line along x = 0 at height 5 still
			// hits its near face.
			body.transform.position = new Vector3 (0.3f, 5, 10);
			body.GetComponent<Rigidbody> ().mass = 2;
			Physics.Linecast (new Vector3 (0, 5, 0), new Vector3 (0, 5, 20), out RaycastHit hit);
			Vector3 still = ricochets.GetRicochetVector (new Vector3 (0, -10, 300), 0.01f, hit, 0.5f);
			Vector3 bodyVelocity = new Vector3 (0, -10, 300).normalized * 5;
			body.GetComponent<Rigidbody> ().velocity = bodyVelocity;
			// Adding the body's velocity to the incoming shot must add the same velocity to the
			// bounce, so only the relative velocity sets the bounce.
			Play.Near (still + bodyVelocity, ricochets.GetRicochetVector (new Vector3 (0, -10, 300) + bodyVelocity, 0.01f, hit, 0.5f));

			// Without GoodRicochets_True the built-in rule bounces a grazing shot up off the ground.
			play = new Play ();
			UnityEngine.Object.Destroy (play.Get<GoodRicochets_True> ("Gun"));
			play.Run ("", "Fire1", "*27");
			Bullet_True bullet = play.Get<Gun_True> ("Gun").bullets [15].GetComponent<Bullet_True> ();
			Vector3 velocity = (Vector3)Play.Field (bullet, "velocity");
			// After the built-in rule, the bullet has bounced exactly once and moves up and
			// forward at under half the 64 m/s muzzle speed.
			Assert.Equal (1, Play.Field (bullet, "ricochetBounces"));
			Assert.True (velocity.y > 0 && velocity.z > 0 && velocity.magnitude < 32);
		}

		[Fact]
		public void ImpactPushesABodyByHollywoodFactorAndMeasuresTheLead ()
		{
			float push = 0;
			foreach (int factor in new[] { 1, 2 }) {
				Play play = new Play ();
				// The 1000 kg plate moves sideways at 3 m/s. Its z velocity starts at zero, so any
				// z velocity afterwards is the impact's push.
				Rigidbody body = play.host.Find ("Plate").AddComponent<Rigidbody> ();
				body.mass = 1000;
				body.velocity = new Vector3 (3, 0, 0);
				play.Run ("", "set Gun Gun_True hollywoodFactor " + factor);
				play.ShootPlate ();
				GUI_True gui = play.Get<GUI_True> ("Main Camera");
				Assert.Equal ("Plate", gui.hitTransform);
				// Lead is the plate's 3 m/s times the time of flight.
				Assert.Equal (3 * gui.timeOfFlight, gui.totalLead, 2);
				Assert.True (body.velocity.z > 0);
				if (factor == 2)
					Assert.Equal (2 * push, body.velocity.z, 3);
				push = body.velocity.z;
			}

			// A plate held by a body on its parent: the body takes the push.
			Play held = new Play ();
			Transform plate = held.host.Find ("Plate").transform;
			GameObject holder = new GameObject ("Holder", typeof(Rigidbody));
			holder.transform.position = plate.position;
			// The holder has the only Rigidbody, so the push must reach the parent's body.
			plate.parent = holder.transform;
			held.ShootPlate ();
			Assert.True (holder.GetComponent<Rigidbody> ().velocity.z > 0);
		}

		[Fact]
		public void ScoreRules ()
		{
			Play play = new Play ();
			play.Run ("");
			GUI_True gui = play.Get<GUI_True> ("Main Camera");
			// Hit writes a result straight into the GUI fields, runs one frame, and checks the
			// score and colour drawn for it.
			void Hit (string box, float distance, float velocity, string score, string colour)
			{
				gui.hitTransform = box;
				gui.distance = distance;
				gui.Velocity = velocity;
				play.Run ("");
				Assert.Contains (colour + " Score = " + score + "\n", Play.Drawn);
			}
			string cyan = Color.cyan.ToString (), yellow = Color.yellow.ToString ();
			// Across the hits the score goes 5, 5, 3, 3, 3, 5, 10. A repeat on the same box keeps
			// it and draws yellow, and the ground hit takes it from 5 to 3.
			Hit ("Plate", 300, 600, "5", cyan);
			Hit ("Plate", 310, 600, "5", yellow);
			Assert.Contains ("Same box, zero points!", Play.Drawn);
			Hit ("Ground", 20, 60, "3", cyan);
			Hit ("Target88", 50, 600, "3", cyan);
			Hit ("HitPlane(Clone)", 51, 600, "3", cyan);
			Hit ("Target", 100, 500, "5", yellow);
			Hit ("Plate", 320, 640, "10", cyan);

			// With 0.01 s left, the next frame ends the round and shows the final score. The later
			// Target hit then leaves the score at 10.
			play.Run ("set Main Camera GUI_True timeLeft 0.01", "");
			Assert.Contains ("Your final score is 10 points", Play.Drawn);
			Hit ("Target", 200, 500, "10", cyan);
			Assert.Contains ("Button (x:240.00", Play.Drawn);
			// Clicking inside the button at x 240 restarts, putting the score to 0 and the clock
			// back near 120 s.
			play.Run ("click=250,30", "");
			Assert.Contains ("Score = 0\nTime left = 119.98", Play.Drawn);
		}

		[Fact]
		public void ClipReloadsByRAndByItselfOnlyWithAutoReload ()
		{
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			play.Run ("", "set Gun Gun_True autoReload false");
			// Sixteen shots take the counter from 15 to −1. The next trigger pull is silent
			// because nothing reloads.
			for (int shot = 0; shot < 16; shot++)
				play.Run ("Fire1", "");
			Assert.Equal (-1, gun.bulletsCounter);
			Assert.DoesNotContain ("gunshot", play.Run ("Fire1", ""));
			play.Run ("R");
			Assert.Equal (15, gun.bulletsCounter);
			for (int shot = 0; shot < 16; shot++)
				play.Run ("Fire1", "");
			// Turning autoReload back on refills the empty clip within one frame, before any
			// trigger pull.
			play.Run ("set Gun Gun_True autoReload true", "");
			Assert.Equal (15, gun.bulletsCounter);
			Assert.Contains ("gunshot", play.Run ("Fire1", ""));
		}

		[Fact]
		public void TheGunsVelocityAndAimGoIntoTheShot ()
		{
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			// Moving right for 30 frames gives the gun about 10 m/s. The bullet inherits it, and
			// upAim tilts it by 0.01.
			play.Run ("set Gun Gun_True noGravityDrop true", "set Gun Gun_True upAim 0.01", "Horizontal=1 *30", "Horizontal=1 Fire1");
			Vector3 velocity = (Vector3)Play.Field (gun.bullets [15].GetComponent<Bullet_True> (), "velocity");
			Assert.InRange (velocity.x, 9.5f, 10.1f);
			Play.Near (new Vector3 (0, 0.01f, 1).normalized, gun.bullets [15].forward, 1e-4f);

			// World axes: a gun rolled on its side still aims right along the ground.
			gun.transform.localRotation = Quaternion.Euler (0, 0, 90);
			// Fifteen shots, one each 0.16 s, empty the clip; the next takes the first bullet again.
			play.Run ("set Gun Gun_True worldBallisticData true", "set Gun Gun_True upAim 0", "set Gun Gun_True rightAim 0.01", "", "Fire1 *113");
			Assert.Equal (-1, gun.bulletsCounter);
			Transform bullet = gun.bullets [15];
			Assert.True (bullet.gameObject.activeSelf && bullet.position.z > 100);
			play.Run ("", "Fire1");
			// Still in flight, it starts again at the muzzle.
			Play.Near (gun.transform.position, bullet.position);
			Play.Near (new Vector3 (0.01f, 0, 1).normalized, bullet.forward, 1e-3f);
		}

		[Fact]
		public void EnvironmentSyncRulesAndItsAbsence ()
		{
			Play play = new Play ();
			Environment_True environment = play.Get<Environment_True> ("Ground");
			play.Run ("", "set Ground Environment_True windEast 7");
			Environment_True.windEast_s = 9;
			// The instance had 7 and the static was set to 9. After the frames both hold 9.
			play.Run ("*10");
			Assert.Equal (9f, Play.Field (environment, "windEast"));
			Assert.Equal (9f, Environment_True.windEast_s);

			play.Run ("set Ground Environment_True north 0,1,1", "*10");
			// A north of (0,1,1) is flattened onto the ground plane to forward, and east follows
			// as right.
			Play.Near (Vector3.forward, Environment_True.north_Hat_s);
			Play.Near (Vector3.right, Environment_True.east_Hat_s);
			play.Run ("set Ground Environment_True gravity 0,0,0", "*10");
			// A zero gravity vector comes out with y 0.00001, in both the static and the instance
			// field.
			Assert.Equal (0.00001f, Environment_True.gravity_s.y);
			Assert.Equal (Environment_True.gravity_s, Play.Field (environment, "gravity"));

			play = new Play ();
			UnityEngine.Object.Destroy (play.Get<Environment_True> ("Ground"));
			// With the component gone and active cleared, the next frame prints the
			// missing-environment warning.
			Environment_True.active = false;
			Assert.Contains ("There is no Environment script in the scene", play.Run (""));
		}

		[Fact]
		public void SlidersSquareTheirValuesAndCapTheSpeed ()
		{
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			play.Run ("", "slider BulletDiameter 0.1", "slider CycleTime 0.2", "slider WindNorth 4", "slider RicochetVolume 0.7", "slider BulletSpeed 40");
			// The diameter slider squares its value, 0.1 to 0.01. Cycle time, wind and volume are
			// taken as set.
			Assert.Equal (0.01f, gun.bulletDiameter, 5);
			Assert.Equal (0.2f, gun.fireCycleTime);
			Assert.Equal (4, Environment_True.windNorth_s);
			Assert.Equal (0.7f, gun.ricochetSoundVolume);
			// The speed slider squares too: 40 gives 1600 and 10 gives 100. The Autofire button
			// turns automatic fire off.
			Assert.Equal (1600, gun.bulletSpeed);
			play.Run ("slider BulletSpeed 10", "button Autofire");
			Assert.Equal (100, gun.bulletSpeed);
			Assert.False (gun.automaticGun);
			// A speed above the slider's range is kept.
			play.Run ("set Gun Gun_True bulletSpeed 2000", "slider BulletSpeed 20");
			Assert.Equal (2000, gun.bulletSpeed);

			play = new Play ();
			// Without a gun on the panel, the next frame prints the unassigned-gun warning.
			play.Get<GUI_Panel_True> ("Panel").Gun = null;
			Assert.Contains ("The slider GUI does not work unless you assign", play.Run (""));
		}

		[Fact]
		public void BulletCameraReturnsWhenTheBulletEndsAndWarnsWhenAlone ()
		{
			Play play = new Play ();
			// With no bullet in flight, C leaves the main camera active.
			play.Run ("", "C", "");
			Assert.Equal ("Main Camera", Camera.main.name);
			play.Run ("set Gun Gun_True bulletLifeTime 0.2", "Fire1", "C", "");
			Assert.Equal ("BulletCamera", Camera.main.name);
			// After the 0.2 s lifetime ends, the view returns to the main camera.
			play.Run ("*12");
			Assert.Equal ("Main Camera", Camera.main.name);

			// Creating the camera script on an object outside the scene prints the failure at
			// creation.
			Assert.Contains ("BulletCamera script on Lone failed to initiate", Play.Output (() => new GameObject ("Lone", typeof(BulletCamera_True))));
		}

		[Fact]
		public void MissingPartsAreWarnedAbout ()
		{
			// The Play builds the scene these components look for. Each warning is printed as its
			// object is created.
			new Play ();
			string output = Play.Output (() => {
				new GameObject ("Bare", typeof(Crosshair_True), typeof(WindIndicator_True), typeof(HitPlaneDistributor_True));
				new GameObject ("Loose", typeof(CircularMotion_True));
			});
			Assert.Contains ("Bare has no camera component", output);
			Assert.Contains ("Assign a gunCrosshair texture", output);
			Assert.Contains ("No windArrowPrefab assigned on Bare", output);
			Assert.Contains ("Assign hitPlanePrefab on Bare", output);
			// The double space matches the printed message exactly.
			Assert.Contains ("CircularMotion script on  Loose requires a Rigidbody", output);
		}
	}
}
