using System.Collections;
using UnityEngine;

/// <summary>
/// A <c>MonoBehaviour</c> responsible for displaying the Tutorial Pointing Finger.
/// This class has also been expanded to provide tapping animations to inform players
/// through the use of Lerping.
/// </summary>
[RequireComponent(typeof(Animator))]
public class TutorialPointer : MonoBehaviour
{
    /// <summary>
    /// The direction the finger tips are pointing.
    /// </summary>
    public enum States
    {
        None,
        DownLeft,
        DownRight,
        UpLeft,
        UpRight,
    }

    /// <summary>
    /// The State to use as a view reference.
    /// </summary>
    States AnimatorState;

    /// <summary>
    /// The direction the pointer is pointing in.
    /// Setting this value will move the pointer in a 'to' set of coordinates and instantly point in the correct
    /// direction.
    /// </summary>
    /// <remarks>
    /// This pointer will stay indefinitely where it was placed.
    /// </remarks>
    public States stateChange;

    /// <summary>
    /// The local representation of the <see cref="stateChange"/> value.
    /// </summary>
    States state;

    /// <summary>
    /// the direction the pointer is pointing in.
    /// Setting this value will move the pointer in a 'to' set of coordinates and instantly point in the correct
    /// direction.
    /// </summary>
    /// <remarks>
    /// This pointer will stay indefinitely where it was placed.
    /// </remarks>
    public States State
    {
        get
        {
            return state;
        }
        set
        {
            if (state != value)
            {
                // Idle is only ready if the animator already showed this direction during the last
                // frame. Otherwise TapAnimation waits for FinishedIdle.
                idlePrimed = AnimatorState == value;

                stateChange = value;
                state = value;

                if (PointerAnimator == null) return;

                PointerAnimator.SetBool("DownLeft", state == States.DownLeft);
                PointerAnimator.SetBool("DownRight", state == States.DownRight);
                PointerAnimator.SetBool("UpLeft", state == States.UpLeft);
                PointerAnimator.SetBool("UpRight", state == States.UpRight);

                // Setting the state to None stops any running animation. Any other state keeps it
                // running.
                isAnimating = state != States.None && isAnimating;
                if (!isAnimating)
                {
                    // When not animating, the next drag restarts from its start point.
                    firstFrame = true;
                    currentAnimationTime = 0;
                }
            }
        }
    }

    /// <summary>
    /// The drag animation is used to tell players to drag a card on the screen
    /// to interact with a tutorial.
    /// </summary>
    public Animator PointerAnimator;

    /// <summary>
    /// What transform should we modify the scale of? Normally board combat applies a scale to 1 depending on the tower, so
    /// we need to override it.
    /// </summary>
    [SerializeField]
    Transform ScalerTransform;

    /// <summary>
    /// The time to lerp from one position to another position.
    /// </summary>
    [SerializeField]
    float AnimationDuration = 0.5f;

    /// <summary>
    /// The delay to wait before looping a tapping animation.
    /// </summary>
    [SerializeField]
    float delayBetweenTaps = 2.5f;

    /// <summary>
    /// The delay to wait before looping a dragging animation.
    /// </summary>
    [SerializeField]
    float delayBetweenDrags = 1;

    /// <summary>
    /// Is the pointer currently lerping between two coordinates?
    /// </summary>
    bool isAnimating = false;

    /// <summary>
    /// A 'from' coordinate to start the animation at.
    /// </summary>
    Vector3 animateFrom;

    /// <summary>
    /// A 'to' coordinate to move the pointer to.
    /// </summary>
    Vector3 animateTo;

    bool repeatAnimation = false;
    
    /// <summary>
    /// Has the pointer reached the point of a press animation?
    /// </summary>
    bool pressed = false;

    /// <summary>
    /// Has the pointer reached the point of a release animation?
    /// </summary>
    bool released = false;

    bool idlePrimed = false;

    bool firstFrame = true;

    /// <summary>
    /// The duration of the current animation. If repeat is true, we need to know the value of animationDuration
    /// so we can work out when we need to flip the animation at its end.
    /// </summary>
    float animationDuration = 0;
    float currentAnimationTime = 0;

    /// <summary>
    /// Sets the appropriate marker and moves accordingly to that marker.
    /// </summary>
    public void SetToMarker(TutorialPointerMarker marker)
    {
        if (marker == null)
        {
            State = States.None;
        }
        else
        {
            transform.position = marker.transform.position;
            State = marker.PointerState;
        }
    }

    /// <summary>
    /// Scales the finger's 'scale trasform' property
    /// </summary>
    /// <param name="scale">The scale value</param>
    public void ScaleTo(float scale)
    {
        if (ScalerTransform != null)
        {
            ScalerTransform.localScale = new Vector3(scale, scale, 1);
        }
    }

    private void LateUpdate()
    {
        // This records which direction the animator was showing at the end of the frame, for the
        // idle check in State.
        AnimatorState = state;
    }

    /// <summary>
    /// Moves the tapping pointer up to a given transform, used to move the finger
    /// if the UI has moved by a certain gameobject which cannot be
    /// parented to this one.
    /// </summary>
    public void SetToTransform(Transform targetTransform, States pointerState)
    {
        transform.position = targetTransform.position;
        State = pointerState;
    }

    private void Start()
    {
        // This runs the setter so the animator bools are set up from the serialized state.
        State = state;
    }
        
