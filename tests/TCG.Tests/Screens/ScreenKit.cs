using System;
using System.Collections.Generic;
using System.Reflection;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TCG.Tests.Screens
{
    /// <summary>
    /// Builds what a screen's scene would hold: objects, their components and serialized fields,
    /// the alert controller with its alerts, and a record of the scene the game loads next.
    /// </summary>
    internal static class ScreenKit
    {
        public static RootController StartSession()
        {
            RootController.Create(Resources.Load<TextAsset>("BalanceProperties").text);
            // Always there in the game, from the boot scene on.
            new GameObject("Tracking").AddComponent<TCG.Track.Tracking>();
            return RootController.Instance;
        }

        /// <summary>
        /// A session of a player whose save has every tutorial finished but the given ones, with
        /// the boot scene's tracking and web client.
        /// </summary>
        public static RootController StartSessionAfterTutorials(params string[] unfinished)
        {
            var finished = new List<object>(TCG.Tutorial.TutorialController.Tutorials);
            finished.RemoveAll(key => Array.IndexOf(unfinished, key) >= 0);
            var save = new Dictionary<string, object>();
            save["TutorialController"] = new Dictionary<string, object> { { "FinishedTutorials", finished } };
            RootController.Create(Resources.Load<TextAsset>("BalanceProperties").text, save);
            // The boot scene's always-on objects, kept across scene loads.
            var initializers = new GameObject("Initializers");
            initializers.AddComponent<DontDestroyOnLoad>();
            initializers.AddComponent<TCG.Track.Tracking>();
            StudioWebApi.WebApiServer.Reset();
            initializers.AddComponent<TCG.Webservice.WebClient>();
            return RootController.Instance;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return SceneKit.Child(parent, name).AddComponent<T>();
        }

        public static Button Button(GameObject parent, string name, UnityAction onClick = null)
        {
            var button = Add<Button>(parent, name);
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            return button;
        }

        /// <summary>
        /// Adds T on a new child and fills its empty serialized fields, as the scene's prefab
        /// would: GameObjects, engine, TMPro and the game's presenter components on children of
        /// their own (a scroll view with content and viewport), assets and serializable settings.
        /// Views, controllers, directors and alerts are left to the test.
        /// </summary>
        public static T Build<T>(GameObject parent, string name) where T : Component
        {
            return Wire(Add<T>(parent, name));
        }

        public static T Wire<T>(T component) where T : Component
        {
            return Wire(component, 0);
        }

        private static T Wire<T>(T component, int depth) where T : Component
        {
            var go = component.gameObject;
            // The game's own classes, up to the engine's base classes.
            for (var type = component.GetType(); type != null && !(type.Namespace ?? string.Empty).StartsWith("UnityEngine"); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    var current = field.GetValue(component);
                    if (current != null && !(current is UnityEngine.Object && (UnityEngine.Object)current == null))
                    {
                        continue;
                    }
                    var value = MakeValue(go, field.Name, field.FieldType, depth);
                    if (value != null)
                    {
                        field.SetValue(component, value);
                    }
                }
            }
            return component;
        }

        private static object MakeValue(GameObject go, string name, Type type, int depth)
        {
            // The game's own parts of a presenter come along; views, controllers and directors
            // are the test's to make and connect.
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericType && (type.Namespace ?? "TCG").StartsWith("TCG")
                && !typeof(ViewController).IsAssignableFrom(type) && !typeof(Alert).IsAssignableFrom(type)
                && !type.Name.EndsWith("Controller") && !type.Name.EndsWith("Director") && depth < 3)
            {
                return Wire(SceneKit.Child(go, name).AddComponent(type), depth + 1);
            }
            if (type == typeof(GameObject))
            {
                return SceneKit.Child(go, name);
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return SceneKit.Child(go, name).GetComponent<RectTransform>();
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.Namespace != null
                && (type.Namespace.StartsWith("UnityEngine") || type.Namespace.StartsWith("TMPro")))
            {
                var component = SceneKit.Child(go, name).AddComponent(type);
                var renderer = component as Renderer;
                if (renderer != null)
                {
                    // A card mesh has its frame and its artwork material.
                    renderer.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
                }
                var scroll = component as ScrollRect;
                if (scroll != null)
                {
                    scroll.viewport = SceneKit.Child(scroll.gameObject, "Viewport").GetComponent<RectTransform>();
                    scroll.content = SceneKit.Child(scroll.viewport.gameObject, "Content").GetComponent<RectTransform>();
                }
                return component;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return ScriptableObject.CreateInstance(type);
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("UI/Default"));
            }
            if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetCustomAttribute<SerializableAttribute>() != null
                && type.GetConstructor(Type.EmptyTypes) != null && !type.IsGenericType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// A player's tap on the button: nothing happens while it is inactive or not interactable.
        /// </summary>
        public static void Click(Button button)
        {
            button.OnPointerClick(null);
        }

        /// <summary>
        /// A button on the object of a serialized GameObject or Button field, wired to the handler
        /// as the scene's button would be.
        /// </summary>
        public static Button Bind(object target, string field, UnityAction onClick)
        {
            var value = SceneKit.Get<object>(target, field);
            var button = value as Button ?? ((GameObject)value).GetComponent<Button>() ?? ((GameObject)value).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// The navigation controller of the main scene with the given views under it.
        /// </summary>
        public static NavigationController Navigation(GameObject navigation, params ViewController[] views)
        {
            return navigation.AddComponent<NavigationController>()
                .Set("background", Add<Image>(navigation, "Background"))
                .Set("canvasGroup", navigation.AddComponent<CanvasGroup>())
                .Set("viewControllers", new List<ViewController>(views));
        }

        /// <summary>
        /// A scroll view (content in a viewport) with the game's scroll helper on it.
        /// </summary>
        public static ScrollToPosition ScrollView(GameObject parent, string name)
        {
            var scroll = (ScrollRect)MakeValue(parent, name, typeof(ScrollRect), 0);
            return scroll.gameObject.AddComponent<ScrollToPosition>();
        }

        /// <summary>
        /// A card collection view with its card prefab, its scroll view and its preview card.
        /// </summary>
        public static T CollectionView<T>(GameObject views, GameObject prefabs, out PreviewCard preview) where T : BaseCardCollectionViewController
        {
            var cardPrefab = Build<CollectionCardPresenter>(prefabs, "Card");
            cardPrefab.Set("_traitIconController", Build<TCG.Battle.TraitIconController>(cardPrefab.gameObject, "Traits"));
            var view = Add<T>(views, typeof(T).Name);
            var scroll = ScrollView(view.gameObject, "Cards");
            Wire(view.Set("scrollToPosition", scroll).Set("cardsList", scroll.GetComponent<ScrollRect>())
                .Set("sortOrderController", Build<SortOrderController>(view.gameObject, "Sort"))
                .Set("cardPrefab", cardPrefab));
            preview = SceneKit.Get<GameObject>(view, "preview").AddComponent<PreviewCard>().Set("collectionView", view);
            return view;
        }

        /// <summary>
        /// The main scene's tab bar, with its four tab buttons.
        /// </summary>
        public static TabBarController TabBar(GameObject parent, NavigationController navigation)
        {
            var bar = Add<TabBarController>(parent, "TabBar").Set("navigationController", navigation);
            var buttons = new List<TabBarButton>();
            var types = new[] { ViewController.ViewType.Tournament, ViewController.ViewType.CardCollection, ViewController.ViewType.Shop, ViewController.ViewType.Campaign };
            var tabs = new[] { "tournamentButton", "cardsButton", "storeButton", "campaignButton" };
            for (int i = 0; i < tabs.Length; i++)
            {
                var tab = tabs[i];
                var button = Build<TabBarButton>(bar.gameObject, tab).Set("type", types[i]);
                bar.Set(tab, button);
                buttons.Add(button);
            }
            return Wire(bar.Set("tabButtons", buttons));
        }

        /// <summary>
        /// The card info view, with its card-at-level prefab, and the upgrade view it opens.
        /// </summary>
        public static CardInfoViewController CardInfo(GameObject views, GameObject prefabs, out CardUpgradeView upgradeView)
        {
            var atLevel = Build<CardAtLevelPresenter>(prefabs, "CardAtLevel");
            atLevel.Set("icons", Build<TCG.Battle.TraitIconController>(atLevel.gameObject, "Traits"));
            var upgradeCard = Build<UpgradeCardPresenter>(views, "UpgradeCard")
                .Set("traitIcons", Build<TCG.Battle.TraitIconController>(views, "UpgradeTraits"));
            upgradeView = Build<CardUpgradeView>(views, "CardUpgrade").Set("upgradeCard", upgradeCard);
            return Build<CardInfoViewController>(views, "CardInfo").Set("cardAtLevelPrefab", atLevel);
        }

        /// <summary>
        /// The main scene with the shop shown, and the given alerts under the (inactive) alerts root.
        /// </summary>
        public static ShopViewController Shop(GameObject alerts, params Alert[] registered)
        {
            var main = SceneKit.Inactive("Main");
            Audio(main);
            var views = SceneKit.Child(main, "Views");
            var shopView = Build<ShopViewController>(views, "Shop");
            var navigation = Navigation(views, shopView);
            Alerts(alerts, registered);
            main.SetActive(true);
            EngineLoop.Step();
            navigation.Show(ViewController.ViewType.Shop);
            EngineLoop.Run(1f);
            return shopView;
        }

        /// <summary>
        /// The campaign view with its four card pack slots.
        /// </summary>
        public static CampaignViewController Campaign(GameObject views, out CardPackSlotPresenter[] slots)
        {
            var campaign = Build<CampaignViewController>(views, "Campaign");
            var packs = Add<CardPackController>(campaign.gameObject, "Slots");
            slots = new CardPackSlotPresenter[4];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = Build<CardPackSlotPresenter>(packs.gameObject, "Slot" + i).Set("cardPackController", packs);
            }
            packs.Set("slots", slots);
            return campaign.Set("cardPackController", packs);
        }

        /// <summary>
        /// The pack opening view with its card and summary tile prefabs; the summary's continue
        /// button leaves it.
        /// </summary>
        public static CardPackView PackView(GameObject views, GameObject prefabs, out Button continueButton)
        {
            var cardPrefab = Build<PackCardPresenter>(prefabs, "PackCard");
            cardPrefab.Set("traitIcons", Build<TCG.Battle.TraitIconController>(cardPrefab.gameObject, "Traits"));
            var tilePrefab = Build<PackCardSummaryPresenter>(prefabs, "SummaryTile");
            var view = Build<CardPackView>(views, "CardPack").Set("cardPrefab", cardPrefab);
            var summary = SceneKit.Get<PackSummaryPresenter>(view, "summary").Set("cardSummaryCardPrefab", tilePrefab.gameObject);
            continueButton = Bind(summary, "continueButton", view.OnContinueClicked);
            return view;
        }

        /// <summary>
        /// The main scene's views: the campaign view with its pack slots and the pack opening
        /// view, under the navigation controller, and the tab bar.
        /// </summary>
        public static NavigationController CampaignAndPackViews(GameObject main, GameObject prefabs, out Button continueButton)
        {
            var views = SceneKit.Child(main, "Views");
            CardPackSlotPresenter[] slots;
            var campaign = Campaign(views, out slots);
            var navigation = Navigation(views, campaign, PackView(views, prefabs, out continueButton));
            TabBar(main, navigation);
            return navigation;
        }

        /// <summary>
        /// A recycling list in its scroll view, filled with copies of the row prefab.
        /// </summary>
        public static T RecyclingList<T>(GameObject parent, string name, GameObject rowPrefab) where T : RecyclingListBase
        {
            var scroll = (ScrollRect)MakeValue(parent, name, typeof(ScrollRect), 0);
            return Wire(scroll.gameObject.AddComponent<T>().Set("itemPrefab", rowPrefab));
        }

        public static TCG.Audio.AudioPlayer Audio(GameObject parent)
        {
            return Build<TCG.Audio.AudioPlayer>(parent, "Audio");
        }

        public static T Alert<T>(GameObject alerts) where T : Alert
        {
            var go = SceneKit.Child(alerts, typeof(T).Name);
            return Wire(go.AddComponent<T>().Set("canvas", go.AddComponent<Canvas>()).Set("canvasGroup", go.AddComponent<CanvasGroup>()));
        }

        /// <summary>
        /// An alert controller for the given alerts, made under the (inactive) alerts root, which
        /// is then activated.
        /// </summary>
        public static AlertController Alerts(GameObject alerts, params Alert[] registered)
        {
            var controller = alerts.AddComponent<AlertController>()
                .Set("alertCamera", Add<Camera>(alerts, "AlertCamera"))
                .Set("overlay", SceneKit.Child(alerts, "Overlay"))
                .Set("alerts", new List<Alert>(registered));
            alerts.SetActive(true);
            return controller;
        }

        /// <summary>
        /// Makes the loading scene and an entry point for the target scene that records the data
        /// it gets, as RegularLoader hands it over.
        /// </summary>
        public static SceneRecord RecordLoadOf(string scene)
        {
            var record = new SceneRecord();
            SceneManager.SceneContent["LoadingScreen"] = () =>
            {
                var loader = SceneKit.Inactive("Loader");
                var bar = Add<ProgressBar>(loader, "ProgressBar").Set("fill", SceneKit.Child(loader, "Fill").GetComponent<RectTransform>()).Set("padding", new ProgressBar.Padding());
                loader.AddComponent<RegularLoader>()
                    .Set("uiGroup", loader.AddComponent<CanvasGroup>())
                    .Set("progressbar", bar);
                loader.SetActive(true);
            };
            SceneManager.SceneContent[scene] = () =>
            {
                // The tutorials look for the card info alert in every scene but the main one.
                var alerts = SceneKit.Inactive("Alerts");
                Alerts(alerts, Alert<CardInfoAlert>(alerts));
                record.EntryPoint = new GameObject("EntryPoint").AddComponent<RecordingEntryPoint>();
            };
            return record;
        }

        public class SceneRecord
        {
            public RecordingEntryPoint EntryPoint;

            public ISceneData Data
            {
                get { return EntryPoint == null ? null : EntryPoint.Received; }
            }
        }
    }
}

namespace TCG.Tests.Screens
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A screen test: the session and the engine go at the end.
    /// </summary>
    public abstract class ScreenTest : GameTest
    {
        private readonly List<string> _exceptions = new List<string>();

        protected ScreenTest()
        {
            global::GameSparks.Server.GameSparksServer.Reset();
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        /// <summary>
        /// The engine logs what its messages (Awake, Update, coroutines) throw; a screen test
        /// fails on any of it.
        /// </summary>
        protected void AssertNoExceptionLogged()
        {
            Xunit.Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                _exceptions.Add(message + "\n" + stackTrace);
            }
        }
    }
}
