/*
 * Switches the view between the scene's main camera, a camera created here that rides on a fired
 * bullet, and an optional world camera. Awake builds the bullet camera hidden and sets a flag,
 * which stops all switching, if the gun, world camera, main camera or its listener is missing.
 * Update only records C and V presses; FixedUpdate acts on them once, then clears them.
 */
using UnityEngine;

namespace TrueBullet{
	public class BulletCamera_True : MonoBehaviour {
		Gun_True gunScript;
		Bullet_True bulletScript;
		Transform bulletTransform, cameraTransform;
		public Transform worldCameraTransform;
		Camera mainCamera;
		AudioListener mainCameraListener;
		int bulletClipSize;
		bool userNeedsToFixStuff;
		public Vector3 cameraPosition = new Vector3 (-0.5f, .5f, -2f);
		bool C_Pressed, V_Pressed;
		void Awake () {
			if (!(gunScript = GetComponent<Gun_True>())){
				userNeedsToFixStuff = true;
			}else{
				bulletClipSize = gunScript.bulletClipSize;
			}
			
			cameraTransform = new GameObject ("BulletCamera", typeof(Camera)).transform;
			cameraTransform.parent = transform;
			cameraTransform.tag = "MainCamera";
			cameraTransform.gameObject.SetActive (false);
			if (worldCameraTransform){
				worldCameraTransform.tag = "MainCamera";
				worldCameraTransform.gameObject.SetActive (false);
				// Both cameras tagged MainCamera are already inactive here, so Camera.main
				// resolves to the scene's own enabled camera.
				if (!(mainCamera = Camera.main) || !(mainCameraListener = mainCamera.GetComponent<AudioListener> ())){
					userNeedsToFixStuff = true;
				}
			}else{
				userNeedsToFixStuff = true;
			}
			if (userNeedsToFixStuff){
				Debug.LogWarning ("BulletCamera script on " + name + " failed to initiate\n");
			}
			
		}
		
		void Update () {
			if (Input.GetKeyDown (KeyCode.C)){
				C_Pressed = true;
			}
			if (Input.GetKeyDown (KeyCode.V)){
				V_Pressed = true;
			}
		}
		
		void FixedUpdate () {
			if (userNeedsToFixStuff){
				return;
			}
			// A followed bullet that raises repoolWarning sends the camera back to the gun.
			if (bulletTransform && bulletScript.repoolWarning){
				cameraTransform.parent = transform;
				cameraTransform.localPosition = Vector3.zero;
				cameraTransform.gameObject.SetActive  (false);
				mainCamera.enabled = true;
				bulletTransform = null;
			}
			if (C_Pressed){
				if (worldCameraTransform && worldCameraTransform.gameObject.activeInHierarchy){
					worldCameraTransform.gameObject.SetActive (false);
					mainCamera.enabled = true;
					mainCameraListener.enabled = true;
				}else if  (bulletTransform){
					cameraTransform.parent = transform;
					cameraTransform.localPosition = Vector3.zero;
					cameraTransform.gameObject.SetActive  (false);
					mainCamera.enabled = true;
					bulletTransform = null;
				}else if (gunScript.bullets[(gunScript.bulletsCounter+1) % bulletClipSize].gameObject.activeSelf){
					bulletTransform = gunScript.bullets[(gunScript.bulletsCounter+1) % bulletClipSize];
					bulletScript = bulletTransform.GetComponent < Bullet_True>();
					cameraTransform.parent = bulletTransform;
					Vector3 position = cameraPosition;
					// Dividing by the bullet's scale keeps the offset in world units: at scale
					// 0.1, z -2 becomes -20 local, still 2 units behind.
					position.x /= bulletTransform.lossyScale.x;
					position.y /= bulletTransform.lossyScale.y;
					position.z /= bulletTransform.lossyScale.z;
					cameraTransform.localPosition = position;
					cameraTransform.localRotation = Quaternion.identity;
					cameraTransform.gameObject.SetActive(true);
					mainCamera.enabled = false;
				}
			}else if (V_Pressed && worldCameraTransform){
				if (!worldCameraTransform.gameObject.activeInHierarchy){
					cameraTransform.parent = transform;
					cameraTransform.localPosition = Vector3.zero;
					cameraTransform.gameObject.SetActive  (false);
					mainCamera.enabled = false;
					mainCameraListener.enabled = false;
					bulletTransform = null;
					worldCameraTransform.gameObject.SetActive (true);
				}else{
					mainCamera.enabled = true;
					mainCameraListener.enabled = true;
					worldCameraTransform.gameObject.SetActive (false);
				}
			}
			// Clearing here keeps one key press from acting on later physics steps.
			C_Pressed = false;
			V_Pressed = false;
		}
	}
}
