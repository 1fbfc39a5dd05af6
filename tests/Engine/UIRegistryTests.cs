/*
 * Tests the UI registry lookup: items are registered under their ID when their object becomes
 * active, re-keyed when the ID changes, and dropped when deactivated, and a second item with an ID
 * already taken leaves the first registered.
 */
using Dravetor.UI;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Engine
{
    [Collection("Engine")]
    public class UIRegistryTests
    {
        public UIRegistryTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// The object stays inactive until the ID is set, so the item registers under that ID when
        /// it is activated.
        /// </summary>
        static UIRegisterItem NewItem(string id)
        {
            var go = new GameObject(id);
            go.SetActive(false);
            UIRegisterItem item = go.AddComponent<UIRegisterItem>();
            item.ID = id;
            go.SetActive(true);
            return item;
        }

        [Fact]
        public void ItemIsFoundByIdWhileEnabledAndMovesWithItsId()
        {
            UIRegisterItem item = NewItem("play");
            Assert.Same(item, UIRegistry.Instance.GetItemById("play"));

            item.ID = "start";
            Assert.Null(UIRegistry.Instance.GetItemById("play"));
            Assert.Same(item, UIRegistry.Instance.GetItemById("start"));

            item.gameObject.SetActive(false);
            Assert.False(UIRegistry.Instance.HasItem("start"));
        }

        [Fact]
        public void DuplicateIdLeavesTheFirstItemRegistered()
        {
            UIRegisterItem first = NewItem("shop");
            NewItem("shop");

            Assert.Same(first, UIRegistry.Instance.GetItemById("shop"));
        }
    }
}
