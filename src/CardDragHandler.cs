/*
 * Lets the player drag a card button onto the play field and drop it there. On drag start it
 * builds a floating copy of the card image, placement markers (half-transparent troop previews at
 * formation offsets, or AoE images scaled to the card's ranges) and an info label, all parented to
 * the enclosing canvas. While dragging, a pointer past the friendly-side entry column shows the
 * markers and label at a spawn-rule-validated, fine-grid-snapped point; otherwise only the icon
 * follows the pointer. On release it raycasts and hands the snapped world position to the first
 * receiver hit, or deselects the card. Init must run before any drag, since the handler uses the
 * client state, gameplay UI and label prefab it sets.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zeus.Simulation;
using TMPro;

[RequireComponent(typeof(UnitSelectionButton))]
[RequireComponent(typeof(Button))]
public class CardDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // Public Fields

    public Sprite reticule = null;

    /// <summary>
    /// Replaces the half-transparent white set just before it on AoE markers, so their transparency
    /// comes from this tint's alpha.
    /// </summary>
    public Color ReticuleTintColor = Color.white;

    // Private Fields

    private GameObject icon;
    /// <summary>
    /// Canvas rect used as the plane onto which screen pointer positions are projected into world
    /// space.
    /// </summary>
    private RectTransform plane;
    private Button buttonComponent;
    private UnitSelectionButton cardSelectionButton;

    private Zeus.ClientState clientState;
    private Zeus.UI.GameplayUI gameplayUI;

    private GameObject labelPrefab;
    private TextMeshPro infoLabel;
    private GameObject infoLabelRoot;

    /// <summary>
    /// Parallel to markerOffsets: marker i is placed at the snapped point plus offset i, so both
    /// lists must grow and shrink together.
    /// </summary>
    private readonly List<GameObject> markers = new List<GameObject>();
    private readonly List<Vector3> markerOffsets = new List<Vector3>();
    /// <summary>
    /// Set only when an AoE marker is created; on release it decides whether a temporary reticle is
    /// requested.
    /// </summary>
    private bool isUsingReticule;
    /// <summary>
    /// Gates OnDrag and OnEndDrag so that a drag refused in OnBeginDrag has no effect.
    /// </summary>
    private bool isDragActive;

    public void Init(Zeus.ClientState state, Zeus.UI.GameplayUI gameplayUI)
    {
        clientState = state;
        this.gameplayUI = gameplayUI;
        // If the prefab is not found, no info label is created during drags.
        labelPrefab = Resources.Load<GameObject>("SpawnPreviews/UnitInfoLabel");
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Destroys whatever an earlier drag left behind before deciding whether this drag may
        // start.
        ResetDragState();
        if (!buttonComponent.interactable || cardSelectionButton.currentForm == UnitSelectionButton.InformationForm.Recharge)
        {
            return;
        }

        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
        {
            return;
        }

        // Troop markers come before AoE markers, and the markers and icon must exist before
        // SetDraggedPosition places them.
        plane = canvas.transform as RectTransform;
        isDragActive = true;

        if (labelPrefab != null)
        {
            infoLabelRoot = Instantiate(labelPrefab);
            infoLabel = infoLabelRoot.GetComponentInChildren<TextMeshPro>();
            infoLabelRoot.SetActive(false);
        }
        cardSelectionButton.OnBeginDrag();

        SetTroopMarkers(canvas);
        SetAoeMarkers(canvas);
        CreateDraggableCardIcon(canvas);
        SetDraggedPosition(eventData);
        SetCardInfo();
    }

    private void SetAoeMarkers(Canvas canvas)
    {
        // A range produces a marker only when both of its components are positive, so a card gets
        // zero, one or two AoE markers.
        if (cardSelectionButton.Range1.x > 0 && cardSelectionButton.Range1.y > 0)
        {
            CreateMarkersForSelectedSpell(canvas, cardSelectionButton.Range1);
        }
        if (cardSelectionButton.Range2.x > 0 && cardSelectionButton.Range2.y > 0)
        {
            CreateMarkersForSelectedSpell(canvas, cardSelectionButton.Range2);
        }

        //must go after AoE markers, so that AoE markers don't dissapear over it after UpdatePosition()
        infoLabelRoot.transform.SetParent(canvas.transform, false);
    }

    private void SetTroopMarkers(Canvas canvas)
    {
        if (cardSelectionButton.TroopCount > 0)
        {
            CreateMarkersForSelectedTroopCard(canvas);
        }
    }

    private void ResetDragState()
    {
        isUsingReticule = false;
        isDragActive = false;
        if (icon != null)
        {
            Destroy(icon);
            icon = null;
        }
        if (infoLabelRoot != null)
        {
            Destroy(infoLabelRoot);
            infoLabelRoot = null;
            infoLabel = null;
        }
        if (markers.Count > 0)
        {
            ClearMarkers();
        }
    }

    /// <summary>
    /// The icon, label and markers are parented to the canvas rather than to this object, so they
    /// are destroyed explicitly here.
    /// </summary>
    private void OnDestroy()
    {
        if (icon != null)
        {
            Destroy(icon);
        }
        if (infoLabelRoot != null)
        {
            Destroy(infoLabelRoot);
        }
        if (markers.Count > 0)
        {
            ClearMarkers();
        }
    }

    private void CreateDraggableCardIcon(Canvas canvas)
    {
        icon = new GameObject("icon");
        icon.transform.SetParent(canvas.transform, false);
        icon.transform.SetAsLastSibling();

        var image = icon.AddComponent<Image>();
        // Keeping the icon out of raycasts lets the release raycast find what lies under the
        // pointer instead of the icon.
        image.raycastTarget = false;
        image.sprite = GetComponent<Image>().sprite;

        var rectTransform = icon.GetComponent<RectTransform>();
        var innerRect = GetComponent<RectTransform>();
        rectTransform.sizeDelta = innerRect.sizeDelta;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragActive)
        {
            return;
        }
        SetDraggedPosition(eventData);
    }

    Zeus.Simulation.GridVector GetFriendlySideEntryPoint(bool isSecondPlayer)
    {
        // Player 1 uses column PlayingField.Left * 25; player 2 mirrors it. For example, with that
        // product at 50 and a field size of 400, player 2 gets column 349.
        return new Zeus.Simulation.GridVector(isSecondPlayer ? (ZeusSimulation.playingFieldSize - 1 - Zeus.SpawnRulesData.PlayingField.Left * 25) : Zeus.SpawnRulesData.PlayingField.Left * 25, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragActive)
        {
            return;
        }
        isDragActive = false;
        if (icon != null)
        {
            // Troop cards never request a reticle; for other cards it is placed at the first
            // marker's current position, with Range1.
            if (isUsingReticule && cardSelectionButton.CardType != Zeus.Cards.CardType.TroopCard)
            {
                bool isSecondPlayer = cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2;
                var friendlySideEntryPoint = GetFriendlySideEntryPoint(isSecondPlayer);
                var friendlySideEntryPointInWorld = Zeus.Gameplay.MapHelper.GridToWorldPosition(friendlySideEntryPoint, isSecondPlayer);

                Vector3 globalMousePos;
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(plane, eventData.position, eventData.pressEventCamera, out globalMousePos))
                {
                    if (globalMousePos.x >= friendlySideEntryPointInWorld.x)
                    {
                        gameplayUI.CreateTemporaryReticleForCardId(cardSelectionButton.CardId, cardSelectionButton.Range1, markers[0].GetComponent<RectTransform>().position);
                    }
                }
            }

            Destroy(icon);
            icon = null;
        }

        if (infoLabelRoot != null)
        {
            Destroy(infoLabelRoot);
            infoLabelRoot = null;
            infoLabel = null;
        }

        // When a readiness filter exists and its fill is at least 0.05, the drop is abandoned
        // without any raycast.
        if (cardSelectionButton.readinessFilter != null && cardSelectionButton.readinessFilter.fillAmount >= 0.05f)
        {
            cardSelectionButton.OnDeselect();
            ClearMarkers();
        }
        else
        {
            var results = new List<RaycastResult>();

            EventSystem.current.RaycastAll(eventData, results);// <-- this is the only reason why CardDragHandler requires EventSystem ;)

            if (results.Count > 0)
            {
                // Results are visited in the event system's order; a receiver on an object wins
                // over a canceller on the same object, and reaching the end of the list deselects
                // the card.
                foreach (RaycastResult result in results)
                {
                    var go = result.gameObject;
                    var receiver = go.GetComponent<ICardDragReciever>();
                    var card = go.GetComponent<ICardDragCanceller>();
                    if (receiver != null)
                    {
                        var worldPosition = Zeus.Gameplay.MapHelper.SnapWorldPositionToFineGrid(result.worldPosition, cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2);
                        receiver.OnCardDragged(worldPosition, cardSelectionButton.CardId, cardSelectionButton.PlayableAbilityType);
                        // Markers are cleared right away only for hero spawn abilities; in the
                        // other receiver cases the card stays selected with its markers in place.
                        if (cardSelectionButton.PlayableAbilityType == UnitSelectionButton.AbilityType.HeroSpawnAbility)
                        {
                            ClearMarkers();
                        }
                        return;
                    }
                    if (card != null && card.ShouldCancel(cardSelectionButton.CardId))
                    {
                        cardSelectionButton.OnDeselect();
                        ClearMarkers();
                        return;
                    }
                }
            }
            cardSelectionButton.OnDeselect();
            ClearMarkers();
        }
    }

    void Awake()
    {
        buttonComponent = GetComponent<Button>();
        cardSelectionButton = GetComponent<UnitSelectionButton>();
        // The overloads of ClearMarkers below only exist so that each event's signature can be
        // subscribed to.
        cardSelectionButton.onRechargeEnded += ClearMarkers;
        cardSelectionButton.onCleanUp += ClearMarkers;
        cardSelectionButton.onIconized += ClearMarkers;

        cardSelectionButton.onCardCancelled += ClearMarkers;
    }

    /// <summary>
    /// Checks the object itself, then each ancestor in turn; returns null for a null object or when
    /// no match is found.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;

        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        var t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }

    void SetDraggedPosition(PointerEventData data)
    {
        Vector3 globalMousePos;
        // If the pointer cannot be projected onto the canvas plane, nothing moves this frame.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(plane, data.position, data.pressEventCamera, out globalMousePos))
        {
            bool isSecondPlayer = cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2;

            var friendlySideEntryPoint = GetFriendlySideEntryPoint(isSecondPlayer);
            var friendlySideEntryPointInWorld = Zeus.Gameplay.MapHelper.GridToWorldPosition(friendlySideEntryPoint, isSecondPlayer);

            // The comparison is made in world x, after converting the mirrored entry column with
            // the same faction flag.
            if (globalMousePos.x >= friendlySideEntryPointInWorld.x)
            {
                UpdateShowingMarkers(globalMousePos, isSecondPlayer);
            }
            else
            {
                UpdateNonShowingMarkers(globalMousePos);
            }
        }
    }

    /// <summary>
    /// Outside the placement area only the dragged card image follows the pointer; markers and
    /// label are hidden.
    /// </summary>
    private void UpdateNonShowingMarkers(Vector3 globalMousePos)
    {
        foreach (var marker in markers)
        {
            marker.gameObject.SetActive(false);
        }

        if (icon != null && !icon.activeSelf)
        {
            icon.SetActive(true);
        }

        if (infoLabelRoot != null && infoLabelRoot.activeSelf)
        {
            infoLabelRoot.SetActive(false);
        }

        if (icon != null)
        {
            RectTransform rect = icon.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.position = globalMousePos;
            }
        }
    }

    private void UpdateShowingMarkers(Vector3 globalMousePos, bool isSecondPlayer)
    {
        // Round-trips through grid space so the spawn rules can move the point to a valid cell for
        // this placement type and faction; the preview therefore shows where the card would land,
        // not the raw pointer.
        var gridMousePos = Zeus.Gameplay.MapHelper.WorldToGridPosition(globalMousePos, isSecondPlayer);
        gridMousePos = clientState.SpawnRules.GetValidPosition(gridMousePos, cardSelectionButton.PlacementType, cardSelectionButton.PlayerFaction);
        globalMousePos = Zeus.Gameplay.MapHelper.GridToWorldPosition(gridMousePos, isSecondPlayer);

        //move markers in fine grid
        globalMousePos = Zeus.Gameplay.MapHelper.SnapWorldPositionToFineGrid(globalMousePos, cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2);

        for (int i = 0; i < markers.Count; i++)
        {
            var marker = markers[i];
            if (!marker.activeSelf)
            {
                marker.gameObject.SetActive(true);
            }
            RectTransform rect = marker.GetComponent<RectTransform>();
            rect.position = globalMousePos + markerOffsets[i];
        }

        // Here the label is shown and used with no null check on infoLabelRoot.
        if (!infoLabelRoot.activeSelf)
        {
            infoLabelRoot.SetActive(true);
        }
        infoLabelRoot.GetComponent<RectTransform>().position = globalMousePos;

        if (icon.activeSelf)
        {
            icon.SetActive(false);
        }
    }


    private void ClearMarkers(UnitSelectionButton button)
    {
        ClearMarkers();
    }
    private void ClearMarkers(int id)
    {
        ClearMarkers();
    }
    /// <summary>
    /// Destroys markers from the end so RemoveAt never shifts an unvisited index; the label is only
    /// hidden, not destroyed, so a drag still in progress can show it again.
    /// </summary>
    private void ClearMarkers()
    {
        markerOffsets.Clear();
        for (int i = markers.Count - 1; i >= 0; i--)
        {
            var marker = markers[i];
            Destroy(marker);
            markers.RemoveAt(i);
        }

        gameplayUI.ClearTemporaryReticleForCardId(cardSelectionButton.CardId);

        Destroy(icon);
        icon = null;
        if (infoLabelRoot != null)
        {
            infoLabelRoot.gameObject.SetActive(false);
        }
    }

    //AoE markers
    private void CreateMarkersForSelectedSpell(Canvas canvas, GridVector range)
    {
        // This flag also makes OnEndDrag use markers[0] as the reticle position.
        isUsingReticule = true;
        GameObject marker = new GameObject("AoE Marker");
        marker.transform.SetParent(canvas.transform, false);
        marker.transform.SetAsLastSibling();

        var image = marker.AddComponent<Image>();
        image.color = new Color(1, 1, 1, 0.5f);
        image.raycastTarget = false;
        image.sprite = reticule;
        image.color = ReticuleTintColor;
        // Native size gives sizeDelta in sprite pixels, the base that the range scaling below
        // starts from.
        image.SetNativeSize();

        RectTransform markerRect = image.GetComponent<RectTransform>();

        var scaleFactor = canvas.scaleFactor;
        var sizeDelta = markerRect.sizeDelta;
        // Measures how many world units the native pixel size spans, then scales by the canvas
        // factor.
        var screenMoveVector = Camera.main.ScreenToWorldPoint(sizeDelta) - Camera.main.ScreenToWorldPoint(Vector3.zero);
        Vector3 uiMoveVector = scaleFactor * screenMoveVector;
        var newRange = Zeus.Gameplay.MapHelper.GridToWorld(range) * 2;
        // New size equals native size times world range divided by world span. With 100 px
        // spanning 4 units and a range of 3 units (6 after doubling), the marker becomes 100 * 6 /
        // 4 = 150 px.
        var newRangeX = (sizeDelta.x * ((newRange.x) / uiMoveVector.x));
        var newRangeY = (sizeDelta.y * ((newRange.y) / uiMoveVector.y));
        markerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newRangeX);
        markerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newRangeY);

        markers.Add(marker);

        // A zero offset centres the AoE marker on the snapped point.
        markerOffsets.Add(Vector3.zero);
    }

    //troops
    private void CreateMarkersForSelectedTroopCard(Canvas canvas)
    {
        var canvasRect = canvas.GetComponent<RectTransform>();

        // The formation is built around grid zero, and each offset is measured from that origin's
        // UI point, so the whole group can be moved to any snapped point.
        var originPoint = Zeus.Simulation.GridVector.zero;
        bool isSecondPlayer = cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2;

        var worldMiddle = Zeus.Gameplay.MapHelper.GridToWorldPosition(originPoint, isSecondPlayer);
        var screenPointOrigin = WorldToUI(worldMiddle, canvasRect);
        var count = cardSelectionButton.TroopCount;

        Zeus.Simulation.PositioningHelper.StandardPositions standardPositionsForTroops = PositioningHelper.GenerateStandardPositions(originPoint, count, null, isSecondPlayer);

        // Without positions or a valid troop id no troop markers are made, and later placement
        // code then has nothing to move.
        if (standardPositionsForTroops.unitPositions == null)
        {
            return;
        }

        var troopId = cardSelectionButton.TroopId;
        if (troopId == -1)
        {
            return;
        }

        // Picks the HD or SD subfolder according to the quality manager.
        var qualitySubfolder = Dravetor.Patterns.UnitySingleton<Zeus.QualityManager>.Instance.IsHD ? "HD" : "SD";
        // Path is SpawnPreviews/HD/<troopId> or SpawnPreviews/SD/<troopId>, depending on quality.
        Sprite unitSprite = Resources.Load<Sprite>("SpawnPreviews/" + qualitySubfolder + "/" + troopId);

        // Falls back to the card's own image and logs an error when there is no preview sprite.
        if (unitSprite == null)
        {
            //fallback
            unitSprite = GetComponent<Image>().sprite;
            logger.Error("Cannot find preview for troop: " + troopId);
        }

        for (int i = 0; i < standardPositionsForTroops.unitPositions.Length; i++)
        {
            GridVector unitPosition = standardPositionsForTroops.unitPositions[i];
            var marker = new GameObject("unitIcon");
            SetupMarker(marker, canvas, unitPosition, canvasRect, screenPointOrigin, unitSprite);
        }

        // Hidden until the pointer first reaches the friendly side, where UpdateShowingMarkers
        // shows it.
        if (infoLabelRoot != null)
        {
            infoLabelRoot.SetActive(false);
            infoLabelRoot.transform.SetParent(canvas.transform, false);
        }
    }

    /// <summary>
    /// Shows the localised name plus a 1-based level: CardLevel 0 reads "lvl 1". Needs infoLabel,
    /// which exists only when the label prefab loaded.
    /// </summary>
    private void SetCardInfo()
    {
        var cardId = cardSelectionButton.CardId;

        var cardName = LocalisationManager.Instance.LookupString(string.Format(cardNameLocalisedText, cardId));
        var level = cardSelectionButton.CardLevel + 1;
        var labelText = string.Format("{0}\nlvl {1}", cardName, level);
        infoLabel.SetText(labelText);
    }

    private void SetupMarker(GameObject marker, Canvas canvas, GridVector position, RectTransform canvasRect, Vector3 screenPointOrigin, Sprite previewSprite)
    {
        marker.transform.SetParent(canvas.transform, false);
        marker.transform.SetAsLastSibling();

        var image = marker.AddComponent<Image>();
        image.raycastTarget = false;
        image.sprite = previewSprite;
        image.SetNativeSize();
        // Troop previews stay half-transparent; this colour is set after SetNativeSize and is not
        // replaced.
        image.color = new Color(1, 1, 1, 0.5f);
        
        markers.Add(marker);

        Vector3 worldPosition = Zeus.Gameplay.MapHelper.GridToWorldPosition(position, cardSelectionButton.PlayerFaction == Zeus.Messaging.Faction.Player2);
        Vector3 screenPoint = WorldToUI(worldPosition, canvasRect);
        // Offsets are appended in the same order as markers, which keeps the two lists aligned.
        Vector3 offset = screenPoint - screenPointOrigin;

        markerOffsets.Add(offset);
    }

    /// <summary>
    /// Maps a viewport position (0 to 1) to canvas coordinates centred on the canvas middle, scaled
    /// by the canvas's localScale. With a width of 1080, viewport x 0.75 and scale 1, x becomes
    /// 0.75 * 1080 - 540 = 270; z is always 0.
    /// </summary>
    private static Vector3 WorldToUI(Vector3 worldPosition, RectTransform canvasRect)
    {
        // Vector position (percentage from 0 to 1) of the object in the canvas
        Vector3 ViewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

        return new Vector2(
            canvasRect.localScale.x * ((ViewportPosition.x * canvasRect.sizeDelta.x) - canvasRect.sizeDelta.x * 0.5f),
            canvasRect.localScale.y * ((ViewportPosition.y * canvasRect.sizeDelta.y) - canvasRect.sizeDelta.y * 0.5f));
    }

    static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CardDragHandler));
    /// <summary>
    /// Format key for card names; the card id replaces the placeholder, as in card.name.7.
    /// </summary>
    private static readonly string cardNameLocalisedText = "card.name.{0}";
}
