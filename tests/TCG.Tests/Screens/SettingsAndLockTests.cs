/*
 * Drives two screens with simulated clicks. The settings alert's toggles must write through to the
 * session's game preferences. The locked game view's single action button must open the store link
 * or a mail link, depending on the scene data it was loaded with. Each test ends by checking that
 * the engine logged no exception.
 */
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class SettingsAndLockTests : ScreenTest
    {
        [Fact]
        public void TheSettingsTogglesChangeThePreferences()
        {
            var preferences = ScreenKit.StartSession().GamePreferences;
            var alerts = SceneKit.Inactive("Alerts");
            var settings = ScreenKit.Alert<SettingsAlert>(alerts);
            ScreenKit.Alerts(alerts, settings);
            IXBERO.AlertSystem.AlertController.Instance.Show<SettingsAlert>();
            // The alert opens over several frames, so frames run until it is active before its
            // toggles are read.
            Assert.True(EngineLoop.RunUntil(() => settings.isActiveAndEnabled, 5f));
            var music = SceneKit.Get<Toggle>(settings, "musicToggle");
            var sound = SceneKit.Get<Toggle>(settings, "soundfxToggle");
            var notifications = SceneKit.Get<Toggle>(settings, "notificationsToggle");
            // The toggle starts out matching the stored preference, so each click below flips a
            // known value.
            Assert.Equal(preferences.MusicOn, music.isOn);

            // Music and sound start on, so one click each turns them off; notifications stay on
            // until their own toggle is clicked.
            music.OnPointerClick(null);
            sound.OnPointerClick(null);
            Assert.False(preferences.MusicOn);
            Assert.False(preferences.SoundOn);
            Assert.True(preferences.NotificationsOn);
            notifications.OnPointerClick(null);
            music.OnPointerClick(null);
            Assert.False(preferences.NotificationsOn);
            Assert.True(preferences.MusicOn);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void TheLockedViewsButtonOpensTheStoreOrTheMailLink()
        {
            var scene = SceneKit.Inactive("LockedGameView");
            var view = ScreenKit.Build<LockedGameViewController>(scene, "View");
            var entryPoint = scene.AddComponent<LockedGameSceneEntryPoint>().Set("controller", view);
            var button = ScreenKit.Bind(view, "actionButton", view.OnActionButtonClicked);
            scene.SetActive(true);

            // The same button serves both cases: its target comes from the data passed to
            // OnSceneLoaded, so loading other data changes the URL it opens.
            entryPoint.OnSceneLoaded(LockedGameSceneData.UpdateRequired());
            ScreenKit.Click(button);
            Assert.Equal(Constants.AppStoreURL, Application.LastOpenedURL);

            entryPoint.OnSceneLoaded(LockedGameSceneData.BetaEnded());
            ScreenKit.Click(button);
            Assert.StartsWith("mailto:", Application.LastOpenedURL);
            AssertNoExceptionLogged();
        }
    }
}
