using UnityEngine;
using UnityEngine.UI;

namespace TrueBullet
{
	// Panel toggle button script
	
	// This script goes on the button that shows the panel if the panel is hidden and vice-versa.
	
	public class GUI_Button_True : MonoBehaviour {
	
		
		public Button otherButton; // The button to be shown when this one get hidden
	
	
		public void MyButtonClicked () {		// Function to be called when the button is clicked
	
			// Hiding this button before showing the other leaves exactly one of the pair visible.
			// The button throws if otherButton is unassigned.
			gameObject.SetActive (false);
			otherButton.gameObject.SetActive (true);
	
		}
	
	}

}
