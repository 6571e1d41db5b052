using System;
using System.Collections.Generic;
using System.Reflection;
using IXBERO.AlertSystem;
using TCG.Battle;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tests.Battle;
using TCG.Tests.UIFoundation;
using TCG.Track;
using TCG.Tutorial;
using TCG.UI;
using TCG.Webservice;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

namespace TCG.Tests.Tutorial
{
    /// <summary>
    /// What the scenes of the start and of the tutorials would hold. Objects are built inactive,
    /// their serialized fields set (an empty one gets a child object of its type, as the scene's
    /// object would have), and then woken, as a loaded scene is.
    /// </summary>
    internal static class TutorialScenes
    {
        /// <summary>
        /// The boot scene: First with the properties and its inactive initializers object, which
        /// carries the always-on components and the tutorial overlay.
        /// </summary>
        public static First Boot(string properties)
        {
            var initializers = new GameObject("Initializers");
            initializers.SetActive(false);
            initializers.AddComponent<DontDestroyOnLoad>();
            initializers.AddComponent<WebClient>();
            initializers.AddComponent<Tracking>();
            initializers.AddComponent<StorageController>();
            initializers.AddComponent<CloudSaveRoutineController>();
            initializers.AddComponent<FacebookController>();
            initializers.AddComponent<ExceptionReporter>();
            initializers.AddComponent<PlayerDataServerCallHandler>();
            MakeTutorialPresenter(initializers.transform);

            var boot = new GameObject("First");
            boot.SetActive(false);
            var first = boot.AddComponent<First>();
            SceneKit.Set(first, "propertiesAsset", new TextAsset(properties));
            SceneKit.Set(first, "initializers", initializers);
            boot.SetActive(true);
            return first;
        }

        /// <summary>
        /// The tutorial overlay with a place for every text, pointer and highlight key the
        /// tutorials name.
        /// </summary>
        public static TutorialPresenter MakeTutorialPresenter(Transform parent)
        {
            var go = new GameObject("TutorialPresenter");
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var presenter = go.AddComponent<TutorialPresenter>();
            Fill(presenter);
            var canvas = SceneKit.Get<Canvas>(presenter, "canvas");
            canvas.worldCamera = new GameObject("TutorialCamera").AddComponent<Camera>();
            canvas.worldCamera.transform.SetParent(go.transform, false);
            var texts = new List<TutorialPresenter.TextPosition>();
            foreach (string key in new[] { "center", "battleViewCenter", "onOpponentTableCards", "onPlayerTableCards", "belowInfoCard", "belowDeck", "topOfCoinsTutorial" })
            {
                texts.Add(new TutorialPresenter.TextPosition { key = key });
            }
            var positions = new List<TutorialPresenter.Position>();
            foreach (string key in new[] { "cardInfoViewEnergy", "cardInfoViewAttack", "cardInfoViewHealth", "opponentHealthBar", "playerEnergyBar", "uniqueBattlegroundCards", "storeButtonPointer", "cardCollectionButtonPointer", "campaignButtonPointer", "cardPackViewProgresBar", "cardPackSlot0", "cardPackSlot1", "cardPackSlot2", "cardPackSlot3", "previousBattlegroundButton", "battleButtonWorldMap", "storeButtonBadge", "cardCollectionButtonBadge", "campaignButtonBadge" })
            {
                positions.Add(new TutorialPresenter.Position { key = key });
            }
            SceneKit.Set(presenter, "textPositions", texts.ToArray());
            SceneKit.Set(presenter, "positions", positions.ToArray());
            SceneKit.Set(presenter, "highlightRects", new[] { new TutorialPresenter.HighlighRect { key = "deck" } });
            // The text box's animator is on its own object, and its clips call it back as they end.
            var textBox = SceneKit.Get<TutorialTextPresenter>(presenter, "text");
            SceneKit.Set(textBox, "animator", textBox.gameObject.AddComponent<Animator>());
            var clips = textBox.gameObject.AddComponent<AnimatorClipEvents>();
            clips.Add("Enter", "EnterAnimationFinished", 0, 0.5f);
            clips.Add("EnterImmediately", "EnterAnimationFinished", 1, 0f);
            clips.Add("Exit", "ExitAnimationFinished", 0, 0.5f);
            clips.Add("ExitImmediately", "ExitAnimationFinished", 1, 0f);
            go.SetActive(true);
            return presenter;
        }

