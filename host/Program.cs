/*
 * The start. Unity would load the boot scene, whose First component holds the bundled balance
 * properties and an inactive initializers object, and then run frames. This program does that on
 * the engine stand-in: it points the stand-in at the bundled resources and a data folder
 * (TCG_DATA_DIR, else the stand-in's folder under the user's home), builds the boot object (the
 * tutorial overlay sits on the initializers object too, as it needs the RootController), runs
 * frames and prints the game's log (the stand-in's Debug output) and the scenes the game loads.
 * The loading screens' scenes are not written either, so their loader objects are made here when
 * the game asks for them, which lets the load go on to the scene First chose; that scene is empty,
 * so the game's hooks that look for its views and alerts log errors. At the end the game
 * is sent to the background and quit, as a phone would, so it saves; a second run with the same
 * data folder finds that save.
 */
using System;
using System.IO;
using System.Reflection;
using TCG;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Track;
using TCG.Tutorial;
using TCG.Webservice;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        private static readonly string[] LoadingScenes = { "CalrofenWelcomeLoadingScreen", "CalrofenSplashLoadingScreen", "LoadingScreen" };

        public static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TCG_RESOURCES_DIR")))
            {
                Environment.SetEnvironmentVariable("TCG_RESOURCES_DIR", Path.Combine(AppContext.BaseDirectory, "Resources"));
            }

            // The studio web API answers in-process, as the game's server stand-ins do.
            StudioWebApi.WebApiServer.Install();

            string dataFolder = Application.persistentDataPath;
            bool hadSave = Directory.Exists(dataFolder) && Directory.GetFileSystemEntries(dataFolder).Length > 0;
            Console.WriteLine("[host] data folder: " + dataFolder + (hadSave ? " (holds an earlier save)" : " (empty: a new player)"));

            foreach (string loadingScene in LoadingScenes)
            {
                string name = loadingScene;
                SceneManager.SceneContent[name] = () => MakeLoader(name);
            }

            string chosenScene = null;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine("[host] scene loaded: " + scene.name);
                if (Array.IndexOf(LoadingScenes, scene.name) < 0)
                {
                    chosenScene = scene.name;
                }
            };

            MakeBootObject();

            bool arrived = EngineLoop.RunUntil(() => chosenScene != null, 60f);
            EngineLoop.Run(1f);
            if (!arrived)
            {
                Console.WriteLine("[host] the game did not reach a scene within 60 s");
                return 1;
            }

            Console.WriteLine("[host] the game chose the scene: " + chosenScene);
            Console.WriteLine("[host] (scenes hold nothing here: errors logged on entering it come from the game's hooks looking for that scene's views and alerts)");
            Console.WriteLine("[host] player level " + RootController.Instance.Player.Level + ", coins " + RootController.Instance.Player.Coins);

            EngineLoop.SendApplicationPause(true);
            Console.WriteLine("[host] minutes played over all starts with this data folder: " + RootController.Instance.GameStats.MinutesPlayed.ToString("0.000"));
            EngineLoop.SendApplicationQuit();
            return 0;
        }

        /// <summary>
        /// The boot scene: First with the bundled properties, and its inactive initializers object
        /// carrying the always-on components, which First activates once the RootController exists.
        /// </summary>
        private static void MakeBootObject()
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
            var tutorialOverlay = new GameObject("TutorialPresenter");
            tutorialOverlay.transform.SetParent(initializers.transform, false);
            Fill(tutorialOverlay.AddComponent<TutorialPresenter>(), 0);
            // The text box's animator is on its own object, and its clips call it back as they end.
            var textBox = tutorialOverlay.GetComponentInChildren<TutorialTextPresenter>(true);
            SetField(textBox, "animator", textBox.gameObject.AddComponent<Animator>());
            var clips = textBox.gameObject.AddComponent<AnimatorClipEvents>();
            clips.Add("Enter", "EnterAnimationFinished", 0, 0.5f);
            clips.Add("EnterImmediately", "EnterAnimationFinished", 1, 0f);
            clips.Add("Exit", "ExitAnimationFinished", 0, 0.5f);
            clips.Add("ExitImmediately", "ExitAnimationFinished", 1, 0f);

            var boot = new GameObject("First");
            boot.SetActive(false);
            var first = boot.AddComponent<First>();
            SetField(first, "propertiesAsset", Resources.Load<TextAsset>("BalanceProperties"));
            SetField(first, "initializers", initializers);
            boot.SetActive(true);
        }

        /// <summary>
        /// What a loading screen's scene holds: its loader, with the objects its serialized fields
        /// name. The loader then unloads the old scenes, loads the chosen one and passes its data.
        /// </summary>
        private static void MakeLoader(string sceneName)
        {
            Type loaderType = sceneName == "CalrofenWelcomeLoadingScreen" ? typeof(WelcomeTutorialLoader)
                : sceneName == "CalrofenSplashLoadingScreen" ? typeof(CalrofenSplashLoader)
                : typeof(RegularLoader);
            var go = new GameObject(loaderType.Name);
            go.SetActive(false);
            Fill(go.AddComponent(loaderType), 0);
            go.SetActive(true);
        }

        /// <summary>
        /// Gives every empty serialized object field a child object of its type, as the scene
        /// would, and every empty curve a straight one.
        /// </summary>
        private static void Fill(Component component, int depth)
        {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }

                    object value = field.GetValue(component);
                    if (field.FieldType == typeof(AnimationCurve) && value == null)
                    {
                        field.SetValue(component, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    }
                    else if (field.FieldType.IsArray && value == null)
                    {
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    }
                    else if (field.FieldType == typeof(GameObject) && (GameObject)value == null)
                    {
                        var child = new GameObject(field.Name);
                        child.transform.SetParent(component.transform, false);
                        field.SetValue(component, child);
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && (Component)value == null && depth < 3)
                    {
                        var child = new GameObject(field.Name);
                        child.transform.SetParent(component.transform, false);
                        Component part = field.FieldType == typeof(Transform) ? child.transform : child.AddComponent(field.FieldType);
                        Fill(part, depth + 1);
                        field.SetValue(component, part);
                    }
                }
            }
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
