using UnityEngine;
namespace TrueBullet
{
	public class GoodRicochets_True : MonoBehaviour
	{
		[SerializeField]
		[Range(0f, 1f)]
		private float flattenRicochet = 0.5f;

	  //Inputs: vA1 = penetrator velocity before impact, mA = mass of penetrator, e = restitution coefficient
	  public Vector3 GetRicochetVector (Vector3 vA1, float mA, RaycastHit bulletHit, float e)
	  {
	    Vector3 Vreverse = 2f * Vector3.Dot(-vA1, bulletHit.normal) * bulletHit.normal + vA1; //Reverse of the bullet striking trajectory (Incident Vector)  
	    //Lerp() interpolates linearly between Vreverse and Vreverse flattened onto the hit plane.
	    Vector3 Vreverse_Hat = Vreverse.normalized;
	    Vector3 tangent = Vector3.Cross(Vector3.Cross(bulletHit.normal, vA1), bulletHit.normal).normalized;

		  float m2;
	    if (bulletHit.rigidbody) {
	      vA1 -= bulletHit.rigidbody.velocity; //velocity of the bullet in the body frame before the collision.
	      m2 = bulletHit.rigidbody.mass; //mass of the body
	      // Reduced-mass factor (mA+m2)/(mA*m2) used in the impulse balance.
	      float coeff = (mA + m2) / mA / m2;
	      Vector3 w2 = bulletHit.rigidbody.angularVelocity; //angular velocity of the body before the collision
	      Vector3 rcm2 = bulletHit.point - bulletHit.rigidbody.worldCenterOfMass; //r vector pointing to bullet hit point from center of mass of the body in global frame
	      float xy, xz, yz;
	      xy = rcm2.x * rcm2.y; xz = rcm2.x * rcm2.z; yz = rcm2.y * rcm2.z;
	      Vector3 I2diag = bulletHit.rigidbody.inertiaTensor; //Principle inertias of the body
	      Vector3 ux, uy, uz; //Unit vectors defining the local frame of the body in the global inertial frame
	      ux = bulletHit.transform.right; uy = bulletHit.transform.up; uz = bulletHit.transform.forward; //these are unit vectors in the global frame so positive
	      //Create the Inertia matrix of rigidbody in the global frame (I2):
	      Vector3 I2 = new Vector3(); 
	      // Rough world-space diagonal of the inertia tensor: the absolute value of each axis
	      // component weights the principal inertias, and cross terms are left out.
	      I2.x = Mathf.Abs(ux.x) * I2diag.x + Mathf.Abs(uy.x) * I2diag.y + Mathf.Abs(uz.x) * I2diag.z;
	      I2.y = Mathf.Abs(ux.y) * I2diag.x + Mathf.Abs(uy.y) * I2diag.y + Mathf.Abs(uz.y) * I2diag.z;
	      I2.z = Mathf.Abs(ux.z) * I2diag.x + Mathf.Abs(uy.z) * I2diag.y + Mathf.Abs(uz.z) * I2diag.z;
	      Vector3 I2minorDiag = coeff * I2 + rcm2.sqrMagnitude * Vector3.one - Vector3.Scale(rcm2, rcm2); //Minor part of the diagonal once the identity matrix is mult by the radius vector. 
	                                                                                                 //Excludes the rr^T part
	      //Create the new C vector: This is a rearranged term to save computation power
	      Vector3 vector1 = Vector3.Cross(mA * rcm2, vA1) + Vector3.Scale(I2, w2);
	      // Rotation from the incoming velocity to the way out, blended between a mirror bounce
	      // and one sliding along the surface by flattenRicochet.
	      Quaternion tgrotation = Quaternion.FromToRotation(vA1, Vector3.Lerp(Vreverse_Hat, Vector3.Dot(Vreverse_Hat, tangent) * tangent, flattenRicochet));
	      Vector3 vector2 = coeff * vector1 - Vector3.Cross(rcm2, e * (tgrotation * (vA1 - Vector3.Cross(w2, rcm2)))) + (mA / m2) * Vector3.Cross(vA1, rcm2);
	      //Calculate the angular velocity of the body after the collision: 
	      Vector3 w2B = Vector3.one;
	      // Determinant of the 3x3 system solved in closed form for the body's new spin; it may
	      // come out zero.
	      float denominator = 2 * xy * xz * yz + yz * yz * I2minorDiag.x + xz * xz * I2minorDiag.y + xy * xy * I2minorDiag.z - I2minorDiag.x * I2minorDiag.y * I2minorDiag.z;
	      w2B.x = ((yz * yz - I2minorDiag.y * I2minorDiag.z) * vector2.x - (yz * xz + I2minorDiag.z * xy) * vector2.y - 
	               (xy * yz + I2minorDiag.y * xz) * vector2.z)/ denominator;
	      w2B.y = ((xz * xz - I2minorDiag.x * I2minorDiag.z) * vector2.y - (yz * xz + I2minorDiag.z * xy) * vector2.x -
	               (xy * xz + I2minorDiag.x * yz) * vector2.z) / denominator;
	      w2B.z = ((xy * xy - I2minorDiag.x * I2minorDiag.y) * vector2.z - (yz * xy + I2minorDiag.y * xz) * vector2.x -
	               (xy * xz + I2minorDiag.x * yz) * vector2.y) / denominator;
	      //Calculate the velocity of the bullet right after the impact.
	      Vector3 vA2relative = ((e * (tgrotation * (vA1 - Vector3.Cross(w2, rcm2))) + Vector3.Cross(w2B, rcm2) + (mA / m2) * vA1) / (1 + mA / m2));
		    // The result is taken in the body's frame, so the body's velocity is added back to
		    // give a world-space velocity.
		    return vA2relative + bulletHit.rigidbody.velocity;
	    } else {
	      float ricochetScale = vA1.magnitude * e;
	      // Against static colliders the speed is scaled by e, and the direction is the same
	      // mirror-to-slide blend.
	      return Vector3.Lerp(Vreverse_Hat, Vector3.Dot(Vreverse_Hat, tangent) * tangent, flattenRicochet) * ricochetScale;
	    }
	  }
	}
}