        /// <summary>
        /// Each loading screen's scene holds its loader.
        /// </summary>
        public static void LoadingScreens()
        {
            SceneManager.SceneContent["CalrofenWelcomeLoadingScreen"] = () => Make<WelcomeTutorialLoader>("Loader");
            SceneManager.SceneContent["CalrofenSplashLoadingScreen"] = () => Make<CalrofenSplashLoader>("Loader");
            SceneManager.SceneContent["LoadingScreen"] = () => Make<RegularLoader>("Loader");
        }

        /// <summary>
        /// "BattleView" holds a battle (a tutorial one plays with the tutorial AI), its entry
        /// point and its alerts; each one built is handed to onBuilt.
        /// </summary>
        public static void BattleView<T>(Action<BattleScene<T>> onBuilt) where T : BattleControllerBase
        {
            SceneManager.SceneContent["BattleView"] = () =>
            {
                var scene = new BattleScene<T>();
                // A battle controller's object is off until the entry point selects it.
                scene.Controller.gameObject.SetActive(false);
                // The cards show their trait icons.
                var cards = new List<MonoBehaviour>();
                Array.ForEach(scene.PlayerSlots, slot => cards.Add(slot.Card));
                Array.ForEach(scene.OpponentSlots, slot => cards.Add(slot.Card));
                Array.ForEach(scene.HandSlots, slot => cards.Add(slot.Card));
                foreach (MonoBehaviour card in cards)
                {
                    var icons = SceneKit.Child(card.gameObject, "TraitIcons").AddComponent<TraitIconController>();
                    Fill(icons);
                    SceneKit.Set(card, "traitIcons", icons);
                }

                var entry = new GameObject("EntryPoint");
                entry.SetActive(false);
                var entryPoint = entry.AddComponent<BattleSceneEntryPoint>();
                if (scene.Controller is BattleControllerTutorial)
                {
                    // Gone, not just disabled: a disabled AI still hears the battle's events and plays.
                    UnityEngine.Object.Destroy(scene.Ai);
                    var ai = scene.Controller.gameObject.AddComponent<AiControllerTutorial>();
                    SceneKit.Set(ai, "battleController", scene.Controller);
                    SceneKit.Set(scene.Controller, "aiController", ai);
                    SceneKit.Set(entryPoint, "_tutorialBattleController", scene.Controller);
                }
                else
                {
                    SceneKit.Set(entryPoint, scene.Controller is BattleControllerTournament ? "_tournamentBattleController" : "_regularBattleController", scene.Controller);
                }
                entry.SetActive(true);

                Alerts(typeof(MinimalCardInfoAlert), typeof(GenericAlert), typeof(CardInfoAlert));
                onBuilt(scene);
            };
        }

        /// <summary>
        /// "Main" holds the navigation with the card pack view and the given views, the tab bar
        /// and the alerts the tutorials listen to.
        /// </summary>
        public static void MainView(Action<ISceneData> received, params Type[] viewTypes)
        {
            SceneManager.SceneContent["Main"] = () =>
            {
                Record(received);
                var root = new GameObject("Canvas", typeof(RectTransform));
                root.SetActive(false);
                var navigationObject = new GameObject("Navigation", typeof(RectTransform));
                navigationObject.transform.SetParent(root.transform, false);
                var views = new List<ViewController>();
                var types = new List<Type>(viewTypes);
                types.Add(typeof(CardPackView));
                foreach (Type type in types)
                {
                    var view = (ViewController)SceneKit.Child(navigationObject, type.Name).AddComponent(type);
                    if (view is CampaignViewController)
                    {
                        SceneKit.Set(view, "cardPackController", CardPackSlots(view));
                    }
                    Fill(view);
                    views.Add(view);
                }
                var navigation = navigationObject.AddComponent<NavigationController>();
                SceneKit.Set(navigation, "viewControllers", views);
                Fill(navigation);
                var tabBar = SceneKit.Child(root, "TabBar").AddComponent<TabBarController>();
                SceneKit.Set(tabBar, "navigationController", navigation);
                SceneKit.Set(tabBar, "tabButtons", new List<TabBarButton>());
                Fill(tabBar);
                root.SetActive(true);
                Alerts(typeof(LevelupAlert), typeof(CardInfoAlert), typeof(GenericAlert), typeof(OpenPackAlert), typeof(EnduranceUnlockedAlert));
            };
        }

