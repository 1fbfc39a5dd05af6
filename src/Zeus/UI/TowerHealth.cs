/*
 * Shows one tower's health as a progress bar. Assigning TowerView subscribes this object to the
 * view's health-changed and destroyed events. Each health change sets the bar fill to current
 * divided by max, and when the view is destroyed this bar's GameObject is destroyed too.
 * GetScreenPosition gives the screen point where the bar should sit.
 */
using UnityEngine;

namespace Zeus.UI
{
    [RequireComponent(typeof(ProgressBar))]
    public class TowerHealth : MonoBehaviour
    {
        private SimTowerView towerView;
        private ProgressBar healthBar;

        public SimTowerView TowerView
        {
            get { return towerView; }
            set
            {
                towerView = value;
                towerView.onHealthChanged += OnHealthChanged;
                towerView.onViewDestroyed += OnViewDestroyed;
            }
        }

        void Start()
        {
            healthBar = GetComponent<ProgressBar>();
        }

        public Vector3 GetScreenPosition()
        {
            Vector3 position = Vector3.zero;
            // Uses the view's locator if one is set; otherwise it uses a point half a unit above
            // the tower's origin.
            if (towerView.healthBarLocator)
            {
                position = towerView.healthBarLocator.position;
            }
            else
            {
                position = towerView.transform.position;
                position.y += 0.5f;
            }

            return Camera.main.WorldToScreenPoint(position);
        }

        void OnHealthChanged(int currentHealth, int maxHeath)
        {
            // A zero max is skipped to avoid dividing by zero. healthBar stays null until Start
            // runs. For example, 30 of 120 gives a fill of 0.25.
            if (healthBar && maxHeath != 0)
            {
                healthBar.SetFill((float)currentHealth / (float)maxHeath);
            }
        }

        void OnViewDestroyed()
        {
            // Unity's overloaded bool check is false once this object has been destroyed.
            if (gameObject)
            {
                towerView = null;
                Destroy(gameObject);
            }
        }
    }
}
