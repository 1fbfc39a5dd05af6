// Stand-in for UnityEngine.EventSystems (Unity UI): the event system, pointer data and handler interfaces.
// Nothing renders here, so there are no raycasters and a raycast hits nothing.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

    public class PointerEventData
    {
        public Camera pressEventCamera { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector3 worldPosition;
    }

    public interface IInitializePotentialDragHandler { }

    public interface IBeginDragHandler { }

    public interface IDragHandler { }

    public interface IEndDragHandler { }

    public interface IPointerClickHandler { }

    public interface IPointerDownHandler { }
}