        /// <summary>
        /// The campaign view's four card pack slots.
        /// </summary>
        private static CardPackController CardPackSlots(Component view)
        {
            var controller = SceneKit.Child(view.gameObject, "CardPacks").AddComponent<CardPackController>();
            var slots = new CardPackSlotPresenter[4];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = SceneKit.Child(controller.gameObject, "Slot" + i).AddComponent<CardPackSlotPresenter>();
                SceneKit.Set(slots[i], "cardPackController", controller);
                Fill(slots[i]);
            }
            SceneKit.Set(controller, "slots", slots);
            return controller;
        }

        /// <summary>
        /// Stands for a scene's entry point: hands on the data the loader passes it.
        /// </summary>
        public class Recorder : SceneEntryPoint
        {
            public Action<ISceneData> Received;

            public override void OnSceneLoaded(ISceneData data)
            {
                Received(data);
            }
        }

        public static void Record(Action<ISceneData> received)
        {
            Make<Recorder>("EntryPoint").Received = received;
        }

        public static AlertController Alerts(params Type[] alertTypes)
        {
            var root = new GameObject("Alerts");
            root.SetActive(false);
            var alerts = new List<Alert>();
            foreach (Type type in alertTypes)
            {
                var alertObject = new GameObject(type.Name);
                alertObject.transform.SetParent(root.transform, false);
                var alert = (Alert)alertObject.AddComponent(type);
                Fill(alert);
                alerts.Add(alert);
            }
            var controller = root.AddComponent<AlertController>();
            Fill(controller);
            SceneKit.Set(controller, "alerts", alerts);
            root.SetActive(true);
            return controller;
        }