    /// <summary>
    /// The coroutine that lerps from one position to another position
    /// using the animateFrom and animateTo variables.
    /// </summary>
    IEnumerator LerpAnimation()
    {
        bool reachedEndOfDrag = false;
        
        PointerAnimator.SetBool("Dragging", true);
        yield return new WaitForEndOfFrame();

        while (isAnimating)
        {
            if (firstFrame) // The first frame of the animation, where we reset to the start position and perform a 'press' animation.
            {
                Press();
                
                firstFrame = false;
                reachedEndOfDrag = false;
                
                transform.position = Vector3.Lerp(animateFrom, animateTo, 0);
                // The start point is held for AnimationDuration while the press animation plays.
                yield return new WaitForSeconds(AnimationDuration);
            }

            if (!reachedEndOfDrag)
            {
                currentAnimationTime += Time.deltaTime;

                // The time is clamped to the duration so the last lerp lands exactly on animateTo.
                // Repeats restart only through FinishedFadeOut.
                if (currentAnimationTime > animationDuration)
                {
                    reachedEndOfDrag = true;
                    currentAnimationTime = animationDuration;
                    
                    if (repeatAnimation)
                    {
                        Release();
                    }
                    else
                    {
                        isAnimating = false;
                    }
                }
            }

            // A zero duration would divide by zero, so the pointer stays at animateFrom.
            var lerpValue = Mathf.Approximately(0, animationDuration) ? 0 : currentAnimationTime / animationDuration;
            transform.position = Vector3.Lerp(animateFrom, animateTo, lerpValue);
            yield return new WaitForEndOfFrame();
        }

        PointerAnimator.SetBool("Dragging", false);
    }

    /// <summary>
    /// Used as an Animator Event to trigger the next part of the press and release animation since the animation
    /// on dragging is dynamic, it just waits until the pointer moves to a 'from' position to play a press animation
    /// </summary>
    public void FinishedFadeOut()
    {
        currentAnimationTime = 0;
        transform.position = Vector3.Lerp(animateFrom, animateTo, 0);
        firstFrame = true;
    }

    /// <summary>
    /// Used as an animation event to finish the 'press' state of the pointer.
    /// </summary>
    public void FinishedPress()
    {
        pressed = true;
    }

    /// <summary>
    /// Used as an animation event to finish the 'release' state of the pointer.
    /// </summary>
    public void FinishedRelease()
    {
        released = true;
    }

    /// <summary>
    /// Used as an animation event to finish the 'idle' state of the pointer.
    /// </summary>
    public void FinishedIdle()
    {
        idlePrimed = true;
    }

    /// <summary>
    /// A coroutine that loops a tapping animation
    /// </summary>
    /// <param name="point">The transform to tap on</param>
    /// <param name="position">The offset of the transform to tap on</param>
    IEnumerator TapAnimation(Transform point, Vector3 position = default(Vector3))
    {
        yield return new WaitForEndOfFrame();

        // The finger follows the target until the idle animation has finished, then the taps
        // begin.
        while (!idlePrimed)
        {
            transform.localPosition = point.position + position;

            yield return new WaitForEndOfFrame();
        }

        while (isAnimating)
        {
            // Try to move to a new transform if the new transform is not the same as the old one
            transform.localPosition = point.position + position;
            
            Press();

            while (!pressed)
            {
                yield return new WaitForEndOfFrame();
            }

            Release();

            while (!released)
            {
                yield return new WaitForEndOfFrame();
            }

            // The next tap waits delayBetweenTaps, counted after the release has finished.
            yield return new WaitForSeconds(delayBetweenTaps);
        }            
    }

    /// <summary>
    /// Causes the pointer to make a 'press' animation
    /// </summary>
    public void Press()
    {
        PointerAnimator.ResetTrigger("Release");
        PointerAnimator.SetTrigger("Press");
        pressed = false;

        if (DraggedCard != null)
        {
            DraggedCard.SetActive(true);
        }
    }

    /// <summary>
    /// Causes the pointer to make a 'release' animation.
    /// </summary>
    public void Release()
    {
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.SetTrigger("Release");
        released = false;

        if (DraggedCard != null)
        {
            DraggedCard.SetActive(true);
        }
    }

    /// <summary>
    /// Called by the tutorial UI to start lerping the pointer.
    /// </summary>
    /// <param name="from">The starting position</param>
    /// <param name="to">The ending position</param>
    /// <param name="lerpTime">The amount of time this 'drag' animation will last</param>
    public void StartLerpAnimation(Vector3 from, Vector3 to, float lerpTime, bool repeat = true)
    {
        currentAnimationTime = 0;

        animateFrom = from;
        animateTo = to;
        repeatAnimation = repeat;
        animationDuration = lerpTime;

        isAnimating = true;

        // This stops any tap or drag coroutine that is already running, so only one drives the
        // pointer.
        StopAllCoroutines();
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.ResetTrigger("Release");
        StartCoroutine(LerpAnimation());
    }

    /// <summary>
    /// The card to 'drag' or control during the animation, which is a child of the Pointer game object.
    /// </summary>
    public GameObject DraggedCard { get; set; }


    /// <summary>
    /// Called by the tutorial UI to start performing a tap animation
    /// </summary>
    /// <param name="point">The transform to tap on.</param>
    /// <param name="facing">The direction the finger should be pointing</param>
    /// <param name="position">The position of the finger</param>
    public void StartTapAnimation(Transform point, States facing, Vector3 position = default(Vector3))
    {
        // The pointer is activated first, because StartCoroutine fails on an inactive GameObject.
        gameObject.SetActive(true);
        State = facing;
        transform.localPosition = point.position + position;

        isAnimating = true;
        pressed = false;
        released = false;

        StopAllCoroutines();
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.ResetTrigger("Release");
        StartCoroutine(TapAnimation(point, position));
    }
    
    void Update()
    {
        // This lets an inspector edit of stateChange go through the State setter.
        if (state != stateChange)
        {
            State = stateChange;
        }
    }
}
