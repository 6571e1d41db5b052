/*
 * Plays a clip on a serialized AudioSource, either once or on loop. A one-shot player destroys its
 * own object after the clip's length; a looping player runs until Stop destroys it.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

namespace TCG.Audio
{
    public class AudioClipPlayer : MonoBehaviour
    {
        [SerializeField]
        private AudioSource source;

        public void Play(AudioClip clip, AudioMixerGroup mixerGroup)
        {
            source.loop = false;
            source.PlayOneShot(clip);
            source.outputAudioMixerGroup = mixerGroup;
            // The object destroys itself after clip.length seconds, so each one-shot sound needs
            // its own player object.
            Destroy(gameObject, clip.length);
        }

        public void PlayLooping(AudioClip clip, AudioMixerGroup mixerGroup)
        {
            source.loop = true;
            source.clip = clip;
            source.Play();
            source.outputAudioMixerGroup = mixerGroup;
        }

        public void Stop()
        {
            Destroy(gameObject);
        }
    }
}
