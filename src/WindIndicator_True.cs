/*
 * Shows optional wind and north arrows as children of this object. Awake creates them at offsets
 * divided by the object's lossy scale, and each Update scales the wind arrow with the square root
 * of the wind speed and turns both arrows to Environment_True's wind and north directions, with up
 * opposite to gravity.
 */
using UnityEngine;

namespace TrueBullet
{
	public class WindIndicator_True : MonoBehaviour 
	{
		public Vector3 windArrowPosition= new Vector3(0,-0.17f,0.4f), northArrowPosition= new Vector3(0,-0.17f,0.4f);
		public float windArrowScale = 0.01f, northArrowScale=0.04f;
		public bool showWind=true, showNorth;
		public Transform windArrowPrefab, northArrowPrefab;
		Transform windArrow, northArrow;
		Vector3 lossyScale;
		void Awake()
		{
			// Reciprocal of the world scale, used to cancel it in the arrows' local scale.
			lossyScale=new Vector3(1/transform.lossyScale.x, 1/transform.lossyScale.y, 1/transform.lossyScale.z);
			if (!windArrowPrefab && showWind) 
			{
				Debug.LogWarning ("No windArrowPrefab assigned on " + this.name + "\n");
			} 
			else if (showWind)
			{
				windArrow = Instantiate (windArrowPrefab);
				windArrow.parent = transform;
				windArrow.localPosition = new Vector3 (windArrowPosition.x/transform.lossyScale.x, windArrowPosition.y/transform.lossyScale.y, windArrowPosition.z/transform.lossyScale.z);
			}
			if (!northArrowPrefab && showNorth) 
			{
				Debug.LogWarning ("No northArrowPrefab assigned on " + this.name + "\n");
			} 
			else if (showNorth && northArrowPrefab) 
			{
				northArrow = Instantiate (northArrowPrefab);
				northArrow.parent = transform;
				northArrow.localPosition = new Vector3 (northArrowPosition.x / transform.lossyScale.x, northArrowPosition.y / transform.lossyScale.y, northArrowPosition.z / transform.lossyScale.z);
				northArrow.localScale = lossyScale * northArrowScale;
			}
		}
		void Update () 
		{
			if (windArrow) 
			{
				// The square root keeps strong wind readable: at 4 the factor is 2, at 16 it is 4.
				windArrow.localScale = lossyScale * windArrowScale * Mathf.Sqrt (Environment_True.windVelocity_s.magnitude);
				// LookRotation needs a nonzero direction, so in calm air the arrow keeps its last
				// heading.
				if (Environment_True.windVelocity_s != Vector3.zero) 
				{
					windArrow.rotation = Quaternion.LookRotation (Environment_True.windVelocity_s, -Environment_True.gravity_s);
				}
			}
			if (northArrow) 
			{
				northArrow.rotation=Quaternion.LookRotation(Environment_True.north_Hat_s, -Environment_True.gravity_s);
			}
		}
	}
}
