/*
 * Builds a carousel of the visible arenas, one cloned item per arena, picks a starting selection
 * and shows the cards the selected arena offers. Start clones the template for each arena, routes
 * each item's join and cancel events to this screen, and subscribes to the carousel's index and
 * scroll events. FillAvailableCards rebuilds the card panel whenever the index changes. Join
 * presses are gated by buttonAlreadyPressed until a cancel. Arenas with index above 0 go to
 * matchmaking once queued server requests have drained, and the rest load the launcher scene for
 * the tutorial. Update eases carousel spacing toward targetSpacing in fixed steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.UI;

public class ArenaSelectUI : ScreenBase
{
    [SerializeField]
    private Carousel ArenaSelectCarousel;

    [SerializeField]
    private ArenaItemController ArenaItemTemplate;

    [SerializeField]
    private CanvasGroup AvailableCards;

    [SerializeField]
    private Transform AvailableCardList;

    [SerializeField]
    private Transform CardPanel;

    [SerializeField]
    private float ScrollAwaySpeed = 5.0f;

    private ArenaDefinition activeArena;
    private bool isJoiningGame;
    private Dictionary<int, ArenaItemController> arenaLookup = new Dictionary<int, ArenaItemController>();
    private ArenaDefinition[] arenas ;
    private bool buttonAlreadyPressed;
    private float targetSpacing;
    
    [SerializeField]
    private string MatchmakingUIName = "MatchmakingUI";

    void Start()
    {
        // The template stays hidden so only its clones show, and each clone is re-enabled right
        // after Instantiate.
        ArenaItemTemplate.gameObject.SetActive(false);

        // Only visible definitions are kept, so every entry gets an item, and FillAvailableCards
        // indexes this array with the carousel's index.
        arenas = ArenaController.Instance.GetArenas().Where(definition => definition.isVisible).ToArray();

        int gold = MonoSingletonAuto<ProfileManager>.Instance.Gold();
        int rank = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank;

        int initialSelectedIndex = 0;

        // Tracks the highest arena rank the player has reached so far. Starting at -1 lets a rank
        // 0 arena qualify. For example, player rank 3 with arenas of rank 0, 2 and 5 ends on the
        // rank 2 item. The test is strictly greater, so the first of several equal ranks wins.
        int lastSelected = -1;
        foreach (var definition in arenas)
        {
            if (definition.isVisible)
            {
                var item = Instantiate(ArenaItemTemplate);
                item.gameObject.SetActive(true);
                
                item.OnJoinButtonPressed += ArenaJoinButtonPressed;
                item.OnCancelButtonPressed += ArenaCancelButtonPressed;
                
                // The two flags say whether the player's rank meets the arena's rank and whether
                // their gold covers its wager.
                item.Render(definition, rank >= definition.rank, gold >= definition.wager);

                int index = ArenaSelectCarousel.AddItem(item.transform, false);
                // Keyed by definition.index, so a repeated index overwrites the earlier item.
                arenaLookup[definition.index] = item;

                if (rank >= definition.rank && definition.rank > lastSelected)
                {
                    lastSelected = Math.Max(lastSelected, definition.rank);
                    initialSelectedIndex = index;
                }

            }
        }

        ArenaSelectCarousel.RefreshLayout();

        ArenaSelectCarousel.OnIndexChanged += CarouselIndexChanged;
        ArenaSelectCarousel.OnScrollValueChanged += CarouselScrollValueChanged;

        FillAvailableCards(initialSelectedIndex);

        ArenaSelectCarousel.SelectedIndex = initialSelectedIndex;
    }

    private void CarouselScrollValueChanged(float obj)
    {
        // Maps the scroll value to card opacity. 0 gives alpha 1, 0.25 gives (0.75 * 2) - 1 = 0.5,
        // and anything from 0.5 upward clamps to 0.
        AvailableCards.alpha = Mathf.Clamp01(((1.0f - obj) * 2.0f) - 1.0f);
    }

    private void CarouselIndexChanged(int obj)
    {
        FillAvailableCards(obj);
    }

    void FillAvailableCards(int index)
    {
        // Unity's Destroy takes effect later in the frame, so childCount and the child order stay
        // stable while this loop runs.
        for (int i = 0; i < AvailableCardList.transform.childCount; i++)
        {
            Destroy(AvailableCardList.transform.GetChild(i).gameObject);
        }

        // The panel is hidden only when the list is null. An empty, non-null list still shows an
        // empty panel.
        CardPanel.gameObject.SetActive(arenas[index].cardsAvailable != null);

        if (arenas[index].cardsAvailable != null)
        {
            foreach (var card in arenas[index].cardsAvailable)
            {
                var reference = new FrontendCardReference(card + "_0");

                var newOb = new GameObject(reference.FriendlyName, typeof(Image));

                var image = newOb.GetComponent<Image>();
                image.sprite = Resources.Load<Sprite>(reference.ImagePath);
                // Each card image is sized to a fixed 164 by 218.
                image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 164);
                image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 218);

                newOb.transform.SetParent(AvailableCardList.transform, false);
            }
        }

    }

    public void SetWaitingForGameVisibility(bool isWaiting)
    {
    }

    public void NavigateBack()
    {
        // The back handler comes from this screen's state and is called with a null callback.
        // Nothing happens when no handler is registered.
        var handler = (Action<UIManager.OnScreenLoaded>) state.FetchHandler(UIState.EventKeys.NavigateBack);

        if (handler != null)
        {
            handler(null);
        }
    }

	void ArenaCancelButtonPressed(ArenaDefinition arena)
    {
        var launcher = FindObjectOfType<GameLaunchFlowController>();

        // Clearing both flags lets the join button start a new attempt after a cancel, whether or
        // not a launcher is found.
        isJoiningGame = false;
        buttonAlreadyPressed = false;

        if (launcher != null)
        {
            launcher.CancelMatchmaking();
        }
    }

    void ArenaJoinButtonPressed(ArenaDefinition arena)
    {
        // buttonAlreadyPressed is reset only by cancel, so further join or tutorial presses on
        // this screen are ignored until then.
        if(!buttonAlreadyPressed)
        {
            buttonAlreadyPressed = true;

            // Arena index decides the route: above 0 goes to matchmaking, and 0 or below starts
            // the tutorial game.
            if (arena.index > 0)
            {
                StartCoroutine(JoinGame(arena));
            }
            else
            {
                StartCoroutine(TutorialGame());
            }
        }
    }

    private IEnumerator JoinGame(ArenaDefinition arena)
    {
        if (isJoiningGame) // Check to see if we have already called the function (yielding is involved, so multiple calls are possible).
        {
            yield break;
        }
        isJoiningGame = true;

        // ensure that all unsent network requests (like setting favourite deck) are sent before we take our snapshot of profile data
        while (MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        // Decks are fetched only after the request queue is empty, so the snapshot includes the
        // changes that were just sent.
        MonoSingletonAuto<ProfileManager>.Instance.FetchDecks(false);
        activeArena = arena;

        var uiManager = FindObjectOfType<UIManager>();

        uiManager.ShowNewScreen(MatchmakingUIName, (sceenBase) =>
        {
            // When the new screen is not a MatchmakingUIController, the cast gives null and
            // matchmaking is not started.
            var matchmakingUI = sceenBase as MatchmakingUIController;

            if (matchmakingUI != null)
            {
                matchmakingUI.StartMatchmaking(arena);
            }

        });

        // The guard is cleared right after ShowNewScreen, so it only covers the wait for the
        // request queue.
        isJoiningGame = false;
        yield break;
    }
    private IEnumerator TutorialGame()
    {

        // The scene is loaded additively, and the coroutine waits for it so the controller exists
        // before FindObjectOfType.
        yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
        GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
        controller.JoinTutorialGame();
    }

    private void Update()
    {
        // Moves Spacing by ScrollAwaySpeed each frame and snaps it once it is close. With speed 5,
        // spacing 0 and target 12, it goes 5, then 10, and the gap of 2 then snaps it to 12. A gap
        // of ScrollAwaySpeed or less is left as it is.
        if (Math.Abs(targetSpacing - ArenaSelectCarousel.Spacing) > ScrollAwaySpeed)
        {
            ArenaSelectCarousel.Spacing += targetSpacing > ArenaSelectCarousel.Spacing ? ScrollAwaySpeed : -ScrollAwaySpeed;

            if (Mathf.Abs(targetSpacing - ArenaSelectCarousel.Spacing) < ScrollAwaySpeed)
            {
                ArenaSelectCarousel.Spacing = targetSpacing;
            }
        }
    }
}
