using UnityEngine;
using UnityEngine.UI;

namespace TrueBullet
{
	//Main GUI script
	
	// It lets you change your gun's parameteres in runtime by sliders.
	//
	//It also has the most important buttons for the demo (reloading/firing modes).
	
	public class GUI_Panel_True : MonoBehaviour {
	
		[HideInInspector]
		public Gun_True gunScript; // The gun script that accompanies the model of the gun
		public Transform Gun; // Drag here the gun model that you are using
	
		private Slider[] sliders; // Array with all the sliders in the GUI
	
	
		void Start () {
	
			// Slider order follows the child hierarchy order, so indices 0 to 9 below depend on
			// the order of the sliders in the panel.
			sliders = GetComponentsInChildren<Slider>(); // Get all the sliders
	
			// The assignment inside the condition fills gunScript. On any failure the sliders keep
			// their prefab values and the handlers below that check gunScript do nothing.
			if (!Gun || !(gunScript = Gun.GetComponent<Gun_True> ()) || !Gun.gameObject.activeInHierarchy) { // Check that we have an appropriate gun
				Debug.LogWarning	("The slider GUI does not work unless you assign, in the panel, an active transform with a Gun script on it\n");
				return;
			}
			
			// Set the values in the environmental sliders according to what they currently are, if not they are set to zero on the prefab
			
			sliders [0].value = Environment_True.windEast_s;						
			sliders [1].value = Environment_True.windNorth_s;
			
			// Set the values in the gun sliders according to what they currently are, if not they are set to zero on the prefab
			
			sliders [2].value = gunScript. fireCycleTime;				
			// Speed, diameter and mass sliders work in square-root space. For example, a bullet
			// speed of 900 sets the slider to 30, and the change handlers square it back.
			sliders [3].value = Mathf.Sqrt (gunScript.bulletSpeed);
			sliders [4].value = gunScript.Cd;
			sliders [5].value = Mathf.Sqrt (gunScript. bulletDiameter);
			sliders [6].value = Mathf.Sqrt (gunScript. bulletMass);
			sliders [7].value = Environment_True.latitude_s;
			// The bounce count is shown as a float. Ricochets_Changed truncates it back to an int.
			sliders [8].value = gunScript.ricochetMaxBounces;
			sliders [9].value = gunScript.ricochetSoundVolume;
		}
		
		
		// Pointer entering the GUI panel implies that the cursor is moving through the panel hence set aiming mode (no firing)
		public void PointerEnterPanel () {
			
			if (gunScript){
				gunScript.inhibitFire = true;
			}
		
		}
		
				// Pointer leaving the GUI panel implies that the cursor is not moving through the panel hence reset basic gun mode (fire with click/space)
		public void PointerExitPanel () {
	
			if (gunScript){
				gunScript.inhibitFire = false;
			}
		}
		
		// Environmental settings menu
		
		public void WindEast_Changed (float newValue) {		// Wind + pulling towards the EAST
			Environment_True.windEast_s = newValue;
		}
		public void WindNorth_Changed (float newValue) {		// Wind + pulling towards the NORTH
			Environment_True.windNorth_s = newValue;
		}

		
		// Shooting settings menu
		
		public void Cd_Changed (float newValue) {			// Drag coefficient
		    if (gunScript){
		        gunScript.Cd = newValue;
		    }
	    }
		public void CycleTime_Changed (float newValue) {		// Cycle time of the gun
		    if (gunScript){
		        gunScript.fireCycleTime = newValue;
		    }
		}
		public void BulletSpeed_Changed (float newValue) {	// Muzzle velocity
			// The check reads the current speed, not the new value. A speed set above the square
			// of the slider maximum (for example 40 squared is 1600) is kept, and slider changes
			// are ignored.
			if (gunScript && gunScript.bulletSpeed <= Mathf.Pow(sliders[3].maxValue, 2)){
				gunScript.bulletSpeed = newValue * newValue;
		    }
		}
		public void BulletDiameter_Changed (float newValue) {	// Bullet Diameter
		    if (gunScript){
		        gunScript.bulletDiameter = newValue * newValue;
		    }
	    }
		public void BulletMass_Changed (float newValue) {	// Bullet Mass
		    if (gunScript){
		        gunScript.bulletMass = newValue * newValue;
		    }
		}
		public void Latitude_Changed (float newValue) {	// Latitude (of the gun) slider for Coriolis drift
		    Environment_True.latitude_s = newValue;
		}
		public void Ricochets_Changed (float newValue) {	// Number of possible ricochets
		    if (gunScript){
		        // The cast truncates toward zero, so 2.9 becomes 2 bounces.
		        gunScript.ricochetMaxBounces = (int)newValue;
		    }
		}
		public void RicochetSoundVolume_Changed (float newValue) {	// Ricochets' volume
		    if (gunScript){
		        gunScript.ricochetSoundVolume = newValue;
		    }
		}
		/// <summary>
		/// These toggles flip state rather than set it, so the button and the gun flag can drift
		/// apart if the flag is changed elsewhere.
		/// </summary>
		public void Autoreload_Clicked () {
		    if (gunScript){
		        gunScript.autoReload = !gunScript.autoReload;
		    }
		}		

		public void Autofire_Clicked () {
		    if (gunScript){
		        gunScript.automaticGun = !gunScript.automaticGun;
		    }
		}
	}
}
