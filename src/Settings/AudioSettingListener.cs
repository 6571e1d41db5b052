/*
 * Enables or disables an AudioSource to match the player's music or sound-effect preference. The
 * preference is applied at Start, whenever the MusicOn or SoundOn preference changes, and whenever
 * a new source is assigned through Clip. A disabled AudioSource stops playing, so this switches
 * sound off entirely rather than lowering volume.
 */
using TCG.Controller;
using UnityEngine;

namespace TCG.Settings
{
    public class AudioSettingListener : MonoBehaviour
    {
        private enum AudioSetting
        {
            Music,
            SoundFX
        };

        [SerializeField]
        private AudioSource clip;

        [SerializeField]
        private AudioSetting setting;

        public AudioSource Clip
        {
            set
            {
                clip = value;
                UpdateValue();
            }
            get
            {
                return clip;
            }
        }

        private void Start()
        {
            UpdateValue();
            RootController.Instance.GamePreferences.PreferenceChangedEvent += OnPreferenceChanged;
        }

        private void OnDestroy()
        {
            RootController.Instance.GamePreferences.PreferenceChangedEvent -= OnPreferenceChanged;
        }

        private void OnPreferenceChanged(string key)
        {
            // A change to either key triggers an update, even a change to the key this listener
            // doesn't follow; re-reading gives the same result.
            if (key == "MusicOn"
                || key == "SoundOn")
            {
                UpdateValue();
            }
        }

        private void UpdateValue()
        {
            if (clip != null)
            {
                clip.enabled = (setting == AudioSetting.Music) ? RootController.Instance.GamePreferences.MusicOn : RootController.Instance.GamePreferences.SoundOn;
            }
        }

    }
}
