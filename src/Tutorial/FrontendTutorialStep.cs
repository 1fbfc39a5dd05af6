using System.Collections;
using UnityEngine;
using Zeus.UI;

namespace Tutorial
{
    /// <summary>
    /// A <c>TutorialStep</c> that makes heavy use of the user interface.
    /// </summary>
    public abstract class FrontendTutorialStep : TutorialStep
    {
        protected UIManager uiManager = null;
        /// <summary>
        /// One shared instance is reused by every yield, so waiting a frame does not allocate a new
        /// object each time.
        /// </summary>
        protected WaitForEndOfFrame waitTimer = new WaitForEndOfFrame();

        protected readonly Vector3 NavBarOffset = new Vector3(-0.53f, 0);

        /// <summary>
        /// Initializes <see cref="uiManager"/>.
        /// </summary>
        public override IEnumerator Execute(System.Action earlyComplete)
        {
            // The UIManager may not exist yet when the step starts, so this polls once per frame
            // until it is found. Subclasses must run this base coroutine before they touch
            // uiManager.
            while (uiManager == null)
            {
                uiManager = FindObjectOfType<UIManager>();
                yield return waitTimer;
            }
        }

        /// <summary>
        /// Moves the tapping pointer up to a given transform and activates the tapping animation.
        /// </summary>
        /// <param name="pointerInstance">The tapping pointer to use.</param>
        /// <param name="point">The <c>MonoBehaviour</c> to point at.</param>
        /// <param name="facing">The direction the tapping point should be facing during the animation.</param>
        /// <param name="position">A Vector position override if you need the finger to be in a certain position.</param>
        protected void PointAt(TutorialPointer pointerInstance, MonoBehaviour point, TutorialPointer.States facing, Vector3 position = default(Vector3))
        {
            // A null target quietly shows no pointer instead of throwing an exception.
            if (point == null) return;
            PointAt(pointerInstance, point.transform, facing, position);
        }
        /// <summary>
        /// Moves the tapping pointer up to a given transform and activates the tapping animation.
        /// </summary>
        /// <param name="pointerInstance">The tapping pointer to use.</param>
        /// <param name="point">The <c>Transform</c> to point at.</param>
        /// <param name="facing">The direction the tapping point should be facing during the animation.</param>
        /// <param name="position">A Vector position override if you need the finger to be in a certain position.</param>
        protected void PointAt(TutorialPointer pointerInstance, Transform point, TutorialPointer.States facing, Vector3 position = default(Vector3))
        {
            if (point == null) return;
            // A default position of Vector3.zero means no offset, so the finger lands exactly on
            // the target.
            pointerInstance.StartTapAnimation(point, facing, position);
        }

        /// <summary>
        /// Waits for the user interface to return to a particular screen.
        /// </summary>
        protected virtual IEnumerator WaitForScreen(string screenName)
        {
            // This never ends if the screen never opens, and it needs Execute to have set
            // uiManager first.
            while (uiManager.currentScreen != screenName)
            {
                yield return waitTimer;
            }
        }
    }
}
