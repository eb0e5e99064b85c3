/*
 * Keeps the SFX and music mixer channels muted or unmuted to match the player's preferences, and
 * starts the looping background track. On construction it resolves its collaborators, registers
 * for SignalMusicState and SignalSfxState, and applies the stored preferences once through
 * InitializeSounds. After that, each signal mutes or unmutes its own channel. Dispose unregisters
 * both handlers.
 */
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using static Signals.SignalAudio;
using UnityEngine;

namespace Managers
{
    public class AudioManager:System.IDisposable
    {
        private readonly IAudioPlayerFacade _audioPlayerFacade;
        private readonly SignalBus.SignalBus _signalBus;

        private readonly GameStateManager _gameStateManager;
        private readonly IAssetProvider _assetProvider;
        
        private const string GAME_START_AUDIO = "game_start";
        
        public AudioManager()
        {
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            
            _signalBus.Register<SignalMusicState>(MusicStateChangedHandler);
            _signalBus.Register<SignalSfxState>(SfxStateChangedHandler);
            
            InitializeSounds();
        }

        private void InitializeSounds()
        {
            // Preferences store whether a channel is enabled, so they are negated into a mute
            // flag: an enabled preference unmutes the channel.
            SetSfxMuteState(!_gameStateManager.GetSfxPreference());
            SetMusicMuteState((!_gameStateManager.GetMusicPreference()));
        }

        public void SetupBackgroundMusic()
        {
            // Plays only while the first-screen marker is not NONE and then sets it to NONE. Later
            // calls do nothing until something sets the marker again, so the track is not
            // restarted on top of itself.
            if (_gameStateManager.GetFirstScreen() != GameStateData.FirstScreenEnum.NONE)
            {
                _gameStateManager.SetFirstScreen(GameStateData.FirstScreenEnum.NONE);
                // The completion callback is empty; the track is addressed by name on the Music
                // mixer, so the music mute state governs it.
                _audioPlayerFacade.PlayAudioFadeInOut(i => { },"bg_music",AudioMixerType.Music,1.0f,true);
            }
        }

        private void MusicStateChangedHandler(SignalMusicState obj)
        {
            SetMusicMuteState(!obj.Enabled);
        }

        private void SfxStateChangedHandler(SignalSfxState obj)
        {
            SetSfxMuteState(!obj.Enabled);
        }

        /// <summary>
        /// Mutes or unmutes the whole SFX mixer channel through the facade, independently of the
        /// music channel.
        /// </summary>
        private void SetSfxMuteState(bool isMuted)
        {
            if (isMuted)
                _audioPlayerFacade.Mute(AudioMixerType.SFX);
            else _audioPlayerFacade.UnMute(AudioMixerType.SFX);
        }
        
        private void SetMusicMuteState(bool isMuted)
        {
            if (isMuted)
                _audioPlayerFacade.Mute(AudioMixerType.Music);
            else
                _audioPlayerFacade.UnMute(AudioMixerType.Music);
        }

        public void Dispose()
        {
            _signalBus.Unregister<SignalMusicState>(MusicStateChangedHandler);
            _signalBus.Unregister<SignalSfxState>(SfxStateChangedHandler);
        }
    }
}
