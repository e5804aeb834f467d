/*
 * Plays the example scene through a Play helper, with one test per job. Each test builds a fresh
 * Play and runs frames with input strings such as "Fire1", "*50", "slider Name value" or "set
 * Object Script field value". It then checks the game scripts' fields, the lines drawn in the last
 * OnGUI pass, or console output such as "Sound: …". PlayerLoop runs 0.02 s frames with 0.02 s
 * fixed steps, so fifty frames are one second of game time at time scale 1.
 */
using System;
using System.Linq;
using TrueBullet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>One test for each job in shared/JOBS.md, played on the example's scene.</summary>
	public class JobTests
	{
		[Fact]
		public void Fire1FiresThePoolsNextBulletAndHoldingFiresEveryCycle ()
		{
			// The first shot is expected to take the bullet at index 15 and leave the counter at
			// 14; the fired bullet is also unparented and active.
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			Assert.Contains ("Sound: gunshot volume 0.50 on Gun", play.Run ("", "Fire1"));
			Assert.Equal (14, gun.bulletsCounter);
			Transform bullet = gun.bullets [15];
			Assert.True (bullet.gameObject.activeSelf);
			Assert.Null (bullet.parent);
			// Five frames are 0.1 s, and at 64 m/s (the square of the default speed slider value
			// 8) the bullet is about 6.4 m out, inside the 6 to 7 range.
			play.Run ("*5");
			Assert.InRange (bullet.position.z, 6, 7);

			// With automaticGun on, holding Fire1 through the run is expected to give seven
			// gunshots; the next lines turn it off, and the same hold then gives only one.
			string held = play.Run ("Fire1 *50");
			Assert.Equal (7, held.Split ("gunshot").Length - 1);
			play.Run ("set Gun Gun_True automaticGun false", "");
			Assert.Equal (1, play.Run ("Fire1 *50").Split ("gunshot").Length - 1);
		}

		[Fact]
		public void BulletFliesDropsDriftsAndGoesBackToThePool ()
		{
			Play play = new Play ();
			Gun_True gun = play.Get<Gun_True> ("Gun");
			// The lifetime is cut to 0.3 s so that the bullet comes back within the test; the shot
			// and ten frames put it 0.2 s into its flight.
			play.Run ("set Gun Gun_True bulletLifeTime 0.3", "", "Fire1", "*10");
			Transform bullet = gun.bullets [15];
			// 0.2 s at 64 m/s: a drop of about 0.2 m, and a drift to the right with the east wind.
			Assert.InRange (bullet.position.z, 13, 13.3f);
			Assert.InRange (bullet.position.y, 1.15f, 1.22f);
			Assert.True (bullet.position.x > 0.2f);
			// The lifetime, then the trail's 0.5 s fade.
			play.Run ("*30");
			Assert.True (bullet.gameObject.activeSelf);
			// At about 0.8 s, which is 0.3 s of life plus 0.5 s of fade, the bullet is still out;
			// ten more frames put it back under the gun, at the gun's position.
			play.Run ("*10");
			Assert.False (bullet.gameObject.activeSelf);
			Assert.Equal (gun.transform, bullet.parent);
			Play.Near (gun.transform.position, bullet.position);
		}

		[Fact]
		public void ImpactMarksTheSurfaceAndRicochets ()
		{
			Play play = new Play ();
			string output = play.ShootPlate ();
			Transform plate = play.host.Find ("Plate").transform;
			// Single makes the test fail if the shot left no mark on the plate or more than one.
			Transform mark = plate.GetComponentsInChildren<Transform> ().Single (t => t.name == "BulletMarkQuad");
			Assert.True (mark.gameObject.activeSelf);
			Assert.InRange (mark.position.z, 199.89f, 199.9f);
			Assert.Contains ("Sound: ricochet", output);
			Assert.Equal ("Plate", play.Get<GUI_True> ("Main Camera").hitTransform);
		}

		[Fact]
		public void ShotStatisticsAreShown ()
		{
			Play play = new Play ();
			play.ShootPlate ();
			GUI_True gui = play.Get<GUI_True> ("Main Camera");
			// The asserted velocity and time of flight agree: about 199.4 m in 0.26 s is near 770
			// m/s.
			Assert.InRange (gui.distance, 199.3f, 199.5f);
			Assert.InRange (gui.Velocity, 600, 800);
			Assert.InRange (gui.timeOfFlight, 0.24f, 0.27f);
			Assert.InRange (gui.windRight, 0.5f, 0.9f);
			// The total drift must be at least the wind drift and at most 0.1 m more.
			Assert.InRange (gui.totalBulletDriftRight, gui.windRight, gui.windRight + 0.1f);
			Assert.InRange (gui.totalBulletDrop, -0.35f, -0.25f);
			Assert.Equal (0, gui.totalLead);
			Assert.Contains ("Distance to hit = " + gui.distance + "\n", Play.Drawn);
			Assert.Contains ("Bullet hit transform = Plate\n", Play.Drawn);
			Assert.Contains ("Wind drift right = " + gui.windRight + "\n", Play.Drawn);
		}

		[Fact]
		public void AHitOnANewBoxScoresDistanceOverVelocity ()
		{
			Play play = new Play ();
			play.ShootPlate ();
			GUI_True gui = play.Get<GUI_True> ("Main Camera");
			// For example, 199.4 m at 700 m/s gives 199.4 / 700 × 10 ≈ 2.85 points; the expected
			// text is built from the same floats, so it matches the drawn line exactly.
			float points = gui.distance / gui.Velocity * 10;
			Assert.Contains ("Score = " + points + "\n", Play.Drawn);
			Assert.Contains ("RGBA(0.00, 1.00, 1.00, 1.00) Score", Play.Drawn);
		}

		[Fact]
		public void EnvironmentKeepsScriptsAndInspectorInStep ()
		{
			Play play = new Play ();
			// A slider and a set field must both reach the statics: east is x and north is z, so 5
			// east and 3 north give (5, 0, 3).
			play.Run ("", "slider WindEast 5", "set Ground Environment_True windNorth 3", "*10");
			Environment_True environment = play.Get<Environment_True> ("Ground");
			Assert.Equal (5f, Play.Field (environment, "windEast"));
			Assert.Equal (3f, Environment_True.windNorth_s);
			Play.Near (new Vector3 (5, 0, 3), Environment_True.windVelocity_s);
		}

		[Fact]
		public void CRidesTheNewestBulletAndVShowsTheWorldCamera ()
		{
			Play play = new Play ();
			// C comes on the frame after the shot, so the newest bullet, index 15, is already out
			// for the camera to ride.
			play.Run ("", "Fire1", "C", "");
			Assert.Equal ("BulletCamera", Camera.main.name);
			Assert.Equal (play.Get<Gun_True> ("Gun").bullets [15], Camera.main.transform.parent);
			play.Run ("C", "");
			Assert.Equal ("Main Camera", Camera.main.name);
			play.Run ("V", "");
			Assert.Equal ("World Camera", Camera.main.name);
			play.Run ("V", "");
			Assert.Equal ("Main Camera", Camera.main.name);
		}

		[Fact]
		public void TargetCirclesItsCentreAndSoundsWhenHit ()
		{
			Play play = new Play ();
			Transform target = play.host.Find ("Target").transform;
			Vector3 centre = new Vector3 (5, 1.4f, 100);
			// Each run of fifty frames is one second; after every run the target must stay within
			// 0.1 m of a 10 m radius around the centre, and its speed must be 5 m/s.
			for (int i = 0; i < 6; i++) {
				play.Run ("*50");
				Assert.InRange ((target.position - centre).magnitude, 9.9f, 10.1f);
			}
			Assert.Equal (5, target.GetComponent<Rigidbody> ().velocity.magnitude, 1);
			// A negative speed is expected to send the target round the other way, against
			// Vector3.Cross(r, up).
			play.Run ("", "set Target CircularMotion_True speed -5", "*100");
			Assert.True (Vector3.Dot (target.GetComponent<Rigidbody> ().velocity, Vector3.Cross (target.position - centre, Vector3.up)) < 0);
			// What the bullet sends to everything it hits.
			Assert.Contains ("Sound: targetHit", Play.Output (() => target.SendMessage ("ReceiveBulletHit", null, SendMessageOptions.DontRequireReceiver)));
		}

		[Fact]
		public void HitPlanesFollowTheirTargetsAndMarkHits ()
		{
			Play play = new Play ();
			play.Run ("");
			HitPlane_True[] planes = play.host.Find ("Targets").GetComponentsInChildren<HitPlane_True> ();
			// The planes come back in hierarchy order, each following one target, so index 1 is
			// the plate's plane.
			Assert.Equal (new[] { "Target", "Plate", "Target88" }, planes.Select (p => p.followTransform.name));
			Transform plane = planes [1].transform;
			Play.Near (new Vector3 (0.2f, 1.4f, 201), plane.position);
			// The plate lets bullets through, so the plane behind it takes the hit.
			play.Run ("set Plate BoxCollider isTrigger true");
			play.ShootPlate ();
			Transform mark = plane.GetChild (0);
			// The mark lands behind the plate, near 200.8 on z, on the plane.
			Assert.InRange (mark.position.z, 200.79f, 200.81f);
			Material material = mark.GetComponent<Renderer> ().material;
			float alpha = material.GetColor ("_Color").a;
			Assert.InRange (alpha, 0.75f, 1);
			// Fifty frames are one second, and the mark's alpha is expected to fall by 0.5 in that
			// time.
			play.Run ("*50");
			Assert.Equal (alpha - 0.5f, material.GetColor ("_Color").a, 2);
			// Sized for the firing distance, and for the field of view while zoomed.
			float distance = (Camera.main.transform.position - plane.position).magnitude;
			Assert.Equal (0.02f * distance, mark.lossyScale.x, 3);
			// Zooming quarters the mark's size, in step with Fire2 taking the field of view from
			// 60 to 15 in the mouse test.
			play.Run ("Fire2");
			Assert.Equal (0.005f * distance, mark.lossyScale.x, 3);
		}

		[Fact]
		public void PanelSlidersStartFromAndSetTheGun ()
		{
			Play play = new Play ();
			play.Run ("");
			Gun_True gun = play.Get<Gun_True> ("Gun");
			Assert.Equal (8, play.Get<Slider> ("BulletSpeed").value);
			Assert.Equal (20, play.Get<Slider> ("WindEast").value);
			// Ricochets 2.9 is expected to give 2 bounces, so the gun takes the whole part and
			// does not round. Autoreload's button turns autoReload off. While the pointer is over
			// the panel, Fire1 fires nothing, and after it leaves, a shot sounds again.
			play.Run ("slider BulletMass 0.1", "slider Latitude -30", "slider Ricochets 2.9", "button Autoreload", "enter Panel");
			Assert.Equal (0.01f, gun.bulletMass, 5);
			Assert.Equal (-30, Environment_True.latitude_s);
			Assert.Equal (2, gun.ricochetMaxBounces);
			Assert.False (gun.autoReload);
			Assert.DoesNotContain ("gunshot", play.Run ("Fire1"));
			Assert.Contains ("gunshot", play.Run ("exit Panel", "", "Fire1"));
		}

		[Fact]
		public void HideShowsTheOtherButton ()
		{
			Play play = new Play ();
			play.Run ("", "button Hide");
			Assert.False (play.host.Find ("Hide").activeSelf);
			Assert.True (play.host.Find ("Show").activeSelf);
			Assert.False (play.host.Find ("Panel").activeSelf);
			play.Run ("button Show");
			Assert.True (play.host.Find ("Hide").activeSelf);
			Assert.False (play.host.Find ("Show").activeSelf);
		}

		[Fact]
		public void SliderLabelsShowTheValueAndTheirFirstText ()
		{
			Play play = new Play ();
			// The speed label shows the square of the slider value: 30 gives 900 and 20 gives 400.
			play.Run ("", "slider BulletSpeed 30", "slider Cd 0.5");
			Text speed = play.host.Find ("BulletSpeed").GetComponentsInChildren<Text> ().Single ();
			Text cd = play.host.Find ("Cd").GetComponentsInChildren<Text> ().Single ();
			Assert.Equal ("900", speed.text);
			Assert.Equal ("0.5", cd.text);
			// The handles are at x 1100, y 120 + 40 times the slider's place.
			play.Run ("slider BulletSpeed 20", "mouse=1100,240");
			Assert.Equal ("400", speed.text);
			// The Cd handle at y 280 shows Cd's value, and leaving BulletSpeed's handle sets that
			// label back to its first text; moving to 0,0 does the same to Cd.
			play.Run ("mouse=1100,280");
			Assert.Equal ("0.5", cd.text);
			Assert.Equal ("BulletSpeed", speed.text);
			play.Run ("mouse=0,0");
			Assert.Equal ("Cd", cd.text);
		}

		[Fact]
		public void CrosshairIsDrawnWhileItsCameraIsOn ()
		{
			Play play = new Play ();
			play.Run ("");
			// The centre of the 1280 × 720 screen, (640, 360), less half of the 30 px texture
			// gives x 625 and y 345.
			Assert.Contains ("Texture (x:625.00, y:345.00, width:30.00, height:30.00)", Play.Drawn);
			play.Run ("V", "");
			Assert.DoesNotContain ("Texture", Play.Drawn);
		}

		[Fact]
		public void MouseTurnsMovesAndZoomsTheCamera ()
		{
			Play play = new Play ();
			Transform head = play.host.Find ("Main Camera").transform;
			// MouseX 30 is expected to turn the head 30° to the right, so that forward.x is
			// positive.
			play.Run ("MouseX=30");
			Assert.Equal (30, Vector3.Angle (Vector3.forward, head.forward), 1);
			Assert.True (head.forward.x > 0);
			// MouseY 200 leaves the head's up vector only 80° from world up, so the pitch is
			// expected to stop at 80°.
			play.Run ("MouseY=200");
			Assert.Equal (80, Vector3.Angle (Vector3.up, head.up), 1);
			// Fifty frames of forward input keep the head at 1.6 m high and 10 m from the vertical
			// axis through the origin.
			play.Run ("Vertical=1 *50");
			Assert.Equal (1.6f, head.position.y, 3);
			Assert.Equal (10, new Vector3 (head.position.x, 0, head.position.z).magnitude, 2);
			play.Run ("Fire2");
			Assert.Equal (15, Camera.main.fieldOfView);
			play.Run ("");
			Assert.Equal (60, Camera.main.fieldOfView);
		}

		[Fact]
		public void NTogglesSlowMotionAndLTogglesTheCursorLock ()
		{
			Play play = new Play ();
			// At time scale 0.3 a frame adds 0.006 s of game time, so a 0.02 s fixed step runs
			// only about once in 3.3 frames.
			play.Run ("N");
			Assert.Equal (0.3f, Time.timeScale);
			play.Run ("N");
			Assert.Equal (1, Time.timeScale);
			Assert.Contains ("Cursor locked", play.Run ("L"));
			Assert.Equal (CursorLockMode.Locked, Cursor.lockState);
			Assert.False (Cursor.visible);
			play.Run ("L");
			Assert.Equal (CursorLockMode.None, Cursor.lockState);
			Assert.True (Cursor.visible);
		}

		[Fact]
		public void ArrowsPointAlongTheWindAndNorth ()
		{
			Play play = new Play ();
			play.Run ("");
			Transform gun = play.host.Find ("Gun").transform;
			Transform wind = gun.GetComponentsInChildren<Transform> ().Single (t => t.name == "WindArrow(Clone)");
			Transform north = gun.GetComponentsInChildren<Transform> ().Single (t => t.name == "NorthArrow(Clone)");
			Play.Near (Vector3.right, wind.forward);
			// The arrow's scale is 0.01 times the square root of the wind speed: 20 gives about
			// 0.0447, and 16 from the north gives 0.04 with the arrow turned to −z.
			Assert.Equal (0.01f * Mathf.Sqrt (20), wind.localScale.x, 5);
			Play.Near (Vector3.forward, north.forward);
			play.Run ("slider WindEast 0", "slider WindNorth -16", "*10");
			Play.Near (-Vector3.forward, wind.forward);
			Assert.Equal (0.04f, wind.localScale.x, 5);
		}
	}
}
