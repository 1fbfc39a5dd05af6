/*
 * Swaps between damage-stage child objects of a tower as its health falls, and flashes a set of
 * tint sprites when the tower is hit. Setup assigns the sorting order and tint material and leaves
 * only the first layer active. UpdateViewBasedOnHealth then picks the layer whose threshold fits
 * the health ratio. Hit tweens the tint sprites from a team colour back to black. currentLayer
 * records which layer is active and is the one deactivated on a swap.
 */
using UnityEngine;
using Zeus.Particles;
using System.Collections.Generic;
using System;
using DG.Tweening;

namespace Zeus
{
    public class DestructableTowerLayer : MonoBehaviour
    {
        [Serializable]
        public class DestructableLayer
        {
            /// <summary>
            /// Health ratio at or below which this layer may be chosen; entries are scanned from
            /// last to first.
            /// </summary>
            public float threshold;
            public GameObject layer;
        }

        public Vector3 TowerOffset
        {
            get { return towerOffset; }
        }


        [SerializeField]
        private DestructableLayer[] orderedDestructableLayers;
        [SerializeField]
        private SpriteRenderer[] tintableSpriteRenderers;
        [SerializeField]
        private Vector3 towerOffset;
        private int currentLayer;
        private List<Tween> activeTweens = new List<Tween>();

        public void Setup(int sortingOrder, Material addSpriteMaterial)
        {
            if(orderedDestructableLayers != null)
            {
                currentLayer = 0;
                for (int i = 0; i < orderedDestructableLayers.Length; i++)
                {
                    var layer = orderedDestructableLayers[i];
                    var renderers = layer.layer.GetComponentsInChildren<Renderer>();
                    for(int j = 0; j < renderers.Length; j++)
                    {
                        // Only renderers and particle containers still at sorting order 0 take the
                        // passed order, so orders set in the prefab are kept.
                        if (renderers[j].sortingOrder == 0)
                        {
                            renderers[j].sortingOrder = sortingOrder;
                        }
                    }

                    var particleSystems = layer.layer.GetComponentsInChildren<ParticleSystemContainer>();
                    for(int j = 0; j < particleSystems.Length; j++)
                    {
                        if(particleSystems[j].SortingOrder == 0)
                        {
                            particleSystems[j].SortingOrder = sortingOrder;
                        }

                        if(currentLayer == i)
                        {
                            // Only the starting layer's particle containers emit during setup.
                            particleSystems[j].Emit();
                        }
                    }

                    layer.layer.SetActive(currentLayer == i);
                }
            }
            if(tintableSpriteRenderers != null)
            {
                for(int i = 0; i < tintableSpriteRenderers.Length; i++)
                {
                    var spriteRenderer = tintableSpriteRenderers[i];
                    spriteRenderer.material = addSpriteMaterial;
                    // Black is the resting tint that Hit fades back to.
                    spriteRenderer.color = Color.black;
                }
            }
        }

        public void UpdateViewBasedOnHealth(float healthRatio)
        {
            if (healthRatio <= 0f)
            {
                // At zero health or below, the tint sprites are hidden outright.
                foreach(var spriteRenderer in tintableSpriteRenderers)
                {
                    spriteRenderer.gameObject.SetActive(false);
                }
            }

            if (orderedDestructableLayers != null)
            {
                var targetLayer = currentLayer;
                // The scan runs from the last layer back and takes the first layer whose threshold
                // is at least the ratio, so with thresholds 1.0, 0.5 and 0.2 a ratio of 0.4 picks
                // index 1. If none match, the layer is left unchanged, and a rising ratio can
                // select an earlier layer again.
                for(int i = orderedDestructableLayers.Length - 1; i >= 0; i--)
                {
                    var layer = orderedDestructableLayers[i];
                    if(healthRatio <= layer.threshold)
                    {
                        targetLayer = i;
                        break;
                    }
                }

                if(targetLayer != currentLayer)
                {
                    var currentDs = orderedDestructableLayers[currentLayer];
                    currentDs.layer.SetActive(false);
                    currentLayer = targetLayer;
                    var newDs = orderedDestructableLayers[currentLayer];
                    newDs.layer.SetActive(true);
                    // On a change, the new layer's ParticleSystemContainerList, if its root has
                    // one, emits.
                    var particleList = newDs.layer.GetComponent<ParticleSystemContainerList>();
                    if (particleList != null)
                    {
                        particleList.Emit();
                    }
                }
            }
        }

        public void Hit(bool isOwnedByPlayer, Color playerColour, Color enemyColour)
        {
            // Running tweens are killed first, so a new hit restarts the flash instead of
            // competing with the old fade.
            for(int i = 0; i < activeTweens.Count; i++)
            {
                if(activeTweens[i] != null)
                {
                    activeTweens[i].Kill();
                }
            }
            activeTweens.Clear();

            for(int i = 0; i < tintableSpriteRenderers.Length; i++)
            {
                var spriteRenderer = tintableSpriteRenderers[i];
                if(isOwnedByPlayer)
                {
                    spriteRenderer.color = new Color(playerColour.r, playerColour.g, playerColour.b, spriteRenderer.color.a);
                }
                else
                {
                    spriteRenderer.color = new Color(enemyColour.r, enemyColour.g, enemyColour.b, spriteRenderer.color.a);
                }

                // The RGB is set to the team colour with the alpha kept, then faded to black over
                // 0.2 s after a 0.1 s delay; spriteRenderer is declared inside the loop, so each
                // lambda captures its own renderer.
                var tween = DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, Color.black, 0.2f).SetDelay(0.1f);
                activeTweens.Add(tween);
            }
        }
    }
}
