/*
 * Lets a SceneMarker convert implicitly to its own Transform wherever one is expected.
 */
using UnityEngine;

public class SceneMarker : MonoBehaviour
{
    public static implicit operator Transform(SceneMarker b)
    {
        return b.transform;
    }
}
