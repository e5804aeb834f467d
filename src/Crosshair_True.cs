/*
 * Draws the crosshair texture in the centre of the screen with IMGUI while the camera on this
 * object is active.
 */
using UnityEngine;
namespace TrueBullet
{
	public class Crosshair_True : MonoBehaviour
	{
		private Camera crosshairCamera;
		public Texture crosshair;

		[SerializeField]
		private int crosshairSize = 30;

		void Awake()
		{
			if (!(crosshairCamera = transform.GetComponent<Camera> ())) {
				Debug.LogWarning ("The Crosshair script is likely meant to be used on a transform with a camera component.\n" + name + " has no camera component.\n");
			}
			if (!crosshair) {
				Debug.LogWarning ("Assign a gunCrosshair texture in the inspector of " + name + ".\n");
			}
		}

		void OnGUI()
		{
			if (crosshair && crosshairCamera && crosshairCamera.isActiveAndEnabled) {
				// A 30-pixel crosshair on a 1920×1080 screen starts at (945, 525).
				GUI.DrawTexture (new Rect ((Screen.width - crosshairSize) * 0.5f, (Screen.height - crosshairSize) * 0.5f, crosshairSize, crosshairSize), crosshair, ScaleMode.ScaleToFit);
			}
		}
	}
}
