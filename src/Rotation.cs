/*
 * Adds fixed Euler increments to the local rotation on a repeating timer while enabled; clickOn
 * and clickOff start and stop that timer directly.
 */
using UnityEngine;
public class Rotation : MonoBehaviour
{
    public float xRotation;
    public float yRotation;
    public float zRotation;

    void OnEnable()
    {
        InvokeRepeating("rotate", 0f, 0.0167f);
    }
    void OnDisable ()
    {
        CancelInvoke();
    }
    public void clickOn ()
    {
        InvokeRepeating("rotate", 0f, 0.0167f);
    }
    public void clickOff ()
    {
        CancelInvoke();
    }

    void rotate()
    {
        transform.localEulerAngles += new Vector3(xRotation, yRotation, zRotation);
    }
}
