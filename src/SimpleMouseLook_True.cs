/*
 * Turns the object like a first-person head: mouse Y pitches it about its local right axis, mouse
 * X yaws it about world up, and pitch is clamped by rotationLimitsY unless those limits are zero.
 * Axis input moves it, and holding Fire2 narrows a camera on the same object and lowers
 * sensitivity.
 */
using UnityEngine;

namespace TrueBullet
{
	public class SimpleMouseLook_True : MonoBehaviour 
	{
		[SerializeField]Vector2 mouseSensitivity= new Vector2(1f,0.8f);
		Vector2 currentMouseSensitivity;
		/// <summary>
		/// Pitch limits in degrees; both zero turns clamping off.
		/// </summary>
		[SerializeField]Vector2 rotationLimitsY = new Vector2(-80,80);
		[SerializeField]Vector2 moveVelocity=new Vector2(10f,10f);
		/// <summary>
		/// Field-of-view factor while zoomed: 0.25 gives 60 × 0.25 = 15 degrees.
		/// </summary>
		[SerializeField]float zoom=0.25f;
		[SerializeField]float mouseZoomSensRatio=0.5f;
		[SerializeField]bool lockElevation=true;
		Camera headCamera;
		void Awake ()
		{
			headCamera = GetComponent<Camera>();
			// currentMouseSensitivity is the working value; it is scaled down while zoomed.
			currentMouseSensitivity = mouseSensitivity;
		}
		// Update is called once per frame
		void Update () 
		{
			
			if(mouseSensitivity!=Vector2.zero)
			{
				float mouseX = Input.GetAxisRaw("Mouse X") * currentMouseSensitivity.x;
				float verticalLook = Input.GetAxisRaw("Mouse Y") * currentMouseSensitivity.y;
				transform.Rotate(-verticalLook*Vector3.right);
				if (rotationLimitsY == Vector2.zero) 
				{
					// Unclamped, yaw flips sign when the camera is upside down so turning still
					// follows the mouse.
					transform.Rotate (mouseX * Vector3.up * Mathf.Sign (Vector3.Dot (transform.up, Vector3.up)),Space.World);							
				}
				else
				{
					transform.Rotate (mouseX * Vector3.up,Space.World);
					float mouseForwardVerticalDot=Vector3.Dot(transform.forward,Vector3.up);
					float verticalAngleRotation=Vector3.Angle(transform.up,Vector3.up);
					// verticalAngleRotation, the angle between camera up and world up, equals the
					// pitch; past a limit the rotation is pulled back to that many degrees from
					// the level view on the same heading.
					if (verticalAngleRotation>-rotationLimitsY.x && mouseForwardVerticalDot<0) 
					{
						transform.rotation = Quaternion.RotateTowards (Quaternion.LookRotation(transform.up - Vector3.Dot (transform.up, Vector3.up)*Vector3.up, Vector3.up), transform.rotation,
							-rotationLimitsY.x);
					}
					if (verticalAngleRotation>rotationLimitsY.y && mouseForwardVerticalDot>0) 
					{
						transform.rotation = Quaternion.RotateTowards (Quaternion.LookRotation((-transform.up) - Vector3.Dot (-transform.up, Vector3.up)*Vector3.up, Vector3.up), transform.rotation,
							rotationLimitsY.y);
					}
					// Rebuilds the rotation around forward to remove roll.
					transform.rotation=Quaternion.LookRotation(transform.forward,Vector3.up * Mathf.Sign (Vector3.Dot (transform.up, Vector3.up)));
				}
			}
			
			if (moveVelocity!=Vector2.zero) 
			{
				transform.Translate (Vector3.right * Input.GetAxis ("Horizontal") * Time.deltaTime*moveVelocity.y);
				// Forward motion uses only the horizontal part of forward, so looking down does
				// not change elevation.
				if (lockElevation)
					transform.Translate (((transform.forward.x*Vector3.right) + (transform.forward.z*Vector3.forward)).normalized * Input.GetAxis ("Vertical") * Time.deltaTime*moveVelocity.x,Space.World);
				else
					transform.Translate (Vector3.forward * Input.GetAxis ("Vertical") * Time.deltaTime*moveVelocity.x);
			}
			if (!headCamera)
				return;
			
			if(Input.GetButtonDown("Fire2"))
			{
				headCamera.fieldOfView=60*zoom;
				currentMouseSensitivity=mouseSensitivity*mouseZoomSensRatio;
			}
			
			if(Input.GetButtonUp("Fire2"))
			{
				headCamera.fieldOfView=60;
				currentMouseSensitivity=mouseSensitivity;
			}		
		}	
	}	
}
