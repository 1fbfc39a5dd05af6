/*
 * Lays out the active child RectTransforms that are not ignoring layout in one horizontal row,
 * scales and greys each card by its distance from the view centre, and lets the user drag the row
 * and release it to snap a card to the centre. CalculateLayoutInputHorizontal rebuilds the shared
 * child list that every other method reads, so it must run before cards can move, either from
 * Unity layout or from RefreshLayout. Drags feed pointer deltas straight into CalculatePosition,
 * and on release OnEndDrag picks the new selected index. Each LateUpdate then springs the selected
 * card toward the centre with a decaying velocity, and CalculatePosition re-places every card
 * starting from the first child's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class Carousel : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, ILayoutElement, ILayoutGroup
{
    /// <summary>
    /// Spacing used by the previous CalculatePosition call; its difference from Spacing is how much
    /// each gap grew or shrank since then.
    /// </summary>
    private float _lastSpacing;

    /// <summary>
    /// Index into RectChildren rather than the raw child list, so inactive children and children
    /// that ignore layout are not counted.
    /// </summary>
    [Range(0, 10)] [SerializeField] private int _selectedIndex;

    [PublicAPI]
    public int SelectedIndex
    {
        get { return _selectedIndex; }
        // Setting this raises no OnIndexChanged; the next LateUpdate springs the new card to the
        // centre.
        set { _selectedIndex = value; }
    }

    /// <summary>
    /// Built in OnEnable from _minScale, so a later change to _minScale only takes effect after the
    /// component is re-enabled.
    /// </summary>
    private Vector3 _mMinScale;

    [Range(0.01f, 0.99f)] [SerializeField] private float _minScale = 0.6f;

    /// <summary>
    /// Added between the edges of neighbouring cards; the negative default makes each pair overlap
    /// by 67 units.
    /// </summary>
    [Range(-500.0f, 500.0f)] [SerializeField] [FormerlySerializedAs("_spacing")]
    public float Spacing = -67;


    /// <summary>
    /// SmoothDamp smoothing time, in seconds, for the spring back to the centre.
    /// </summary>
    [SerializeField] private float _elasticity = 0.2f;
    /// <summary>
    /// Fraction of the free velocity kept per second: at 0.035 a 1000 px/s fling drops to 35 px/s
    /// after one second, about 5.4% lost per frame at 60 fps.
    /// </summary>
    [SerializeField] private float _decelerationRate = 0.035f;

    /// <summary>
    /// Called whenever the selected index changes
    /// </summary>
    [CanBeNull]
    public event Action<int> OnIndexChanged;
    /// <summary>
    /// Called during LateUpdate, providing the normalised horizontal scroll position of the selected card, normalised to the view port width.
    /// </summary>
    [CanBeNull]
    public event Action<float> OnScrollValueChanged;

    /// <summary>
    /// False until the first LateUpdate with children has jumped the selected card to the centre;
    /// while it is false CalculatePosition also applies RubberDelta.
    /// </summary>
    private bool initialSet;

    [NonSerialized] private RectTransform _mRect;
    private RectTransform rectTransform
    {
        get
        {
            return _mRect ?? (_mRect = GetComponent<RectTransform>());
        }
    }

    [NonSerialized] private readonly List<RectTransform> _mRectChildren = new List<RectTransform>();
    private List<RectTransform> RectChildren
    {
        get { return _mRectChildren; }
    }

    private Vector2 _mPrevPoint;

    private bool _mIsDragging;
    /// <summary>
    /// Cleared by CalculateLayoutInputHorizontal the first time it finds children, right after it
    /// seeds _mPrevPosition.
    /// </summary>
    private bool firstFrame = true;

    /// <summary>
    /// Horizontal speed in units per second, estimated from the first card's motion while dragging
    /// and decayed while springing back.
    /// </summary>
    private float _mVelocity;
    private Vector2 _mPrevPosition;

    protected override void OnEnable()
    {
        base.OnEnable();

        _mMinScale = new Vector3(_minScale, _minScale, _minScale);
        _lastSpacing = Spacing;
    }

    /// <summary>
    /// Returns the number of active children minus one; because SetParent makes t the last sibling,
    /// this is t's index among active children when t is active, e.g. 3 if three were active
    /// before.
    /// </summary>
    public int AddItem(Transform t, bool refreshLayout = true)
    {
        t.SetParent(transform, false);
        if (refreshLayout)
        {
            RefreshLayout();
        }

        int oldCount = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                oldCount++;
            }
        }

        return oldCount - 1;
    }

    public void RefreshLayout()
    {
        CalculateLayoutInputHorizontal();
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Resetting at pointer down leaves OnDrag inert for a press that never turns into a drag.
    /// </summary>
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        _mPrevPoint = Vector2.zero;
        _mIsDragging = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Starting from the press position means the first OnDrag offset also covers the distance
        // moved before the drag threshold was passed.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.pressPosition, eventData.pressEventCamera, out _mPrevPoint);
        _mIsDragging = true;
    }

    /// <summary>
    /// Picks the card whose x is nearest the carousel's own anchored x: with the selected card 150
    /// away (scored 30) and another card 40 away, the selection stays.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        int index = 0;

        // snap to closest child (but prioritising the selected item => makes the scroll feel "stickier")
        float relativeX = Mathf.Abs(rectTransform.anchoredPosition.x - RectChildren[index].anchoredPosition.x);
        // Card 0 is scored before the loop, so its bias has to be applied here.
        if (_selectedIndex == 0)
        {
            relativeX /= 5;
        }
        for (int i = 1; i < RectChildren.Count; i++)
        {
            float sampleRelativeX = Mathf.Abs(rectTransform.anchoredPosition.x - RectChildren[i].anchoredPosition.x);
            if (i == _selectedIndex)
            {
                // Dividing the selected card's distance by 5 makes it a smaller value in the test
                // below, so another card must be well closer to win the snap.
                sampleRelativeX /= 5;
            }
            // The strict comparison keeps the earlier card on a tie.
            if (relativeX > sampleRelativeX)
            {
                index = i;
                relativeX = sampleRelativeX;
            }
        }
        _mIsDragging = false;

        // The event fires before _selectedIndex is updated, so handlers reading SelectedIndex
        // still see the old value.
        if (_selectedIndex != index)
        {
            if (OnIndexChanged != null)
            {
                OnIndexChanged(index);
            }
            _selectedIndex = index;
        }
    }

    private static float RubberDelta(float overStretching, float viewSize)
    {
        // Damps an overstretch along a curve that stays below viewSize: 100 over in a 200-wide
        // view gives (1 - 1/1.275) * 200 ≈ 43, with the sign kept.
        return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_mIsDragging)
        {
            // convert the pointer position to local coordinates
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
            Vector2 offset = localPoint - _mPrevPoint;
            // Storing the point makes each offset incremental, so the row moves only by the motion
            // since the previous event.
            _mPrevPoint = localPoint;

            CalculatePosition(offset.x);
        }
    }

    private void LateUpdate()
    {
        if (firstFrame && RectChildren.Count == 0)
        {
            return;
        }
        
        if (RectChildren.Count == 0)
        {
            return;
        }

        RectTransform selectedChild = (this.RectChildren[_selectedIndex]);

        Vector3 bounds = Utils.GetBounds(rectTransform).center;
        // Distance the selected card must move for its x to match the centre of the bounds
        // returned by Utils.GetBounds.
        float deltaX = bounds.x - selectedChild.anchoredPosition.x;

        if (!initialSet)
        {
            // On the first pass the whole row jumps by deltaX in one step instead of animating.
            CalculatePosition(deltaX);
            initialSet = true;
            return;
        }

        float offset = 0.0f;

        // Springing runs only after release while the row has not yet settled; the else branch
        // runs both while dragging and at rest.
        if (_mIsDragging == false && (deltaX != 0 || _mVelocity != 0))
        {
            // slow down over the elastic transition
            if (deltaX != 0)
            {
                float currentVelocity = _mVelocity;
                // SmoothDamp from 0 toward deltaX returns this frame's step and updates the
                // velocity; speeds under 1 unit per second are dropped to stop the creep.
                offset = Mathf.SmoothDamp(0.0f, deltaX, ref currentVelocity, _elasticity, Mathf.Infinity, Time.deltaTime);
                if (Mathf.Abs(currentVelocity) < 1.0f)
                {
                    currentVelocity = 0.0f;
                }
                _mVelocity = currentVelocity;
            }

            _mVelocity *= Mathf.Pow(_decelerationRate, Time.deltaTime);
            if (Mathf.Abs(_mVelocity) < 1.0f)
            {
                _mVelocity = 0.0f;
            }

            // velocities are calculated in pixels per second
            offset += _mVelocity * Time.deltaTime;
        }
        else
        {
            // The first card's displacement since the last frame gives a speed, smoothed with a
            // lerp factor of 10 × deltaTime, so the spring after release starts from a recent drag
            // speed.
            Vector3 velocity = (Vector3)(((Vector2)RectChildren[0].anchoredPosition - _mPrevPosition) / Time.deltaTime);
            _mVelocity = Mathf.Lerp(_mVelocity, velocity.x, Time.deltaTime * 10);
            _mPrevPosition = RectChildren[0].anchoredPosition;
        }

        CalculatePosition(offset);
    }

    private void CalculatePosition(float xOffset)
    {
        if (RectChildren == null || RectChildren.Count == 0){
            return;
        }	

        Bounds viewRect = Utils.GetBounds(rectTransform);
        
        // take rubber effect when scrolling out of bounds
        if (!initialSet)
        {
            xOffset -= RubberDelta(xOffset, viewRect.size.x);
        }

        // outside play mode, centre the selected item directly
        if (!Application.isPlaying)
        {
            // The inspector index is clamped to the last child so it cannot index past the list.
            while (_selectedIndex >= RectChildren.Count)
            {
                _selectedIndex--;
            }
            RectTransform selectedChild = RectChildren[_selectedIndex];
            // This replaces the offset passed in, moving the selected card straight to the
            // carousel's anchored x.
            xOffset = rectTransform.anchoredPosition.x - selectedChild.anchoredPosition.x;
        }

        // reposition child objects
        Vector2 pos = RectChildren[0].anchoredPosition;

        // spacing may have changed since the last layout - move siblings to compensate for this
        float heightOffset = Spacing - _lastSpacing;

        // If Spacing goes from -67 to -57 with card 2 selected, the first card moves 20 left while
        // each gap widens by 10, so card 2 stays where it was.
        pos.x += (xOffset - (heightOffset * _selectedIndex));
        pos.y = viewRect.center.y;
        for (int i = 0; i < RectChildren.Count; i++)
        {
            if (i > 0)
            {
                pos.x += RectChildren[i].rect.size.x/2;
            }

            RectChildren[i].anchoredPosition = pos;

            // Centres end up half the left width plus Spacing plus half the right width apart; two
            // 200-wide cards with Spacing -67 sit 133 apart.
            pos.x += (RectChildren[i].rect.size.x /2 + Spacing);

            // Distance from the view centre in half-widths. Lerp clamps it, so with extents of 400
            // a card 200 away gets scale 0.8, and a card at or past the edge gets the minimum
            // scale and full grey.
            float relativePosition = Mathf.Abs(RectChildren[i].anchoredPosition.x - viewRect.center.x) / viewRect.extents.x;

            RectChildren[i].localScale = Vector3.Lerp(Vector3.one, _mMinScale, relativePosition);
            var image = RectChildren[i].GetComponent<Image>();
            if (image != null)
            {
                image.color = Color.Lerp(Color.white, new Color(0.75f, 0.75f, 0.75f), relativePosition);
            }
            // Only the selected card reports, giving 0 when it is exactly centred.
            if (OnScrollValueChanged != null && i == SelectedIndex)
            {
                OnScrollValueChanged(relativePosition);
            }
            
        }
        
        // Recording the spacing here means each spacing change is compensated only once.
        _lastSpacing = Spacing;
    }

    public void SetLayoutHorizontal()
    {
        // Layout rebuilds re-place the cards with no extra offset, applying only spacing changes,
        // scaling and tint.
        CalculatePosition(0);
    }

    public void SetLayoutVertical()
    {
        CalculatePosition(0);
    }

    public void CalculateLayoutInputHorizontal()
    {
        _mRectChildren.Clear();
        var toIgnore = ListPool<Component>.Get();
        for (int i = 0; i < rectTransform.childCount; i++)
        {
            var child = rectTransform.GetChild(i) as RectTransform;

            if (child == null || !child.gameObject.activeInHierarchy)
                continue;

            child.GetComponents(typeof(ILayoutIgnorer), toIgnore);

            if (toIgnore.Count == 0)
            {
                _mRectChildren.Add(child);
                continue;
            }

            // A child with ignorers is kept when at least one of them has ignoreLayout set to
            // false.
            if (toIgnore.Cast<ILayoutIgnorer>().Any(ignorer => !ignorer.ignoreLayout))
            {
                _mRectChildren.Add(child);
            }
        }
       
        if (firstFrame && RectChildren.Count > 0)
        {
            _mPrevPosition = RectChildren[0].anchoredPosition;
            firstFrame = false;
        }
    }

    public void CalculateLayoutInputVertical()
    {
    }

    /// <summary>
    /// None of these ILayoutElement values is assigned in this class, so each reports 0.
    /// </summary>
    public float minWidth { get; private set; }

    public float preferredWidth { get; private set; }

    public float flexibleWidth { get; private set; }

    public float minHeight { get; private set; }

    public float preferredHeight { get; private set; }

    public float flexibleHeight { get; private set; }

    public int layoutPriority { get; private set; }
}
