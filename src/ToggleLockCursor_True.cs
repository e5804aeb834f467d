using UnityEngine;

namespace TrueBullet
{
	/// <summary>
	/// N toggles slow motion and L toggles cursor lock.
	/// </summary>
	public class ToggleLockCursor_True : MonoBehaviour 
	{
		bool slomo, cursorLocked;
		public float slomoOnKeyN=0.3f;
		void Awake()
		{
			// cursorLocked starts false, so the cursor stays unlocked until L is pressed.
			if (cursorLocked) 
			{
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
		}
		// Update is called once per frame
		void Update () 
		{
			if(Input.GetKeyDown(KeyCode.N))
			{
				if(!slomo)  // toggle n for slomo
				{
					// Scales all game time, physics included; a second N press restores 1.
					Time.timeScale=slomoOnKeyN;
					slomo=true;
				}
				else
				{
					Time.timeScale=1;
					slomo=false;
				}
			}
			if(Input.GetKeyDown(KeyCode.L))  // toggle L for cursor lock
			{
				if(!cursorLocked)
				{
					Debug.Log("Cursor locked");
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
					cursorLocked=true;
				}
				else
				{
					Debug.Log("Cursor unlocked");
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
					cursorLocked=false;
				}
			}		
		}	
	}
}