        public static T Make<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            Fill(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Gives every empty serialized field what the scene's object would hold: a child object
        /// with a component of the field's type, an empty array, a straight curve.
        /// </summary>
        public static void Fill(Object component, int depth = 0)
        {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.IsInitOnly)
                    {
                        continue;
                    }
                    object value = field.GetValue(component);
                    Type type = field.FieldType;
                    if (type == typeof(AnimationCurve) && value == null)
                    {
                        field.SetValue(component, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    }
                    else if (type.IsArray && value == null)
                    {
                        field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value == null)
                    {
                        field.SetValue(component, Activator.CreateInstance(type));
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && (ScriptableObject)value == null)
                    {
                        var asset = ScriptableObject.CreateInstance(type);
                        Fill(asset, depth + 1);
                        field.SetValue(component, asset);
                    }
                    else if (component is Component && type == typeof(GameObject) && (GameObject)value == null)
                    {
                        field.SetValue(component, SceneKit.Child(((Component)component).gameObject, field.Name));
                    }
                    else if (component is Component && typeof(Component).IsAssignableFrom(type) && Concrete(type) != null && (Component)value == null && depth < 4 && !IsSceneSingleton(type))
                    {
                        var child = SceneKit.Child(((Component)component).gameObject, field.Name);
                        Component part = child.AddComponent(Concrete(type));
                        if (part is Renderer)
                        {
                            ((Renderer)part).material = new Material(Shader.Find("Standard"));
                        }
                        else if (!(part is Transform))
                        {
                            Fill(part, depth + 1);
                        }
                        field.SetValue(component, part);
                    }
                }
            }
        }

        /// <summary>
        /// The type itself, or for an abstract one (a Renderer) the first kind there is of it.
        /// </summary>
        private static Type Concrete(Type type)
        {
            if (!type.IsAbstract)
            {
                return type;
            }
            return Array.Find(type.Assembly.GetTypes(), t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
        }

        /// <summary>
        /// The scene holds one of these; a field naming one is set by the builder.
        /// </summary>
        private static bool IsSceneSingleton(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t == typeof(AlertController) || (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(MonoBehaviourSingleton<>) || t.GetGenericTypeDefinition() == typeof(IXBERO.UI.UIBehaviourSingleton<>))))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A test that starts the game from the boot scene, with the scenes it goes through built as
    /// they load, and that plays the tutorials as a player would: tapping the screen when a
    /// tutorial asks for a tap and dragging a hand card where it shows the drag.
    /// </summary>
    public abstract class TutorialTest : GameTest
    {
        protected readonly List<string> LoadedScenes = new List<string>();

        /// <summary>
        /// The battle of the last "BattleView" loaded.
        /// </summary>
        protected BattleScene<BattleControllerTutorial> Battle { get; private set; }

        protected TutorialController Tutorials
        {
            get { return RootController.Instance.TutorialController; }
        }

        /// <summary>
        /// Runs First with the given properties until the loader has brought in the scene it chose.
        /// </summary>
        protected void Start(string properties)
        {
            TutorialScenes.LoadingScreens();
            TutorialScenes.BattleView<BattleControllerTutorial>(scene => Battle = scene);
            BuildScenes();
            SceneManager.sceneLoaded += (scene, mode) => LoadedScenes.Add(scene.name);
            WaitForLoad(() => TutorialScenes.Boot(properties));
        }

        /// <summary>
        /// Starts the game with the first two battle tutorials ended and loads the third one's battle.
        /// </summary>
        protected void StartThirdBattleTutorial()
        {
            UnityEngine.Random.InitState(1);
            Start(BundledProperties);
            Tutorials.EndCurrentTutorial();
            Tutorials.StartNextBattleTutorial();
            Tutorials.EndCurrentTutorial();
            WaitForLoad(() => RegularLoader.LoadScene("BattleView", null));
            Assert.IsType<BattleTutorial_03>(Tutorials.CurrentTutorial);
        }

        /// <summary>
        /// Ends the running battle tutorial and the ones after it as finished.
        /// </summary>
        protected void FinishBattleTutorials()
        {
            while (Tutorials.ShouldStartBattleTutorial())
            {
                Tutorials.StartNextBattleTutorial();
                Tutorials.EndCurrentTutorial();
            }
        }

        /// <summary>
        /// Registers what the test's other scenes hold.
        /// </summary>
        protected virtual void BuildScenes()
        {
            TutorialScenes.MainView(data => MainData = data, typeof(CampaignViewController));
        }

        /// <summary>
        /// The data the last "Main" loaded was given.
        /// </summary>
        protected ISceneData MainData { get; private set; }

        /// <summary>
        /// Starts a scene load and runs frames until the loader has finished it.
        /// </summary>
        protected internal static void WaitForLoad(Action startLoad)
        {
            bool loaded = false;
            Loader.SceneLoadedEventHandler onLoaded = scene => loaded = true;
            Loader.SceneLoadedEvent += onLoaded;
            try
            {
                startLoad();
                Assert.True(EngineLoop.RunUntil(() => loaded, 30f));
                // The loading screen's scene goes away in the next frame.
                EngineLoop.Step();
            }
            finally
            {
                Loader.SceneLoadedEvent -= onLoaded;
            }
        }

        /// <summary>
        /// Plays until the condition holds: a tap when the tutorial's click overlay is up and its
        /// next text has come in, the first hand card dragged to the slot its drag hint shows.
        /// </summary>
        protected bool PlayUntil(Func<bool> condition, float maxSeconds = 300f)
        {
            return EngineLoop.RunUntil(() =>
            {
                if (condition())
                {
                    return true;
                }
                var presenter = TutorialPresenter.Instance;
                if (ClickOverlayUp)
                {
                    if (SceneKit.Get<Action<bool>>(presenter, "_pendingShow") == null)
                    {
                        presenter.OnScreenClicked();
                    }
                }
                else if (SceneKit.Get<GameObject>(presenter, "dragAnimationToSlot1").activeSelf)
                {
                    DragFirstHandCard(1);
                }
                else if (SceneKit.Get<GameObject>(presenter, "dragAnimationToSlot2").activeSelf)
                {
                    DragFirstHandCard(2);
                }
                return false;
            }, maxSeconds);
        }

        protected static bool ClickOverlayUp
        {
            get { return SceneKit.Get<GameObject>(TutorialPresenter.Instance, "clickOverlay").activeSelf; }
        }

        private void DragFirstHandCard(int tableIndex)
        {
            for (int i = 0; i < Battle.Controller.Player.Hand.Length; i++)
            {
                if (Battle.Controller.Player.Hand[i] != null && Battle.Controller.Player.CanPlayCard(Battle.Controller.Player.Hand[i], true))
                {
                    Battle.DragHandCardToSlot(i, tableIndex);
                    return;
                }
            }
        }
    }
}
