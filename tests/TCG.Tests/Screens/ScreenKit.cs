using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.SceneLoading;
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
            RootController.Create(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "BalanceProperties.txt")));
            return RootController.Instance;
        }

        public static GameObject Inactive(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        public static TextMeshProUGUI Text(GameObject parent, string name)
        {
            return Add<TextMeshProUGUI>(parent, name);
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
        /// Sets a serialized field, private ones of base classes included.
        /// </summary>
        public static T Set<T>(this T target, string field, object value) where T : class
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new ArgumentException("No field " + field + " on " + target.GetType().Name);
        }

        public static T Alert<T>(GameObject alerts) where T : Alert
        {
            var go = Child(alerts, typeof(T).Name);
            return go.AddComponent<T>().Set("canvas", go.AddComponent<Canvas>()).Set("canvasGroup", go.AddComponent<CanvasGroup>());
        }

        /// <summary>
        /// An alert controller for the given alerts, made under the (inactive) alerts root, which
        /// is then activated.
        /// </summary>
        public static AlertController Alerts(GameObject alerts, params Alert[] registered)
        {
            var controller = alerts.AddComponent<AlertController>()
                .Set("alertCamera", Add<Camera>(alerts, "AlertCamera"))
                .Set("overlay", Child(alerts, "Overlay"))
                .Set("alerts", new List<Alert>(registered));
            alerts.SetActive(true);
            return controller;
        }

        public static CardFrameImages FrameImages()
        {
            return ScriptableObject.CreateInstance<CardFrameImages>();
        }

        public static CardPackImages PackImages()
        {
            return ScriptableObject.CreateInstance<CardPackImages>();
        }

        public static UIBareCardPresenter BareCard(GameObject parent, string name)
        {
            var card = Add<UIBareCardPresenter>(parent, name);
            return card.Set("cardRarityImages", FrameImages())
                .Set("frame", Add<Image>(card.gameObject, "Frame"))
                .Set("frontImage", Add<Image>(card.gameObject, "Front"));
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
                var loader = Inactive("Loader");
                var bar = Add<ProgressBar>(loader, "ProgressBar").Set("fill", Child(loader, "Fill").GetComponent<RectTransform>());
                loader.AddComponent<RegularLoader>()
                    .Set("uiGroup", loader.AddComponent<CanvasGroup>())
                    .Set("progressbar", bar);
                loader.SetActive(true);
            };
            SceneManager.SceneContent[scene] = () => record.EntryPoint = new GameObject("EntryPoint").AddComponent<RecordingEntryPoint>();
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

        public class RecordingEntryPoint : SceneEntryPoint
        {
            public ISceneData Received;
            public bool Loaded;

            public override void OnSceneLoaded(ISceneData data)
            {
                Received = data;
                Loaded = true;
            }
        }
    }
}
