using UnityEngine;

namespace TrueBullet
{
	// Hit plane behaviour
	
	//Script that serves the invisible cage upon which bullets hit and mark their impact position
	
	public class HitPlane_True : MonoBehaviour {
		
		public Transform followTransform; // Follow which transform (automatically selects own parent if not specified by the user)
		
		[SerializeField]
		float distanceBehind = 1f; // How much further back from the target should the plane show the impact mark
		[SerializeField]
		float sizeOfPlane = 4f; // The scale factor of the plane 
		[SerializeField]
		float fadeSpeed = .5f; // To fade away the impact mark (it is thiner than the plane itself)
		[SerializeField]
		float markSize = .02f; // Size of the impact mark in relation to the plane size
		
		Transform bulletMark; // Mark made by the bullet
		Material bulletMarkMaterial; // The marks material (needed to change alpha to fade out)
		Color bulletMarkColor; // Color of the mark (same as original, needed since fade out reduces the alpha iteratively
		Vector3 bulletMarkScale;
		
		float firingDistance; // Distance from where the shot was fired. The further away the shot was fired, the further back from the invisible plane the impact mark will be spawned to compensate for the change in perspective
		float inverseStdFieldOfView; // Reciprocal of the field of view when the plane was awaken. To compensate on the impact mark size in relation to the plane's size (in case that the player changes the FOV)
		
		void Awake () {
			
			// Change local scale to actual desired scale and unparent all parents local scales for easier scale management and to be robust to scaling of the object
			
			Vector3 scale = new Vector3 (1 / transform.lossyScale.x, 1/transform.lossyScale.y, 0.1f/transform.lossyScale.z);
			transform.localScale = scale * sizeOfPlane;
			scale.x = 1 / transform.localScale.x;
			scale.y = 1 / transform.localScale.y;
			scale.z = 1 / transform.localScale.z;
			if (transform.parent){
				Transform parent = transform;
				// The assignment inside the condition walks up to the root, removing every
				// ancestor's scale from the mark.
				while (parent = parent.parent){
					scale.x *= 1 / parent.localScale.x;
					scale.y *= 1 / parent.localScale.y;
					scale.z *= 1 / parent.localScale.z;
				}
			}
			
			// The mark must be the first child of the plane.
			bulletMark = transform.GetChild (0);
			
			bulletMark.localScale = scale * markSize;
			bulletMark.gameObject.SetActive (true);
			bulletMarkMaterial = bulletMark.gameObject.GetComponent<Renderer>().material;
			// The full-alpha colour is saved so each hit can reset the fade.
			bulletMarkColor = bulletMarkMaterial.GetColor ("_Color");	// Needed for debuffing that we do false the change of alpha
			bulletMarkScale = bulletMark.localScale;
			if (Camera.main){ // If we dont have a camera, deactivate the script
				// The reciprocal is stored so that the FOV ratio in Update is a multiplication.
				// For example, 60 then 30 gives 0.5.
				inverseStdFieldOfView = 1 / Camera.main.fieldOfView;
			}else{
				gameObject.SetActive (false);
				return;
			}
		}
		void Start () {
			if (transform.parent && !followTransform){ // If there is no follow transform but a parent the this is our target
				followTransform = transform.parent;
			}else if (!followTransform){ // These are mandatory things
				Debug.LogWarning ("Assign followTransform on " + name + "\n");
			}
		}
		void Update () {	//Frame by frame update
			if (!followTransform){
				return;
			}
			Color colorDebuff = Color.black;
			// The camera is read every frame, because the main camera changes when the bullet or
			// world camera is switched.
			Camera camera = Camera.main;
			
			// Simply update mark and impact positions according to the camera's position
			
			Vector3 positionRelativeToCamera = followTransform.position - Camera.main.transform.position;
			transform.position = followTransform.position + positionRelativeToCamera.normalized * distanceBehind;
			// The plane faces along the camera ray, so marks are seen head-on.
			transform.rotation = Quaternion.LookRotation (positionRelativeToCamera, followTransform.root.up);
			
			// Simple formaula to compensate for FOV (the plane itself has a negleecible width)
			
			bulletMark.localScale = bulletMarkScale * firingDistance* camera.fieldOfView * inverseStdFieldOfView;
			// Alpha is reduced by fadeSpeed per second. Material colours clamp, so the mark stays
			// hidden once faded.
			colorDebuff.a =  fadeSpeed * Time.deltaTime;
			bulletMarkMaterial.SetColor ("_Color", bulletMarkMaterial.GetColor ("_Color") - colorDebuff); // Slowly fade out the mark
		}
		void ReceiveBulletHit (BulletInfo_True bulletInfo){ // Bullt has hit, mark impact position
			bulletMark.position = bulletInfo.bulletRaycastHit.point;
			bulletMarkMaterial.SetColor("_Color", bulletMarkColor); // Restore alpha after hit
			firingDistance = (Camera.main.transform.position - transform.position).magnitude;
		}
	}
}
