/*
 * Obstacle tower view that stores the data, simulation obstacle and level passed to Init and
 * advances that obstacle on each physics step, so Init must run before the first FixedUpdate. It
 * also reports health as a fraction of the level's maximum hitpoints and outlines Size in the
 * editor.
 */
using Zeus.Gameplay;
using Zeus.Simulation;
using UnityEngine;

namespace Zeus {
	public class SimObstacleView: DestructableTowerView {
	    public Transform HealthBarLocator;

        private SimObstacleLite  obstacle;
        private ObstacleData data;
        private int level;

	    public Vector3 Size { get; set; }

		public void Init( ObstacleData data, SimObstacleLite obstacle, int level)
		{
		    this.data = data;
		    this.obstacle = obstacle;
            this.level = level;
		}

        void OnDrawGizmos() {
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube( transform.position, Size );
		}

		/// <summary>
		/// Example: health 30 against 120 hitpoints gives 0.25. The method returns 0 when the level
		/// has neither kind of hitpoints data.
		/// </summary>
		public virtual float UpdateHealth(int health)
	    {
	        int maxHealth = 0;
            if (data[level].HitpointsData != null)
	            maxHealth = data[level].HitpointsData.Hitpoints;
            else if (data[level].HitpointsDecayingData != null)
                maxHealth = data[level].HitpointsDecayingData.Hitpoints;
            else
                return 0;

	        return (float)health / (float)maxHealth;
	    }

        void FixedUpdate()
        {
            obstacle.Update();
        }
	}
}
