/*
 * Plot view that passes pointer clicks and card drops to subscribers as events tagged with its Id.
 * It advances the simulation obstacle given to Init on every physics step and lets callers switch
 * its required BoxCollider on and off.
 */
using Zeus.Simulation;
using Zeus.Gameplay;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zeus {

    /// <summary>
    /// Plot view: keeps its depth in line with its height, updates the
    /// associated obstacle and reports clicks and card drags onto the plot.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class SimPlotView : MonoBehaviour, IPointerClickHandler, ICardDragReciever {

        #region Instance
        public int Id { get; set; }
        public void Init(SimObstacleLite obstacle)
        {
            this.obstacle = obstacle;
        }
        #endregion //Instance

        #region Selection Behavior
        public event System.Action<int> onSelected;
        #endregion //Selection Behavior

        #region Drag Behavior
        public event System.Action<int,int> onDraggedOnto;
        #endregion //Drag Behavior

        BoxCollider collider;

        private SimObstacleLite obstacle;

        void Start()
        {
            collider = GetComponent<BoxCollider>();
        }
        
        void FixedUpdate()
        {
            Vector3 position = transform.position;
            // Copying y into z on each step keeps draw depth tied to vertical position.
            position.z = position.y;
            transform.position = position;

            // The obstacle is used without a null check, so Init must have run before the first
            // physics step.
            obstacle.Update();
        }

        // Input
        public void OnPointerClick(PointerEventData eventData)
        {
            if (onSelected != null)
                onSelected(Id);
        }

        /// <summary>
        /// Only the plot Id and card id reach listeners; the world position and ability type are
        /// ignored.
        /// </summary>
        public void OnCardDragged(Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType)
        {
            if (onDraggedOnto != null)
                onDraggedOnto(Id, cardId);
        }

        public void EnableCollider()
        {
            // Looks the collider up again if Start has not run yet, so toggling works right after
            // creation.
            if (!collider)
                collider = GetComponent<BoxCollider>();
            collider.enabled = true;
        }
        public void DisableCollider()
        {
            if (!collider)
                collider = GetComponent<BoxCollider>();
            collider.enabled = false;
        }
    }
}
