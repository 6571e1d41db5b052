/*
 * Plays the game's sounds and its music. Each Clip value is mapped to an AudioClip in the
 * inspector; a sound is played by a fresh AudioClipPlayer made from the player prefab, which
 * destroys itself afterwards. Sounds play only while the SoundOn preference is on; the music loops
 * while MusicOn is on and starts or stops when that preference changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TCG.Controller;
using UnityEngine;
using UnityEngine.Audio;

namespace TCG.Audio
{
    /// <summary>
    /// Each sound request passes the SoundOn check and a lookup in the inspector list, then its
    /// clip goes to a new player parented under this object. The music player is held in one field,
    /// so UpdateMusic keeps at most one looping player and stops it when MusicOn turns off. Start
    /// reads the preference once and then follows its changes, and OnDestroy unsubscribes only
    /// while the RootController still exists, since the Preferences property reaches through it.
    /// </summary>
    public class AudioPlayer : MonoBehaviourSingleton<AudioPlayer>
    {
        public enum Clip
        {
            ButtonClick,
            ClickNotAllowed,
            CardMoved,
            UnlockCardPack,
            ScreenOpens,
            ScreenCloses,
            CoinsAdded,
            DiamondsAdded,
            TutorialStart,
            ShieldUsed,
            ReviveUsed,
            Drain,
            Energize,
            HealUsed,
            PlayerIsHit,
            BattleCountDownPling,
            BattleCountDownHighPling,
            Defeat,
            Victory
        }

        [Serializable]
        public class ClipEntry
        {
            public Clip clip;
            public AudioClip audioClip;
        }

        [SerializeField]
        private AudioClipPlayer playerPrefab;

        [SerializeField]
        private AudioMixerGroup soundMixerGroup;

        [SerializeField]
        private AudioMixerGroup musicMixerGroup;

        /// <summary>
        /// Searched linearly on each play; if a Clip appears twice the first entry wins, and a Clip
        /// with no entry plays nothing.
        /// </summary>
        [SerializeField]
        private List<ClipEntry> clips = new List<ClipEntry>();

        [SerializeField]
        private AudioClip music;

        /// <summary>
        /// Holds the looping music player while music plays and is null otherwise; UpdateMusic
        /// checks it so it never starts a second one.
        /// </summary>
        private AudioClipPlayer _musicPlayer;

        /// <summary>
        /// Plays the clip after the delay (seconds) if an AudioPlayer is in the scene.
        /// </summary>
        public static void PlayIfAvailable(Clip clip, float delay = 0f)
        {
            if (!IsAvailable)
            {
                return;
            }

            // A delay of zero or less plays at once; a positive one runs a coroutine on the
            // singleton, so SoundOn is checked when the delay ends, not when the sound was asked
            // for.
            if (delay > 0f)
            {
                Instance.StartCoroutine(Instance.PlayAfter(clip, delay));
            }
            else
            {
                Instance.Play(clip);
            }
        }

        public void Play(Clip clip)
        {
            if (!Preferences.SoundOn)
            {
                return;
            }

            AudioClip audioClip = GetAudioClip(clip);
            // A missing entry or an empty prefab field skips the sound without any message.
            if (audioClip == null || playerPrefab == null)
            {
                return;
            }

            AudioClipPlayer player = Instantiate(playerPrefab);
            player.transform.SetParent(transform, false);
            player.Play(audioClip, soundMixerGroup);
        }

        protected override void Start()
        {
            base.Start();
            UpdateMusic();
            Preferences.PreferenceChangedEvent += OnPreferenceChanged;
        }

        protected override void OnDestroy()
        {
            // Preferences dereferences RootController.Instance, so unsubscribing once it is gone
            // would throw a NullReferenceException.
            if (Controller.RootController.Instance != null)
            {
                Preferences.PreferenceChangedEvent -= OnPreferenceChanged;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Read again on every use, so Start, Play, UpdateMusic and the change handler all need the
        /// RootController to exist.
        /// </summary>
        private static GamePreferences Preferences
        {
            get { return Controller.RootController.Instance.GamePreferences; }
        }

        private IEnumerator PlayAfter(Clip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            Play(clip);
        }

        private AudioClip GetAudioClip(Clip clip)
        {
            ClipEntry entry = clips.Find(e => e.clip == clip);
            return entry == null ? null : entry.audioClip;
        }

        private void OnPreferenceChanged(string key)
        {
            // Only MusicOn needs a reaction, because SoundOn is read afresh on each Play.
            if (key == "MusicOn")
            {
                UpdateMusic();
            }
        }

        private void UpdateMusic()
        {
            // Example: with MusicOn on, music and prefab set and no player yet, a player starts;
            // turning MusicOn off stops it and clears the field, so turning it on again starts a
            // fresh one.
            bool play = Preferences.MusicOn && music != null && playerPrefab != null;
            if (play && _musicPlayer == null)
            {
                _musicPlayer = Instantiate(playerPrefab);
                _musicPlayer.transform.SetParent(transform, false);
                _musicPlayer.PlayLooping(music, musicMixerGroup);
            }
            else if (!play && _musicPlayer != null)
            {
                _musicPlayer.Stop();
                _musicPlayer = null;
            }
        }
    }
}
