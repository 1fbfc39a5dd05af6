/*
 * Drives a reward chest on screen through its Animator, particle effects and sound events. BringIn
 * drops the chest in and shows its renderer, which has been hidden since Awake. Each Open call
 * then plays either the first opening or an alternating reveal animation while spawning a card
 * effect, and Dismiss closes the chest. Effect instances are kept in fields so later steps can
 * stop them: the drop effect when opening and the idle effect when closing. ReleaseVFX hands all
 * four instances back to the ParticleManager.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Fabric;
using Dravetor.Patterns;
using Zeus.Particles;
using Dravetor.Simulation;

namespace Zeus.Views
{
    public class ChestView : MonoBehaviour, IAnimatedChestController
    {
        /// <summary>
        /// Animator state names; Open appends a 0 or 1 suffix to the reveal name.
        /// </summary>
        private const string ANIM_CHEST_DROP_IN                 = "Drop";
        private const string ANIM_CHEST_INITIAL_OPEN            = "Open";
        private const string ANIM_CHEST_THROW_OUT_RESOURCE      = "Reveal_";
        private const string ANIM_CHEST_CLOSE                   = "Close";

        [Header("Chest")]
        [SerializeField]            private Transform cardOffsetNode;
        [SerializeField]            private Transform mainVFXOffsetNode;
        [SerializeField]            private Transform dustVFXOffsetNode;
        [SerializeField]            private Renderer masterChestRenderer;
        [Space(10), Header("Chest Sound Setup")]
        [SerializeField]            private string dropSoundEventId;
        [SerializeField]            private string openSoundEventId;
        [SerializeField]            private string closeSoundEventId;


        [Space(10), Header("Particle Effects - VFX")]
        [SerializeField]            protected GameObject idleEffectPrefab           = null;
        [SerializeField]            protected GameObject dropEffectPrefab           = null;
        [SerializeField]            protected GameObject closeEffectPrefab          = null;
        [SerializeField]            protected GameObject cardSpawnEffectPrefab      = null;
        [SerializeField]            protected float      openDelaySec               = 1;

                                    /// <summary>
                                    /// Handles from the ParticleManager; each stays null until its
                                    /// effect is spawned and is overwritten, not released here, if
                                    /// spawned again.
                                    /// </summary>
                                    private ParticleSystemGroup dropEffectInstance;
        private ParticleSystemGroup idleEffectInstance;
        private ParticleSystemGroup closeEffectInstance;
        private ParticleSystemGroup cardSpawnEffectInstance;
        private Animator              animator;

        /// <summary>
        /// World position where cards appear, read from the card offset node.
        /// </summary>
        public Vector3 InitialCardLocation { get { return cardOffsetNode.transform.position; } }

        /// <summary>
        /// isOpen chooses between the initial and the reveal animation; openCounter counts Open
        /// calls and is never reset, so the reveal alternation carries on after Close.
        /// </summary>
        private bool isOpen;
        private int openCounter;

        public float GetOpenDelaySec()
        {
            return openDelaySec;
        }

        private void Awake()
        {
            animator                = GetComponentInChildren<Animator>();
            // Hidden until BringInChestCoroutine has started the drop animation.
            masterChestRenderer.enabled = false;
        }

        public void PlayDropEffect()
        {
            if (dropEffectPrefab != null && mainVFXOffsetNode != null)
                dropEffectInstance = UnitySingleton<ParticleManager>.Instance.Instantiate(dropEffectPrefab, dustVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
        }

        public void PlayOpenEffect()
        {
            // Opening stops the drop effect before starting the idle effect.
            if (dropEffectInstance != null)
                dropEffectInstance.Stop(true);

            if (idleEffectPrefab != null && mainVFXOffsetNode != null)
                idleEffectInstance = UnitySingleton<ParticleManager>.Instance.Instantiate(idleEffectPrefab, mainVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
        }

        public void PlayCardSpawnEffect()
        {
            if (cardSpawnEffectPrefab != null && mainVFXOffsetNode != null)
                cardSpawnEffectInstance = UnitySingleton<ParticleManager>.Instance.Instantiate(cardSpawnEffectPrefab, mainVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
        }

        public void PlayCloseEffect()
        {
            // Closing stops the idle effect started by PlayOpenEffect.
            if (idleEffectInstance != null)
                idleEffectInstance.Stop(true);

            if (closeEffectPrefab != null && mainVFXOffsetNode != null)
                closeEffectInstance =  UnitySingleton<ParticleManager>.Instance.Instantiate(closeEffectPrefab, dustVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
        }

        private void PlaySound(string soundEventId)
        {
            // Empty or unset event ids are skipped, so a chest with no sound configured stays
            // silent.
            if (!string.IsNullOrEmpty(soundEventId))
            {
                EventManager.Instance.PostEvent(soundEventId);
            }
        }

        [ContextMenu("Bring In")]
        public void BringIn(bool gatchaScreen = true)
        {
            StartCoroutine(BringInChestCoroutine(gatchaScreen));
        }

        IEnumerator BringInChestCoroutine(bool gatchaScreen)
        {
            // Passes the flag to the Animator parameter playIdleAnimation; the drop effect and
            // sound below also play only when it is true.
            animator.SetBool("playIdleAnimation", gatchaScreen);

            animator.Play(ANIM_CHEST_DROP_IN);
            // Waiting for the end of the frame lets the drop animation be applied before the
            // renderer is enabled.
            yield return new WaitForEndOfFrame();
            masterChestRenderer.enabled = true;

            if (gatchaScreen)
            {
                PlayDropEffect();
                PlaySound(dropSoundEventId);
            }
            yield return null;
        }

        [ContextMenu("Open With Cards Remaining")]
        public void OpenWithCardsRemaining()
        {
            this.Open(false);
        }

        public void Open(bool lastCard)
        {
            // Worked example: the first call plays Open while the counter is 0; the second plays
            // Reveal_1 and the third Reveal_0, because the counter has reached 1 and then 2.
            if (isOpen)
            {
                animator.Play(ANIM_CHEST_THROW_OUT_RESOURCE + (openCounter % 2));
            }
            else
            {
                animator.Play(ANIM_CHEST_INITIAL_OPEN);
                PlayOpenEffect();
            }

            // Every call, first or not, plays the open sound and spawns a card effect.
            PlaySound(openSoundEventId);
            PlayCardSpawnEffect();
            isOpen = true;
            openCounter++;
        }

        [ContextMenu("Dismiss")]
        public void Dismiss()
        {
            Close();
        }

        void Close()
        {
            // Clearing isOpen makes the next Open play the full opening animation and idle effect
            // again.
            isOpen = false;
            animator.Play(ANIM_CHEST_CLOSE);
            PlayCloseEffect();
            PlaySound(closeSoundEventId);
        }

        public void ReleaseVFX()
        {
            // The fields are not cleared after release.
            ParticleManager.ReleaseVFX(dropEffectInstance);
            ParticleManager.ReleaseVFX(idleEffectInstance);
            ParticleManager.ReleaseVFX(closeEffectInstance);
            ParticleManager.ReleaseVFX(cardSpawnEffectInstance);
        }
    }
}
