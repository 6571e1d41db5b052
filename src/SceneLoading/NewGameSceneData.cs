/*
 * Snapshots the music, sound and culture settings at construction, taken from the root
 * controller's game preferences and the localization culture. The next scene can then write them
 * back, either to PlayerPrefs with RestorePlayerPrefs or to the game preferences with
 * RestoreGamePreferences.
 */
using IXBERO.Localization;
using TCG.Controller;
using UnityEngine;

namespace TCG.SceneLoading
{
    /// <summary>
    /// Keeps the music, sound and language settings across the start of a new game.
    /// </summary>
    public class NewGameSceneData : ISceneData
    {
        private bool _musicOn;
        private bool _soundOn;
        private Localization.Culture _currentCulture;

        public NewGameSceneData()
        {
            GamePreferences gamePreferences = RootController.Instance.GamePreferences;
            _musicOn = gamePreferences.MusicOn;
            _soundOn = gamePreferences.SoundOn;
            _currentCulture = IXBERO.Localization.Localization.CurrentCulture;
        }

        public void RestorePlayerPrefs()
        {
            // Flags are stored as 1 for on and 0 for off. The culture is restored here too,
            // whereas RestoreGamePreferences writes back only the two flags.
            PlayerPrefs.SetInt("MusicOn", _musicOn ? 1 : 0);
            PlayerPrefs.SetInt("SoundOn", _soundOn ? 1 : 0);
            IXBERO.Localization.Localization.CurrentCulture = _currentCulture;
        }

        public void RestoreGamePreferences()
        {
            GamePreferences gamePreferences = RootController.Instance.GamePreferences;
            gamePreferences.MusicOn = _musicOn;
            gamePreferences.SoundOn = _soundOn;
        }
    }
}
