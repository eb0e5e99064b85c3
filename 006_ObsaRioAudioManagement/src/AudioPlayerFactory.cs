/*
 * Builds each pooled player: a new GameObject kept across scene loads, with an AudioSource that
 * won't play on activation, wrapped in a 2D AudioPlayer and left inactive.
 */
using ObsaRio.FactoryPattern;
using UnityEngine;

namespace ObsaRio.AudioManagement
{
    public class AudioPlayerFactory : IFactory<AudioPlayer>
    {
        public AudioPlayer Create()
        {
            GameObject go = new GameObject("AudioPlayer");
            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            Object.DontDestroyOnLoad(go);
            AudioPlayer newAudioPlayer = new AudioPlayer(audioSource);
            go.SetActive(false);
            return newAudioPlayer;
        }
    }
}
