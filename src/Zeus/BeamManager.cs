/*
 * Creates and removes particle beams between simulation views, keyed by the id of the unit that
 * fires them. Each Show call first removes any beam for that origin, so an origin holds at most
 * one beam and Dictionary.Add never meets a duplicate key. A drain beam runs between an origin
 * troop and a target troop, tower or obstacle, while a charge beam runs from a tower to a troop.
 * CleanupBeams tears down the beams for every troop, tower and castle id in a ClientState.
 */
using UnityEngine;
using System.Collections.Generic;
using Zeus.Gameplay;
using log4net;

namespace Zeus
{
    class BeamManager : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BeamManager));

        [SerializeField] private GameObject ChargeBeamPrefab;
        [SerializeField] private GameObject DrainBeamPrefab;

        /// <summary>
        /// Maps an origin id to its attractor, whose RootGameObject is the instantiated prefab root
        /// that must be destroyed along with it.
        /// </summary>
        private Dictionary<int, ParticleAttractorLinear> beams = new Dictionary<int, ParticleAttractorLinear>();

        public void ShowDrainBeam(int originId, int targetId, ViewManager viewManager)
        {
            RemoveAndDestroyBeam(originId);

            GameObject beamRoot = GameObject.Instantiate(DrainBeamPrefab);
            ParticleAttractorLinear beam = beamRoot.GetComponentInChildren<ParticleAttractorLinear>();
            if (!beam)
            {
                logger.Error("Could not find particle attractor");
                GameObject.Destroy(beamRoot);
                return;
            }
            beam.RootGameObject = beamRoot;

            var originTroopView = viewManager.GetView<SimTroopView>(originId);
            var targetTroopView = viewManager.GetView<SimTroopView>(targetId);
            var targetTowerView = viewManager.GetView<SimTowerView>(targetId);
            var targetObstacleView = viewManager.GetView<SimObstacleView>(targetId);

            if (originTroopView != null)
            {
                originTroopView.troop.IsAttacking = true;
                originTroopView.Attack(null, "Attack");
                // For a drain, the attractor's target is the origin troop and its origin is the
                // victim's hit position, so particles travel from the victim to the attacker.
                beam.target = originTroopView.transform;
            }

            // Target views are tried as troop, then tower, then obstacle, and the beam root is
            // parented to the chosen hit position so it follows that view.
            if (originTroopView != null && targetTroopView != null)
            {
                beamRoot.transform.SetParent(targetTroopView.HitPosition);
                beam.origin = targetTroopView.HitPosition;

            }
            else if (originTroopView != null && targetTowerView != null)
            {
                beamRoot.transform.SetParent(targetTowerView.HitPosition);
                beam.origin = targetTowerView.HitPosition;
            }
            else if (originTroopView != null && targetObstacleView != null)
            {
                beamRoot.transform.SetParent(targetObstacleView.HitPosition);
                beam.origin = targetObstacleView.HitPosition;
            }
            else
            {
                logger.ErrorFormat("failed to find view to attach");
                GameObject.Destroy(beamRoot);
                return;
            }

            beams.Add(originId, beam);

        }

        public void ShowChargeBeam(int originId, int targetId, ViewManager viewManager)
        {
            RemoveAndDestroyBeam(originId);

            GameObject beamRoot = GameObject.Instantiate(ChargeBeamPrefab);
            ParticleAttractorLinear beam = beamRoot.GetComponentInChildren<ParticleAttractorLinear>();
            beam.RootGameObject = beamRoot;

            var originTowerView = viewManager.GetView<SimTowerView>(originId);
            var targetTroopView = viewManager.GetView<SimTroopView>(targetId);

            if (originTowerView == null || targetTroopView == null)
            {
                logger.ErrorFormat("failed to find view to attach");
                GameObject.Destroy(beamRoot);
                return;
            }
            // The charge beam is not parented to anything and runs from the tower's hit position
            // to the troop's.
            beam.target = targetTroopView.HitPosition;
            beam.origin = originTowerView.HitPosition;

            beams.Add(originId, beam);
        }

        public void RemoveAndDestroyBeam(int originId)
        {
            if (beams.ContainsKey(originId))
            {
                var beam = beams[originId];

                // Particle systems are stopped before the entry is removed and the root destroyed;
                // ids with no beam are ignored.
                var particleSystems = beam.RootGameObject.GetComponentsInChildren<ParticleSystem>();
                for (var i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Stop();
                }

                beams.Remove(originId);

                GameObject.Destroy(beam.RootGameObject);
            }
        }

        public void CleanupBeams(ClientState state)
        {
            // Troops and castles are enumerated as key/value pairs, while towers are identified by
            // their Id.
            foreach (var troop in state.Troops)
            {
                RemoveAndDestroyBeam(troop.Key);
            }

            foreach (var tower in state.Towers)
            {
                RemoveAndDestroyBeam(tower.Id);
            }

            foreach (var obstacle in state.Castles)
            {
                RemoveAndDestroyBeam(obstacle.Key);
            }
        }
    }

}
