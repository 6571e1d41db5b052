using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.AlertSystem.Animation;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class AlertTests : GameTest
    {
        public class PlainAlert : Alert
        {
        }

        private AlertController _controller;
        private GenericAlert _generic;
        private PlainAlert _plain;
        private GameObject _overlay;
        private TextMeshProUGUI _message;

        public AlertTests()
        {
            var root = SceneKit.Inactive("Alerts");
            _overlay = SceneKit.Child(root, "Overlay");
            _generic = MakeAlert<GenericAlert>(root);
            _message = SceneKit.Child(_generic.gameObject, "Message").AddComponent<TextMeshProUGUI>();
            _generic.Set("messageText", _message)
                .Set("firstButton", SceneKit.Child(_generic.gameObject, "Yes").AddComponent<Button>())
                .Set("firstButtonText", SceneKit.Child(_generic.gameObject, "YesText").AddComponent<TextMeshProUGUI>())
                .Set("secondButton", SceneKit.Child(_generic.gameObject, "No").AddComponent<Button>())
                .Set("secondButtonText", SceneKit.Child(_generic.gameObject, "NoText").AddComponent<TextMeshProUGUI>())
                .Set("closeButton", SceneKit.Child(_generic.gameObject, "Close"));

            // The plain alert takes half a second to hide.
            _plain = MakeAlert<PlainAlert>(root);
            var animations = SceneKit.Child(_plain.gameObject, "Animations");
            var hide = animations.AddComponent<UIAnimation>().Set("key", "Alert.Hide").Set("duration", 0.5f);
            hide.enabled = false;
            _plain.Set("animationsObject", animations);

            _controller = root.AddComponent<AlertController>()
                .Set("alertCamera", new GameObject("AlertCamera").AddComponent<Camera>())
                .Set("overlay", _overlay)
                .Set("alerts", new List<Alert> { _plain, _generic });
            root.SetActive(true);
        }

        private static T MakeAlert<T>(GameObject parent) where T : Alert
        {
            var go = SceneKit.Child(parent, typeof(T).Name);
            return go.AddComponent<T>().Set("canvas", go.AddComponent<Canvas>());
        }

        [Fact]
        public void ShowAfterOthersWaitsUntilTheShownAlertIsHidden()
        {
            _controller.Show<PlainAlert>();
            _controller.ShowAfterOthers<GenericAlert>(alert => alert.LookLikeOkAlert(Localization.Key("defeat_to_win_card_packs")));
            Assert.Equal(AlertStatus.Shown, _plain.Status);
            Assert.Equal(AlertStatus.Hidden, _generic.Status);

            _plain.Hide();
            EngineLoop.Run(0.2f);
            Assert.Equal(AlertStatus.Hiding, _plain.Status);
            Assert.Equal(AlertStatus.Hidden, _generic.Status);

            Assert.True(EngineLoop.RunUntil(() => _generic.Status == AlertStatus.Shown, 2f));
            Assert.Equal(AlertStatus.Hidden, _plain.Status);
            Assert.Equal("Defeat opponents to win card packs.", _message.text);
            Assert.True(_overlay.activeSelf);
        }

        [Fact]
        public void GenericAlertYesAndNoRunTheirActions()
        {
            var answers = new List<string>();
            _controller.Show<GenericAlert>(alert => alert.LookLikeYesNoAlert(Localization.Key("give_up_are_you_sure"), () => answers.Add("yes"), () => answers.Add("no")));
            _generic.OnFirstButtonClicked();
            Assert.Equal(AlertStatus.Hidden, _generic.Status);
            Assert.False(_overlay.activeSelf);

            _controller.Show<GenericAlert>(alert => alert.LookLikeYesNoAlert(Localization.Key("give_up_are_you_sure"), () => answers.Add("yes"), () => answers.Add("no")));
            _generic.OnSecondButtonClicked();

            // A tap on the overlay cancels, which for a yes/no alert is its no.
            _controller.Show<GenericAlert>(alert => alert.LookLikeYesNoAlert(Localization.Key("give_up_are_you_sure"), () => answers.Add("yes"), () => answers.Add("no")));
            _controller.OnOverlayClicked();

            Assert.Equal(new[] { "yes", "no", "no" }, answers);
            Assert.False(_controller.IsAlertShowing());
        }
    }
}
