using UnityEngine;
using UnityEngine.UI;

namespace TrueBullet
{
	//Script used in the quadratic GUI sliders
	
	// It sets the text correct according to squaring of the output.
	
	public class GUI_SliderQuadratic_True : MonoBehaviour {
	
		Slider slider; // Slider object on which the script is located. It holds both the quadratic slider and the square root output text
		Text text; // Text object of the slider. It is the regular slider's output changed to show the true output (the output of the quadratic slider)
		string startText; // Holds text (the value) that the slider holds everytime it lights up again. Used in the comparison function when the cursor gets out of the slider
		RectTransform handleRect; // Extracted from the slider, this serves to compute the position and the area of the slider's handle
		bool cursorInHandle = true; // Flag to determine wheter the cursor is located in the slider's handle.
	
		void Awake () {
	
			slider = GetComponent<Slider> (); // Get the slider object itself
			text = GetComponentInChildren<Text> (); // Get the text object that is the child of the slider group
			startText = text.text; 
			// startText is captured once here. The label later restores this text, never the
			// latest value.
			handleRect = slider.handleRect;
		}
		void OnGUI (){  // Frame by frame function to check if the cursor is in the slider's handle. Needed to update the correct value of it and to make it easier to drag
			// The handle's world position is flipped into GUI coordinates, where y grows downward,
			// before the hit test against the mouse.
			if (new Rect (new Vector2(handleRect.transform.position.x, Screen.height - handleRect.transform.position.y) + handleRect.rect.position, handleRect.rect.size).Contains (Event.current.mousePosition)){
				cursorInHandle = true;
				// The hover readout shows the squared value. For example, a slider value of 3
				// reads as 9.
				text.text = (slider.value * slider.value).ToString ();
			}else if (cursorInHandle){
				cursorInHandle = false;
				text.text = startText;
			} 
		}
		// The most important function of the script. It squares the slider's output and updates the text shown accordingly
		// This lets us have a linear interpolation between two functions instead of only modifying the way the slider transitions between the 2.
		
		public void MySliderChanged (float newValue) {
			
			// The label shows the true quantity while the slider itself moves linearly in the
			// square root.
			text.text = Mathf.Pow(newValue, 2).ToString();
		}
	}
}
