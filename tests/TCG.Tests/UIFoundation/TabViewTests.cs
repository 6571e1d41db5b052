using System.Collections.Generic;
using TCG.UI.TabSystem;
using UnityEngine;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class TabViewTests : GameTest
    {
        [Fact]
        public void OnlyTheDefaultTabsContentShowsAtStart_ATappedTabShowsItsContentAlone()
        {
            var root = SceneKit.Inactive("Tabs");
            root.AddComponent<CanvasGroup>();
            var buttons = new List<TabButtonView>();
            var contents = new List<TabContentView>();
            for (int i = 0; i < 3; i++)
            {
                buttons.Add(SceneKit.Child(root, "Button" + i).AddComponent<TabButtonView>());
                // Every content is active in the scene.
                contents.Add(SceneKit.Child(root, "Content" + i).AddComponent<TabContentView>());
            }
            root.AddComponent<TabView>().Set("orderedTabButtonViews", buttons).Set("orderedTabContentViews", contents).Set("defaultTab", buttons[1]);
            root.SetActive(true);
            Assert.Equal(new[] { false, true, false }, contents.ConvertAll(c => c.gameObject.activeSelf));

            buttons[2].OnClicked();
            Assert.Equal(new[] { false, false, true }, contents.ConvertAll(c => c.gameObject.activeSelf));
        }
    }
}
