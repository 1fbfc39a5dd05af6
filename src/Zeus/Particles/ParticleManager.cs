/*
 * Spawns particle prefabs through LazyAssetPoolManager and makes sure each one carries a
 * ParticleSystemGroup. Each spawned group is registered in activeParticleSystems, then sorted,
 * stopped and optionally played. FixedUpdate sweeps the list and returns groups that are no longer
 * alive to the pool. InstantiateAfterDelay routes the same call through a coroutine, and StopAll
 * stops emission on every tracked group. ReleaseVFX is a separate static path: it clears,
 * deactivates and unparents a pooled instance without touching the list.
 */
using System.Collections;
using System.Collections.Generic;
using log4net;
using Dravetor.Patterns;
using UnityEngine;
using Zeus.Gameplay;
using Random = UnityEngine.Random;

namespace Zeus.Particles
{
    /// <summary>
    ///     The particle manager is used to instantiate particle system prefabs.
    ///     This component can be accessed through the Instance variable.
    /// </summary>
    public class ParticleManager : UnitySingleton<ParticleManager>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ParticleManager));
        /// <summary>
        /// Holds every group spawned by Instantiate. Groups are removed only by the FixedUpdate
        /// sweep.
        /// </summary>
        private List<ParticleSystemGroup> activeParticleSystems = new List<ParticleSystemGroup>();

        private void FixedUpdate()
        {
            // Dead groups are collected first and removed in a second pass, so the list is never
            // changed while it is being indexed.
            List<ParticleSystemGroup> toDelete = new List<ParticleSystemGroup>();

            for (int i = 0; i < activeParticleSystems.Count; ++i)
            {
                ParticleSystemGroup ps = activeParticleSystems[i];

                if (!ps.IsAlive())
                {
                    toDelete.Add(ps);
                }
            }

            for (int i = 0; i < toDelete.Count; ++i)
            {
                ParticleSystemGroup ps = toDelete[i];
                activeParticleSystems.Remove(ps);

                // An entry whose object Unity has already destroyed compares equal to null. Such
                // an entry is dropped from the list but not returned to the pool.
                if (ps != null)
                {
                    LazyAssetPoolManager.Instance.Destroy(ps.gameObject);
                }
            }
        }

        /// <summary>
        ///     This will instantiate a particle after a delay. Most of the variables are the same as the "Instantiate" method
        ///     except for the first.
        /// </summary>
        /// <param name="delay">The time to wait before creating the particle effect.</param>
        public void InstantiateAfterDelay(float delay, GameObject prefab, Transform parent, Vector3 localPosition,
            Vector3 localScale, bool autoPlay = true, bool autoSetSortingOrder = true, int addToSortingOrder = 1,
            bool shouldRotate = false)
        {
            // The coroutine runs on this manager, so disabling or destroying the manager before
            // the delay ends means the effect is never created.
            StartCoroutine(StartInstantiateAfterDelay(delay, prefab, parent, localPosition, localScale, autoPlay,
                autoSetSortingOrder, addToSortingOrder, shouldRotate));
        }

        private IEnumerator StartInstantiateAfterDelay(float delay, GameObject prefab, Transform parent,
            Vector3 localPosition, Vector3 localScale, bool autoPlay, bool autoSetSortingOrder, int addToSortingOrder,
            bool shouldRotate)
        {
            yield return new WaitForSeconds(delay);
            Instantiate(prefab, parent, localPosition, localScale, autoPlay, autoSetSortingOrder, addToSortingOrder,
                shouldRotate);
        }

        /// <summary>
        ///     Instantiate particle system.
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="parent"></param>
        /// <param name="localPosition"></param>
        /// <param name="localScale"></param>
        /// <param name="autoPlay">Play at the begining.</param>
        /// <param name="autoSetSortingOrder"></param>
        /// <param name="addToSortingOrder">It only works if autoSetSortingOrder is true.</param>
        /// <param name="shouldRotate"></param>
        public ParticleSystemGroup Instantiate(GameObject prefab, Transform parent, Vector3 localPosition,
            Vector3 localScale, bool autoPlay = true, bool autoSetSortingOrder = true, int addToSortingOrder = 1,
            bool shouldRotate = false, bool stopVFXLooping = true)
        {
            // The object comes from the pool, so it may be a reused instance. Setup and the stop
            // call below run on every spawn.
            GameObject go = LazyAssetPoolManager.Instance.Instantiate(prefab);
            ParticleSystemGroup ps = go.GetComponent<ParticleSystemGroup>();
            
            if (ps == null)
            {
                // Prefabs without a ParticleSystemGroup get one added, so the return value and the
                // list entry are never missing one.
                ps = go.AddComponent<ParticleSystemGroup>();
            }

            ps.Setup();

            go.transform.SetParent(parent);
            go.transform.localPosition = localPosition;
            go.transform.localScale = localScale;

            if (shouldRotate)
            {
                // Points the effect along localPosition minus the manager's own world position.
                go.transform.rotation = Quaternion.LookRotation(localPosition - transform.position);
            }

            // Registered before sorting and playing, so the next FixedUpdate sweep already covers
            // this group.
            activeParticleSystems.Add(ps);

            if (autoSetSortingOrder)
            {
                // The sorting order comes from the world height after parenting, plus
                // addToSortingOrder. For example, a height order of 10 and the default 1 gives 11.
                int hierarchyHeight = MapHelper.GetSortOrderForHeight(go.transform.position.y);
                UpdateSortingOrder(ps, hierarchyHeight + addToSortingOrder);
            }

            // Stopped before the optional Play, so with autoPlay false the caller gets a group
            // that is not emitting.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting, stopVFXLooping);

            if (autoPlay)
            {
                ps.Play();
            }

            return ps;
        }

        /// <summary>
        ///     Updates all renderers to have the same sorting order.
        /// </summary>
        public void UpdateSortingOrder(ParticleSystemGroup particleSystemGroup, int sortingOrder)
        {
            // GetComponentsInChildren includes the group's own object, so a renderer on the root
            // is updated too.
            Renderer[] renderers = particleSystemGroup.GetComponentsInChildren<Renderer>();

            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    renderers[i].sortingOrder = sortingOrder;
                }
            }
        }

        /// <summary>
        /// Only stops emission. Entries leave the list once FixedUpdate finds them no longer alive.
        /// </summary>
        [ContextMenu("Stop All")]
        public void StopAll()
        {
            for (int i = 0; i < activeParticleSystems.Count; ++i)
            {
                ParticleSystemGroup go = activeParticleSystems[i];

                if (go != null)
                {
                    go.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
                }
            }
        }
        
        /// <summary>
        /// Acts only on instances the pool recognises. Clearing and deactivating leaves the group's
        /// entry in activeParticleSystems until the next sweep finds it dead.
        /// </summary>
        public static void ReleaseVFX(ParticleSystemGroup ps, bool stopLooping = true)
        {
            // Release dead container
            if (ps != null && LazyAssetPoolManager.Instance.IsInstanceInPool(ps.gameObject))
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear, stopLooping);
                ps.gameObject.SetActive(false);
                ps.transform.SetParent(null);
            }
        }
    }
}
