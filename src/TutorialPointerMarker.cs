using UnityEngine;

/// <summary>
/// A simple <c>MonoBehaviour</c> used by <c>TutorialPointer</c> to move to its position
/// and give it a direction.
/// </summary>
/// <seealso cref="TutorialPointer.SetToMarker(TutorialPointerMarker)"/>
public class TutorialPointerMarker : MonoBehaviour
{
    /// <summary>
    /// Which direction will the <c>TutorialPointer</c> face through this marker's position.
    /// </summary>
    public TutorialPointer.States PointerState;
}
