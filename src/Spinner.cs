/*
 * Rotates this UI element about its Z axis by degreesPerSecond, stepped once per physics tick.
 */
using UnityEngine;

public class Spinner : MonoBehaviour {
	
	public float degreesPerSecond;
	
    void FixedUpdate () {
		RectTransform rect = GetComponent<RectTransform>();
		rect.Rotate(new Vector3(0f, 0f, 1f), degreesPerSecond * Time.deltaTime);
	}
}
