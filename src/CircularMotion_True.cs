using UnityEngine;

namespace TrueBullet
{
	// Circular motion of the target
	
	// Forces given to a rigidbody to keep it under a circular motion
	
	[RequireComponent(typeof(AudioSource))]	// To play ricochet sound
	[RequireComponent(typeof(Rigidbody))]	// To apply forces
	public class CircularMotion_True : MonoBehaviour {

		[SerializeField]
		Rigidbody theRigidbody; // Rigidbody of the object to be moved
		AudioSource audioSource; // Audio source of the target
		
		// Parameters of the motion. The center and the radius to shape the circle and the speed of the object
		
		[SerializeField]
		Vector3 center = Vector3.zero;
		[SerializeField]
		float radius = 10f;
		[SerializeField]
		float speed = 5;
		
		void Awake () {
			
			// This reassigns the serialized field. A missing rigidbody only logs here, and
			// FixedUpdate will then throw.
			if (!(theRigidbody = GetComponent <Rigidbody> ())){ // For the automatic motion we need a rigidbody
				Debug.LogWarning ("CircularMotion script on  " + name + " requires a Rigidbody component.\n");
			}
			if (audioSource = GetComponent <AudioSource> ()){
				audioSource.spatialBlend = 1f; // To play 3D sound
				audioSource.rolloffMode =  AudioRolloffMode.Linear; // make it degrade linearly with distance
			}
			
			// The radius of the circle may be negative or positive and it may be more or less than the distance from the center to the current position to get different setups.
			
			 if (center.magnitude < 10){ // If the center is near the origin (center of the world)
				transform.position = (radius) * Vector3.forward + transform.position.y * Vector3.up;
			}else{
				transform.position  = -center.normalized * (radius - center.magnitude) + transform.position.y * Vector3.up;
			}
		}
		void FixedUpdate () {	// Frame by frame physics update
			
			// Some simple vector math to compute the tangential velocity. We first compute a unit vector pointing around the circle in the direction we are going.
			
			Vector3 r = transform.position - center;
			// Height is dropped so the motion stays on the horizontal plane.
			r.y = 0;
			// A negative speed reverses the travel direction around the circle.
			Vector3 tangentialDirection = (Vector3.Cross (r, Vector3.up).normalized) * Mathf.Sign(speed) ;
			
			// The force is then equal to the difference between the desired and the actuall velovity in the direction of the motion
			
			Vector3 tangentialForce = tangentialDirection * (Mathf.Abs (speed) - Vector3.Dot(theRigidbody.velocity, tangentialDirection));
			
			// The radial force must balance centrifugal force
			
			Vector3 radialForce = ((-(speed * speed)/Mathf.Abs (radius)) + Mathf.Abs (radius) - r.magnitude) * r.normalized;
			
			Vector3 relativePos = transform.position - transform.position.y * Vector3.up; // Where to put the forces (We substract the height of the object itself so that it moves on a flat plane regardless of the origin's height)
			
			theRigidbody.AddForceAtPosition (tangentialForce, relativePos, ForceMode.VelocityChange);
			// Acceleration mode makes the radial force independent of mass.
			theRigidbody.AddForceAtPosition (radialForce, relativePos, ForceMode.Acceleration);
		}
		/// <summary>
		/// Invoked by name (for example through SendMessage), so the signature must stay as it is.
		/// </summary>
		void ReceiveBulletHit (BulletInfo_True bulletInfo){	// Bullet hit, play the sound
			
			if (audioSource){
				audioSource.Play ();
			}
		}
	}
}
