using UnityEngine;

namespace TrueBullet
{
	// Distribute the hit planes upon a target
	
	public class HitPlaneDistributor_True : MonoBehaviour {


		public Transform hitPlanrPrefab; //Drag the prefab here
	
		void Awake () {	
	
			if (!hitPlanrPrefab){ // Check if prefab is attached
				Debug.LogWarning ("Assign hitPlanePrefab on " + name + "\n");
				return;
			}
			
			// One plane is created per child that existed before the loop. The limit is cached
			// because each clone is added as a new child.
			for (int i = 0, limit = transform.childCount; i < limit; i ++) { // Instantiate the appropriate number of planes and assign them the the correct hit box to follow
				Transform clone = Instantiate (hitPlanrPrefab, Vector3.zero, Quaternion.identity);
				// The clone becomes a child, so child indices below are still the original
				// children.
				clone.parent = transform;
	
				clone.GetComponent<HitPlane_True>().followTransform = transform.GetChild(i);
			}
		}
	}

}
