/*
 * Carries a bullet's velocity, mass and raycast hit to the objects that receive ReceiveBulletHit.
 */
using UnityEngine;

namespace TrueBullet{
	public class BulletInfo_True {
		
		public Vector3 bulletVelocity;
		public float bulletMass;
		public RaycastHit bulletRaycastHit;
		
		public BulletInfo_True (Vector3 velocity, float mass, RaycastHit bulletHit){
			
			bulletVelocity = velocity;
			bulletMass = mass;
			bulletRaycastHit = bulletHit;
		}
		
	}
}
