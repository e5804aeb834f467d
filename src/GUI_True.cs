using UnityEngine;

namespace TrueBullet
{
	// Main score game GUI script
	
	// Get's called by the bullet to change some relevant information about the match you are playing
	
	public class GUI_True : MonoBehaviour {

		/// <summary>
		/// A hit on this box again scores zero. Any different box scores, even one hit earlier.
		/// </summary>
		string lastHitBox = string.Empty; // Reference (by name) to the hit plane the player has scored people in last (To avoid scoring in the same one repeatedly)
		
		string info = "Shoot, don't miss!"; // String to hold general information displayed to the player (enemies left, match start time)
		
		// Variables to hold the values of bullet parameters on impact which are displayed on the GUI
		 
		[HideInInspector]
		public string hitTransform; // Hit box (by name)
		[HideInInspector]
		public float distance; // Distance to the target
		[HideInInspector]
		public float Velocity; // Velocity of the bullet
		[HideInInspector]
		public float timeOfFlight; // Time of flight
		[HideInInspector]
		public float totalLead; // Lead angle of the julet
		[HideInInspector]
		public float totalBulletDrop; // Bullet drop due to gravity
		[HideInInspector]
		public float totalBulletDriftRight; // Drift due to every rigth acting factor
		[HideInInspector]
		public float coriolisDrop; // Bullet drop due to the coriolis effect
		[HideInInspector]
		public float coriolisRight; // Bullet drift due to the coriolis effect
		[HideInInspector]
		public float windRight; // Bullet drift due to wind
		[HideInInspector]
		public float windDrop; // Bullet drop due to wind
		[HideInInspector]
		public float spinDriftDrop; // Bullwt drop due to spin drift
		[HideInInspector]
		public float spinDriftRight;  // Bullet drift due to spin drift
		
		// Variables to hold game play related stuff
		
		float lastDistance; // Distnace to the last impact point
		float score; // Current player score
		float thesePoints; // Points yielded or substracted on the last impact
		float timeLeft; // Match time left
		bool shift; // Boolean flag used to switch scores from yellow to cyan if equal consecutive hits are performed by the player. Helps decipher wh the player has scored points and whether the the player has scored points at all
		
		// Variables to hold the control panel for the menu (made public so that one can choose that one likes in the inspector
		
		[SerializeField]
		float gameDuration = 120f; // Duration of the match
		
		void Awake () {
			timeLeft = gameDuration; // Give the time played as the duration of the match
		}
		/// <summary>
		/// The clock runs on the physics step, so match time follows the fixed timestep.
		/// </summary>
		void FixedUpdate () {
			timeLeft -= Time.fixedDeltaTime; // Make the clock count the match time
			
			// Once time is out, every step returns here, so no hits are scored until a restart.
			if (timeLeft < 0) { // If the time runs out, the game is over
				thesePoints = 0;
				info = "Your final score is " + score.ToString () + " points";
				timeLeft = 0;
				return;
			}
			// A new hit is detected only by a change in distance. Two consecutive hits at exactly
			// the same distance count as one.
			if (distance != lastDistance) { // If the bullet has indeed hit something
				// For these names lastDistance is not updated, so this check repeats every step
				// until a different hit arrives.
				if (hitTransform.Equals ("HitPlane(Clone)") || hitTransform.Equals("Target88")){ // Check if it is some of the internal part of the model or an invisible box
					return;
				}else{
					shift = !shift; // For changing score color
				}
				if (hitTransform.Equals ("Ground")) { // If it is the ground that the player has hit, substract points
					thesePoints = -2;
					info = "You missed " + thesePoints.ToString () + " points";
				} else if (hitTransform.Equals (lastHitBox)) { // If it is the same box no points may be yielded to avoid camping
					info = "Same box, zero points!";
					thesePoints = 0;
				} else { // Else, grant points to the player accordingly
					lastHitBox = hitTransform; // This will be the last scored box, so it ill be the box to beware from
					// Score grows with distance and falls with impact velocity. For example, 300 m
					// at 600 m/s gives 5 points. A zero velocity divides by zero.
					thesePoints = (distance / Velocity) * 10; // Formula for scoring
					info = "You hit " + thesePoints.ToString () + " points"; // Score to be displayed on the GUI panel
				}
				score += thesePoints;
				lastDistance = distance;
			}
		}
		void OnGUI () { // To clean up the FixedUpdate, this stands seperately for the GUI
			
			// Box the performance statistics of the last bullet shot
			
			GUI.Box (new Rect (1, 1, 300, 130), "Distance to hit = " + distance.ToString () + "\nBullet hit velocity = " + Velocity.ToString ()
			         + "\nTime of flight = " + timeOfFlight.ToString () + "\nTotal lead = " + totalLead.ToString ()
			         + "\nBullet hit transform = " + hitTransform + "\nTotal bullet drop = " + totalBulletDrop.ToString ()
			         + "\nTotal bullet drift right = " + totalBulletDriftRight.ToString () + "\nBullet drop from Coriolis = " + coriolisDrop.ToString ()
			         + "\nCoriolis drift right = " + coriolisRight.ToString () + "\nBullet drop from Wind = " + windDrop.ToString () 
			         + "\nWind drift right = " + windRight.ToString () + "\nBullet drop from spin drift= " + spinDriftDrop.ToString () 
			         + "\nSpin drift right = " + spinDriftRight.ToString (), GUIStyle.none);
			// GUI.color is set after the statistics box, so only the score box takes the
			// alternating colour.
			if (shift) {
				GUI.color = Color.cyan;
			} else {
				GUI.color = Color.yellow;
			}
			GUI.Box (new Rect (350, 1, 300, 60), "Score = " + score.ToString () + "\nTime left = " + timeLeft.ToString () + "\n" + info);
			if (timeLeft <= 0) {	// To restart game if done previously
				if (GUI.Button (new Rect (240, 1, 100, 60), "Right click\nto restart game")) {
					timeLeft = gameDuration;
					info = "Restarted game";
					score = 0;
					// Setting this name makes the next step skip scoring the stale hit data.
					hitTransform = "HitPlane(Clone)";
				}
			}
		}
	}
}
