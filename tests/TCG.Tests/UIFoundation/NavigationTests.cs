using System.Collections.Generic;
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;
using TCG.Controller;
using TCG.Swiping;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class NavigationTests : GameTest
    {
        public class TestView : ViewController
        {
            public ViewType type;
            public readonly List<ViewStatus> Statuses = new List<ViewStatus>();

            public override ViewType Type
            {
                get { return type; }
            }

            protected override void Awake()
            {
                base.Awake();
                OnShowingEvent += v => Statuses.Add(ViewStatus.Showing);
                OnShownEvent += v => Statuses.Add(ViewStatus.Shown);
                OnHidingEvent += v => Statuses.Add(ViewStatus.Hiding);
                OnHiddenEvent += v => Statuses.Add(ViewStatus.Hidden);
            }
        }

        public NavigationTests()
        {
            RootController.Create(BundledProperties);
        }

        private static TestView MakeTab(GameObject parent, ViewController.ViewType type)
        {
            var view = SceneKit.Child(parent, type.ToString()).AddComponent<TestView>();
            view.type = type;
            return view.Set("isPagerTab", true);
        }

        private static NavigationController MakeNavigation(GameObject navigationObject, params ViewController[] views)
        {
            return navigationObject.AddComponent<NavigationController>()
                .Set("background", SceneKit.Child(navigationObject, "Background").AddComponent<Image>())
                .Set("canvasGroup", navigationObject.AddComponent<CanvasGroup>())
                .Set("viewControllers", new List<ViewController>(views));
        }

        private static TabBarButton MakeButton(GameObject parent, ViewController.ViewType type)
        {
            var go = SceneKit.Child(parent, type + "Button");
            return go.AddComponent<TabBarButton>()
                .Set("type", type)
                .Set("button", go.AddComponent<Button>())
                .Set("activeGraphics", SceneKit.Child(go, "Active"))
                .Set("inactiveGraphics", SceneKit.Child(go, "Inactive"))
                .Set("badgeRoot", SceneKit.Child(go, "Badge"))
                .Set("badgeText", SceneKit.Child(go, "BadgeText").AddComponent<TextMeshProUGUI>())
                .Set("exclamationBadgeRoot", SceneKit.Child(go, "Exclamation"));
        }

        [Fact]
        public void ShowingAViewGoesShowingThenShownHidesThePreviousOneAndMarksItsTab()
        {
            var root = SceneKit.Inactive("Canvas");
            var navigationObject = SceneKit.Child(root, "Navigation");
            var campaign = MakeTab(navigationObject, ViewController.ViewType.Campaign);
            var shop = MakeTab(navigationObject, ViewController.ViewType.Shop);
            var info = SceneKit.Child(navigationObject, "CardInfo").AddComponent<TestView>();
            info.type = ViewController.ViewType.CardInfo;
            var transition = info.gameObject.AddComponent<UIAnimation>().Set("duration", 0.3f);
            transition.enabled = false;
            info.Set("openTransition", transition);
            var navigation = MakeNavigation(navigationObject, campaign, shop, info);

            var barObject = SceneKit.Child(root, "TabBar");
            var campaignButton = MakeButton(barObject, ViewController.ViewType.Campaign);
            var shopButton = MakeButton(barObject, ViewController.ViewType.Shop);
            var cardsButton = MakeButton(barObject, ViewController.ViewType.CardCollection);
            var tournamentButton = MakeButton(barObject, ViewController.ViewType.Tournament);
            barObject.AddComponent<TabBarController>()
                .Set("navigationController", navigation)
                .Set("tabButtons", new List<TabBarButton> { campaignButton, shopButton, cardsButton, tournamentButton })
                .Set("campaignButton", campaignButton)
                .Set("storeButton", shopButton)
                .Set("cardsButton", cardsButton)
                .Set("tournamentButton", tournamentButton)
                .Set("canvasGroup", barObject.AddComponent<CanvasGroup>())
                .Set("animator", barObject.AddComponent<Animator>());
            root.SetActive(true);
            EngineLoop.Step();
            // Start sets every badge: endurance is still locked for a new player, so the campaign tab has none.
            Assert.False(campaignButton.transform.Find("Exclamation").gameObject.activeSelf);

            // A view with an open transition is Shown once the transition has played.
            navigation.Show(ViewController.ViewType.CardInfo);
            Assert.Equal(ViewStatus.Showing, info.ViewStatus);
            Assert.True(EngineLoop.RunUntil(() => info.ViewStatus == ViewStatus.Shown, 2f));

            navigation.Show(ViewController.ViewType.Campaign);
            Assert.Equal(new[] { ViewStatus.Showing, ViewStatus.Shown }, campaign.Statuses);
            Assert.Equal(new[] { ViewStatus.Showing, ViewStatus.Shown, ViewStatus.Hiding, ViewStatus.Hidden }, info.Statuses);
            Assert.False(info.gameObject.activeSelf);
            Assert.True(IsMarked(campaignButton));

            // Between two tabs the pager scrolls, and the bar marks the tab that ends up shown.
            navigation.Show(ViewController.ViewType.Shop);
            Assert.True(EngineLoop.RunUntil(() => shop.ViewStatus == ViewStatus.Shown, 5f));
            Assert.Equal(new[] { ViewStatus.Showing, ViewStatus.Shown, ViewStatus.Hiding, ViewStatus.Hidden }, campaign.Statuses);
            Assert.Same(shop, navigation.CurrentView);
            Assert.True(IsMarked(shopButton));
            Assert.False(IsMarked(campaignButton));
        }

        [Fact]
        public void ASwipePastTheFirstTabSnapsBackAPagerThatTheDragMoved()
        {
            var root = SceneKit.Inactive("Canvas");
            var navigationObject = SceneKit.Child(root, "Navigation");
            var campaign = MakeTab(navigationObject, ViewController.ViewType.Campaign);
            var shop = MakeTab(navigationObject, ViewController.ViewType.Shop);
            var navigation = MakeNavigation(navigationObject, campaign, shop);
            root.SetActive(true);
            EngineLoop.Step();
            var swipes = navigationObject.AddComponent<ViewSwipeHandler>();
            EngineLoop.Step();
            float pager = -1f;
            navigation.PagerPositionChangedEvent += (from, to) => pager = to;
            navigation.Show(ViewController.ViewType.Campaign);
            Assert.True(EngineLoop.RunUntil(() => campaign.ViewStatus == ViewStatus.Shown, 5f));

            // The finger goes right, where no tab is, then back part of the way, which moves the
            // pager toward the shop. A fast drag's end reaches the handler as a swipe alone.
            var drag = new PointerEventData(EventSystem.current) { pointerId = 1, position = new Vector2(500, 300) };
            swipes.OnBeginDrag(drag);
            foreach (float move in new[] { 400f, -300f })
            {
                drag.delta = new Vector2(move, 0);
                drag.position += drag.delta;
                swipes.OnDrag(drag);
            }
            Assert.True(pager > 0f);
            swipes.OnSwipe(new SwipeEventData(EventSystem.current) { pointerId = 1, start = new Vector2(500, 300), end = drag.position });
            Assert.True(EngineLoop.RunUntil(() => pager == 0f && campaign.ViewStatus == ViewStatus.Shown, 5f));
        }

        private static bool IsMarked(TabBarButton button)
        {
            return button.transform.Find("Active").gameObject.activeSelf && !button.transform.Find("Inactive").gameObject.activeSelf;
        }
    }
}
