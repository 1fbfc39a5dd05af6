/*
 * Builds and updates the destructible visual of a tower. BuildTowerView instantiates the player's
 * or the enemy's DestructableTowerLayer prefab plus an optional VFX overlay, and the other methods
 * forward health updates and hit flashes to them. BuildTowerView must run first; until then both
 * views are null and the other calls do nothing.
 */
using UnityEngine;
using Zeus.Simulation;
using Zeus.Particles;
using Zeus.Gameplay;

namespace Zeus
{
    public class DestructableTowerView : SimEmitterView
    {
        public enum UpdateHealthOptions
        {
            UpdateView, UpdateVfx, UpdateBoth
        }

        [Header("Destructable View")]
        [SerializeField]
        private DestructableTowerLayer blueDestructableTowerPrefab;
        [SerializeField]
        private DestructableTowerLayer redDestructableTowerPrefab;
        [SerializeField]
        private DestructableTowerLayer vfxOverlayPrefab;

        [Space(10)]
        protected DestructableTowerLayer destructableTowerView = null;
        private DestructableTowerLayer vfxOverlayView = null;

        private bool isOwnedByPlayer;

        public void BuildTowerView(bool isTowerOwnedByPlayer, Material addSpriteMaterial)
        {
            this.isOwnedByPlayer = isTowerOwnedByPlayer;
            // The sorting order comes from the tower's height on the map, and the overlay uses one
            // higher so it draws above the tower.
            var sortOrder = MapHelper.GetSortOrderForHeight(this.transform.position.y);

            // Towers owned by the player use the blue prefab, and all others use the red one.
            DestructableTowerLayer towerLayer = isTowerOwnedByPlayer ? blueDestructableTowerPrefab : redDestructableTowerPrefab;
            if (towerLayer != null)
            {
                this.destructableTowerView = GameObject.Instantiate(towerLayer);
                this.destructableTowerView.transform.SetParent(transform);
                this.destructableTowerView.transform.localScale = Vector3.one;
                this.destructableTowerView.transform.localPosition = this.destructableTowerView.TowerOffset;
                this.destructableTowerView.Setup(sortOrder, addSpriteMaterial);
            }

            if (this.vfxOverlayPrefab != null)
            {
                this.vfxOverlayView = GameObject.Instantiate(vfxOverlayPrefab);
                // The overlay is parented under the built tower view and placed at its own
                // TowerOffset within it.
                this.vfxOverlayView.transform.SetParent(this.destructableTowerView.transform);
                this.vfxOverlayView.transform.localScale = Vector3.one;
                this.vfxOverlayView.transform.localPosition = this.vfxOverlayView.TowerOffset;
                this.vfxOverlayView.Setup(sortOrder + 1, addSpriteMaterial);
            }
        }

        public void UpdateViewBasedOnHealth(float healthRatio, UpdateHealthOptions options)
        {
            if (this.destructableTowerView != null)
            {
                // The options select which of the two views receives the ratio, and UpdateBoth
                // sends it to both.
                if (options == UpdateHealthOptions.UpdateView || options == UpdateHealthOptions.UpdateBoth)
                {
                    this.destructableTowerView.UpdateViewBasedOnHealth(healthRatio);
                }
            }

            if (this.vfxOverlayView != null)
            {
                if (options == UpdateHealthOptions.UpdateVfx || options == UpdateHealthOptions.UpdateBoth)
                {
                    this.vfxOverlayView.UpdateViewBasedOnHealth(healthRatio);
                }
            }
        }

        public virtual void Hit()
        {
            if (this.destructableTowerView != null)
            {
                // Only the tower view flashes, not the overlay; BLUE_HIT_FLASH is passed as the
                // player colour and RED_HIT_FLASH as the enemy colour.
                this.destructableTowerView.Hit(isOwnedByPlayer, BLUE_HIT_FLASH, RED_HIT_FLASH);
            }
        }
    }
}
