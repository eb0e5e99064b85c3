/*
 * Public audio API. The play calls either return a player id or report it through a callback, and
 * Mute and UnMute act on a whole mixer group chosen by type.
 */
using System;
using UnityEngine;

namespace ObsaRio.AudioManagement
{
    public interface IAudioPlayerFacade:IDisposable
    {
        int PlayOneShot(string assetID, AudioMixerType audioMixerType = AudioMixerType.SFX);
        int PlayClip(AudioClip clip, AudioMixerType audioMixerType = AudioMixerType.SFX,
            bool isLooping = false, float volume = 1);

        void PlayAudioFadeInOut(Action<int> onPlaySuccess, string assetId, AudioMixerType mixerType, float duration,
            bool isLooping=false);
        void Mute(AudioMixerType mixerType);
        void UnMute(AudioMixerType mixerType);
        
    }
}
