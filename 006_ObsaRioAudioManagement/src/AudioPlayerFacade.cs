/*
 * Central entry point for playing sounds through a shared pool of AudioPlayers, each routed into
 * one of three mixer groups. The constructor loads the mixer asset and fills the group lookup;
 * Initialized becomes true only when Master, SFX and Music are all found. Each play call borrows a
 * player, sets its clip and group, and registers it in a lookup keyed by InstanceID. The player's
 * own OnEnd or OnStop then removes it from the lookup and returns it to the pool, or disposes a
 * wrapper such as the fade player. Mute and UnMute write exposed mixer volume parameters named
 * after the mixer type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaRio.AssetManagement;
using ObsaRio.FactoryPattern;
using ObsaRio.Pooling;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace ObsaRio.AudioManagement
{
    public class AudioPlayerFacade : IDisposable,IAudioPlayerFacade
    {
        /// <summary>
        /// Players currently in use, keyed by InstanceID (their hash code); an entry leaves when
        /// its player ends or stops.
        /// </summary>
        private Dictionary<int, IAudioClipPlayer> _audioPlayerLookUp;
        private IAssetProvider _assetProvider;
        private IPool<AudioPlayer> _audioPlayerPool;
        private IFactory<AudioPlayer> _audioPlayerFactory = new AudioPlayerFactory();
        private Dictionary<AudioMixerType, AudioMixerGroup> _mixerLookUp;
        private readonly AudioClipProvider _audioClipProvider;

        public bool Initialized { get; private set; } = false;

        
        public AudioPlayerFacade(IAssetProvider assetProvider, string mixerAssetID)
        {
            _audioPlayerLookUp = new Dictionary<int, IAudioClipPlayer>();
            _mixerLookUp = new Dictionary<AudioMixerType, AudioMixerGroup>();
            _audioPlayerPool = new GenericObjectPool<AudioPlayer>(_audioPlayerFactory, 5,true);
            _assetProvider = assetProvider;
            Initialize(mixerAssetID);
            _audioClipProvider = new AudioClipProvider(_assetProvider);
        }

        private void Initialize(string mixerAssetID)
        {

            AudioMixer masterMixer = _assetProvider.LoadAsset<AudioMixer>(mixerAssetID);
            if (masterMixer == null)
            {
                Debug.LogError($"Missing master mixer with asset id {mixerAssetID}!");
                return;
            }

            // Groups are looked up by name. The first missing group stops initialization, so later
            // groups never reach the lookup and Initialized stays false.
            AudioMixerGroup masterGroup = masterMixer.FindMatchingGroups("Master").FirstOrDefault();
            if(masterGroup==null)
            {
                Debug.LogError("Missing Master mixer group in master mixer!");
                return;
            }
            _mixerLookUp.Add(AudioMixerType.Master, masterGroup);

            AudioMixerGroup sfxGroup = masterMixer.FindMatchingGroups("SFX").FirstOrDefault();
            if(sfxGroup==null)
            {
                Debug.LogError("Missing SFX mixer group in master mixer!");
                return;
            }
            _mixerLookUp.Add(AudioMixerType.SFX, sfxGroup);

            AudioMixerGroup musicGroup = masterMixer.FindMatchingGroups("Music").FirstOrDefault();
            if(musicGroup==null)
            {
                Debug.LogError("Missing Music mixer group in master mixer!");
                return;
            }
            _mixerLookUp.Add(AudioMixerType.Music, musicGroup);

            Initialized = true;

        }
        

        public int PlayOneShot(string assetID, AudioMixerType audioMixerType = AudioMixerType.SFX)
        {
            AudioPlayer audioPlayer = _audioPlayerPool.Get();
            // A pooled player keeps the loop flag left by an earlier borrower, because OnReset
            // doesn't clear it, and a one-shot must not loop.
            if (audioPlayer.IsLooping)
            {
                audioPlayer.IsLooping = false;
            }
            AudioClip assetData = _assetProvider.LoadAsset<AudioClip>(assetID);
            // Needs a completed initialization, because a group missing from the lookup makes the
            // dictionary indexer throw KeyNotFoundException.
            audioPlayer.SetClip(assetData, _mixerLookUp[audioMixerType]);
            // The handlers are registered before Play so they are in place before the polling loop
            // can see the clip finish.
            RegisterForRemovalOnEnd(audioPlayer, true);
            audioPlayer.Play();
            return audioPlayer.InstanceID;
        }

        public int PlayClip(AudioClip clip, AudioMixerType audioMixerType = AudioMixerType.SFX, bool isLooping = false, float volume = 1)
        {
            AudioPlayer audioPlayer = _audioPlayerPool.Get();
            audioPlayer.IsLooping = isLooping;
            // Volume is set explicitly here, while PlayOneShot relies on OnReset having restored
            // it to 1.
            audioPlayer.SetVolume(volume);
            audioPlayer.SetClip(clip, _mixerLookUp[audioMixerType]);
            RegisterForRemovalOnEnd(audioPlayer, false);
            audioPlayer.Play();
            return audioPlayer.InstanceID;
        }

        public void PlayAudioFadeInOut(Action<int> onPlaySuccess, string assetId, AudioMixerType mixerType, float duration,
            bool isLooping=false)
        {
            if (!Initialized)
            {
                Debug.LogError("Not Initialized");
                return;
            }

            var audioClip = _assetProvider.LoadAsset<AudioClip>(assetId);
            IAudioClipPlayer audioClipPlayer =
                new AudioFadeInOutPlayer(_audioPlayerPool, audioClip, _mixerLookUp[AudioMixerType.Music],
                    duration, isLooping);
            RegisterForRemovalOnEnd(audioClipPlayer , true);
            // The caller gets the id before playback starts, so it already holds it before any end
            // or stop event fires.
            onPlaySuccess(audioClipPlayer.InstanceID);
            audioClipPlayer.Play();
        }
        
        private void RegisterForRemovalOnEnd(IAudioClipPlayer iAudioClipPlayer , bool shouldReleaseExplicitly = true)
        {
            //Removing the iAudioClip object on when it has finished playing.
            iAudioClipPlayer.OnEnd += () =>
            {
                _audioPlayerLookUp.Remove(iAudioClipPlayer.InstanceID);
                ReturnClipPlayer(iAudioClipPlayer, shouldReleaseExplicitly);
            };
            
            //Removing the iAudioClip object on when it has been dispose explicitly and it hasn't ended.
            iAudioClipPlayer.OnStop += () =>
            {
                _audioPlayerLookUp.Remove(iAudioClipPlayer.InstanceID);
                ReturnClipPlayer(iAudioClipPlayer, shouldReleaseExplicitly);
            };
            // Dictionary.Add throws on a duplicate key, so a player can't be registered twice
            // while it is still in the lookup. Once it has been removed on end or stop, the same
            // pooled player can be borrowed again and re-added under the same hash code.
            _audioPlayerLookUp.Add(iAudioClipPlayer.InstanceID, iAudioClipPlayer);
        }
        
        private void ReturnClipPlayer(IAudioClipPlayer iAudioClipPlayer, bool shouldReleaseExplicitly)
        {
            List<AudioClip> clips = iAudioClipPlayer.Clips;
            // A bare AudioPlayer goes straight back to the pool. A wrapper such as the fade player
            // is disposed instead, and its Dispose returns the inner AudioPlayer to the pool.
            if (iAudioClipPlayer is AudioPlayer audioPlayer)
            {
                _audioPlayerPool.Return(audioPlayer);
            }
            else
            {
                iAudioClipPlayer.Dispose();
            }
        }

        public void Mute(AudioMixerType mixerType)
        {
            // Sets the exposed parameter, for example "SFX/Volume", to -80 dB, the bottom of the
            // Unity mixer's range, which silences the group.
            _mixerLookUp[mixerType].audioMixer.SetFloat($"{mixerType.ToString()}/Volume", -80);
        }

        public void UnMute(AudioMixerType mixerType)
        {
            // Master and SFX are restored to 0 dB.
            switch (mixerType)
            {
                case AudioMixerType.Master:
                case AudioMixerType.SFX:
                    _mixerLookUp[mixerType].audioMixer.SetFloat($"{mixerType.ToString()}/Volume", 0);
                    break;
                case AudioMixerType.Music:
                    // Music comes back at -5 dB rather than 0, so after unmuting it sits slightly
                    // below the other groups.
                    _mixerLookUp[mixerType].audioMixer.SetFloat($"{mixerType.ToString()}/Volume", -5);
                    break;
                default:
                    break;
            }
        }

        public void Dispose()
        {
        }
    }
}
