using UnityEngine;
using UnityEngine.UI;

//----------------
// Class used in the Inspector to represent a progress bar object.
//----------------
public class ProgressBar : MonoBehaviour {

	[Header("ProgressBar()")]
	//---
	// The part that fill up
	//---
	public Image fillingPart;

	//---
	// The text in the middle of the progress bar showing the percentage
	//---
	public Text valueText;

	//---
	// This is used when this progress bar follows a game object (like a heart following his cell, etc.).
	//---
	public Transform FollowTransform { get; set; }

	//---
	// The speed at which the bar will follow the object.
	//---
	public float followFactor = 10f;


	//-------------------------------------
	// Virtual methods to be redefined in child class.
	//-------------------------------------

	//---
	// Default method to set the fill amount. This won't consider multiple fill (a progress bar can have other parts with various colors).
	//---
	public virtual void SetFill(float fillAmount)
	{
		if (fillingPart) {
			fillingPart.fillAmount = fillAmount;
		} else {
			Debug.LogWarning("The progress bar " + name + " is being modified but there is no filling part assigned.");
		}
	}

    public void SetValue(int value)
    {
        if (valueText)
        {
            valueText.text = value.ToString();
        }
    }


	//-------------------------------------
	// Custom methods of this class.
	//-------------------------------------

	//---
	// Follows the given transform.
	//---
	void FixedUpdate()
	{
		if (FollowTransform) {
			// WorldToScreenPoint gives pixel coordinates, which are correct as a position only on
			// a screen-space canvas; it runs every physics step, not every frame.
			transform.position = Camera.main.WorldToScreenPoint(FollowTransform.position);
		}
    }
}
