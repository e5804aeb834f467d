/*
 * Holds a drag curve and multiplier; Gun_True finds it on the gun and gives it to each bullet.
 */
using UnityEngine;
using System;

namespace TrueBullet
{
	public class VelocityDependentCd_True : MonoBehaviour 
	{
		[Range(0.5f,2)]
		public float CdMultiplier=1;
		public AnimationCurve CdCurve=new AnimationCurve(new Keyframe(0,0.2f),new Keyframe(0.9f,0.2f), 
		                                                 new Keyframe(1.1f,0.4f), new Keyframe(3f,0.3f));
	}
}
