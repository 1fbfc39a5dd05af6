/*
 * Shows a failed assertion's message on screen and pauses the editor, through the most recently
 * awakened instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssertManager : MonoBehaviour
{
	public GameObject assertUI;
	public Text assertMessageText;

	private static AssertManager instance;

	void Awake() {
		instance = this;
	}
	
	public static void Assert(bool statement, string message) {
		// Does nothing before any instance wakes or once it is destroyed.
		if (instance && !statement) {
			instance.assertUI.SetActive(true);
			instance.assertMessageText.text = message;
			Debug.Break();
		}
	}
}
