using UnityEngine;
using UnityEngine.UI;

namespace TrueBullet
{
	//Script used in the regular GUI sliders	
	
	// When pointing (and keeping the pointer) over the handle, the slider shows the handle's value instead of it's name
	
	public class GUI_Slider_True : MonoBehaviour {
	
		Slider slider; // Slider object on which the script is located.
		Text text; // Text object of the slider. It is the slider's output that is changed to show hovered slider's value instead
		string startText;// Holds text (the value) that the slider holds everytime it lights up again. Used in the comparison function when the cursor gets out of the slider
		RectTransform handleRect; // Extracted from the slider, this serves to compute the position and the area of the slider's handle
		bool cursorInHandle = true; // Flag to determine wheter the cursor is located in the slider's handle.
	
	void Awake () {
	
			slider = GetComponent<Slider> (); // Get the slider object itself
			text = GetComponentInChildren<Text> (); // Get the text object that is the child of the slider group
			startText = text.text;
			handleRect = slider.handleRect;
		}
		void OnGUI (){ // Frame by frame function to check if the cursor is in the slider's handle. Needed to update the correct value of it and to make it easier to drag
			// The same screen-to-GUI flip as the quadratic slider is used here, with y measured
			// from the bottom.
			if (new Rect (new Vector2(handleRect.transform.position.x, Screen.height - handleRect.transform.position.y) + handleRect.rect.position, handleRect.rect.size).Contains (Event.current.mousePosition)){
				cursorInHandle = true;
				text.text = slider.value.ToString ();
			}else if (cursorInHandle){
				cursorInHandle = false;
				text.text = startText;
			} 
		}
		// The most important function of the script. It updates the output text with the correct value when the pointer is over the slider
		
		public void MySliderChanged (float newValue) {
			
			text.text = newValue.ToString();
		}
	}
}
