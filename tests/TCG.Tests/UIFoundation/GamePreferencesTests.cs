using TCG.Controller;
using TCG.Settings;
using UnityEngine;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class GamePreferencesTests : GameTest
    {
        [Fact]
        public void SoundStaysOffAcrossARestartAndTheAudioListenerFollowsIt()
        {
            RootController.Create(BundledProperties);
            RootController.Instance.GamePreferences.SoundOn = false;
            RootController.Instance.SaveAll();
            RootController.Delete();

            RootController.Create(BundledProperties);
            var preferences = RootController.Instance.GamePreferences;
            Assert.False(preferences.SoundOn);
            Assert.True(preferences.MusicOn);

            var sound = SceneKit.Inactive("Sound");
            var source = sound.AddComponent<AudioSource>();
            var listener = sound.AddComponent<AudioSettingListener>().Set("clip", source);
            var settingField = typeof(AudioSettingListener).GetField("setting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            settingField.SetValue(listener, System.Enum.Parse(settingField.FieldType, "SoundFX"));
            sound.SetActive(true);
            EngineLoop.Step();
            Assert.False(source.enabled);

            preferences.SoundOn = true;
            Assert.True(source.enabled);
        }
    }
}
