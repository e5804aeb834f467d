/*
 * Holds spin drift parameters; Gun_True finds it by GetComponent on the gun.
 */
using UnityEngine;

namespace TrueBullet
{
	public class SpinDrift_True : MonoBehaviour 
	{
		public float dM_dAlpha=0.005f, dCd_dAlphaSquared=0.02f, riflePitch_in_calibers=30;
	}
}
