/*
 * Builds the shop screen from the store's active categories, spawning one category prefab per
 * category and one item prefab per item. SetupScreen renders all categories once. StartScreen
 * clears the recorded outcomes, notes the start time and sets the navbar. StopScreen sends a
 * single store-interaction analytics event with the session length, the outcome tags and the
 * crash-log crumb trail. Purchases raised by the item renderers come back through ItemPurchased,
 * which turns each attempt into an outcome tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zeus.UI;
using Data;

namespace Zeus.UI
{
public class StoreUI : ScreenBase
{
    /// <summary>
    /// Outcome tags added during this visit; if none were added, StopScreen sends "no_purchase"
    /// instead.
    /// </summary>
    private List<string> Outcome = new List<string>();
    [SerializeField]
    private Transform StoreRoot;

    /// <summary>
    /// Cleared in StopScreen, so a black-market data callback that arrives after the screen has
    /// closed does not rebuild its items.
    /// </summary>
    bool screenActive = true;
    /// <summary>
    /// Seconds of stagger between black-market item animations: item n waits n * 0.5 s, so the item
    /// at index 2 waits 1 s.
    /// </summary>
    float blackMarketAnimationDelay = 0.5f;
    float StartTime;

    public override void SetupScreen(UIState state)
    {
        base.SetupScreen(state);
        
        StoreContentCategory[] categories = StoreContentManager.Instance.GetActiveCategories();
        foreach(var c in categories)
            RenderCategory(c);
    }

    public override void StartScreen()
    {
        base.StartScreen();
        Outcome.Clear();
        // realtimeSinceStartup ignores time scale, so the session length measures wall-clock
        // seconds.
        StartTime = Time.realtimeSinceStartup;

        // UIManager registers this handler as Action<string>, which is why it is cast that way
        // before being called with the screen name.
        Action<string> updateNavbar = (Action<string>) state.FetchHandler (UIState.EventKeys.UpdateNavbar);
        updateNavbar ("Shop");
    }

    public override void StopScreen()
    {
        base.StopScreen();
        screenActive = false;
 
        var sessionTime = Time.realtimeSinceStartup - StartTime;
        // An empty outcome list is replaced by a one-element array so the event always carries at
        // least one tag.
        Analytics.Instance.Send(AnalyticsEvents.Standard.StoreInteraction("store", sessionTime, Outcome.Count > 0 ? Outcome.ToArray() : new string[] { "no_purchase" }, CrashLog.Instance.CrumbTrail.ToArray()), null);
    }

    private void RenderCategory(StoreContentCategory category)
    {
        // Prefab paths are built from the style string, so each category style needs a matching
        // prefab under StoreAssets/Prefabs/Category; a missing one throws below.
        var template = Resources.Load<CategoryRenderer>("StoreAssets/Prefabs/Category/" + category.CategoryStyle);
        var placeholder = Resources.Load<GameObject>("StoreAssets/Prefabs/Item/Placeholder");

        if (template == null)
            throw new Exception(string.Format ("Couldn't find template {0} for category {1}", category.CategoryStyle, category.CategoryName));

        // spawn the renderering card
        var renderer = Instantiate(template) as CategoryRenderer;
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        renderer.transform.SetParent(StoreRoot, false);

        // Black-market categories render placeholders at once, then request fresh data and rebuild
        // with real items only if the request succeeds while the screen is still active.
        if (category.CategoryStyle == "BlackMarket")
        {
            // spawn placeholder items in advance so the layout doesn't shift about when the data becomes available
            foreach(var i in category.Content)
            {
                var p = Instantiate(placeholder) as GameObject;
                renderer.AttachItem(p.transform);
            }
            renderer.ProcessData(category);
            renderer.Render();

            Data.DataStore.Instance.UpdateBlackMarketData(delegate(bool success)
            {
                // check the screen is still active as this callback can happen after the screen is abandoned
                if (success && screenActive)
                {
                    // Placeholders are cleared before the real items are attached, so each entry
                    // appears only once.
                    renderer.ClearRowsAndItems();
                    int itemIndex = 0;
                    // reload with real data
                    foreach(var i in category.Content)
                    {
                        var rendereditem = RenderItem(i);
                            
                        // Animate in the items after the first, in a cascade style
                        renderer.AttachItem(rendereditem);
                        // The item at index 0 animates straight away; each later item is delayed
                        // by its index times blackMarketAnimationDelay.
                        if (itemIndex > 0)
                            rendereditem.gameObject.GetComponent<CardRenderer>().DelaySpawnAnimation(itemIndex * blackMarketAnimationDelay);

                        itemIndex++;
                    }

                    renderer.ProcessData(category);
                    renderer.Render();
                }
            });
        }
        else
        {
            // Other styles render synchronously from the data already held.
            foreach(var i in category.Content)
            {
                var rendereditem = RenderItem(i);
                renderer.AttachItem(rendereditem);
            }
            renderer.ProcessData(category);
            renderer.Render();
        }
    }

    Transform RenderItem(StoreContentItem item)
    {
        // spawn the renderering card
        var template = Resources.Load<ItemRenderer>("StoreAssets/Prefabs/Item/" + item.Style);

        // The same check as for categories: an item style without a prefab under
        // StoreAssets/Prefabs/Item throws.
        if (template == null)
            throw new Exception(string.Format ("Couldn't find template {0} for category {1}", item.Style, item.Name));

        var renderer = Instantiate(template) as ItemRenderer;
        renderer.ProcessData(item);

        // Each item renderer reports its purchase button through this event, so every rendered
        // item routes back into ItemPurchased.
        renderer.OnPurchaseItem += ItemPurchased;
        return renderer.transform;
    }

    private void ItemPurchased(StoreContentItem item)
    {
        // A non-empty IapID takes precedence and only shows a notice, so it records no outcome
        // tag.
        if (!string.IsNullOrEmpty(item.IapID))
        {
            PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Coming Soon",
                "These store items will be made available to players in the near future, keep an eye out!",
                "Ok"));
        }
        else if (!string.IsNullOrEmpty(item.PurchaseID))
        {
            // The callback flag marks an error. On success, backend data is refreshed through the
            // UpdateBackendData handler if one is registered.
            var purchaseSuccessful = MetaPurchaseManager.Instance.RequestPurchase(item.PurchaseID, delegate(bool error)
            {
                if (!error)
                {
                    Outcome.AddUnique("meta_purchase_made");
                    Action updateData = (Action) state.FetchHandler (UIState.EventKeys.UpdateBackendData);
                    if (updateData != null)
                        updateData();
                }

                else
                {
                    Outcome.AddUnique("meta_purchase_incomplete");
                    Debug.LogError(ServerDataManager.Instance.GetErrorString());
                }
            });

            // A false return is logged as unaffordable and tagged restricted, separately from any
            // later callback result.
            if (!purchaseSuccessful)
            {
                Debug.LogError("Can't afford item");
                Outcome.AddUnique("meta_purchase_restricted");
            }
        }
        else
        {
            // An item with neither an IapID nor a PurchaseID is tagged invalid.
            Outcome.AddUnique("purchase_invalid");
        }
    }
}
}
