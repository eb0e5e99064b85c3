using System;
using System.Collections.Generic;
using System.Threading;
using ObsaRio.AudioManagement.Util;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;
using UnityEngine.Audio;

namespace ObsaRio.AudioManagement
{
    public class AudioFadeInOutPlayer : IAudioClipPlayer
    {
        private IPool<AudioPlayer> _audioPlayerPool;
        private AudioClip _audioClip;
        private AudioPlayer _player;
        private AudioMixerGroup _audioMixerGroup;
        private float _duration;
        private SynchronizationContext _context;
        
        public event Action OnStop;
        public event Action OnEnd;
        Action OnPlay;
        
        public AudioFadeInOutPlayer(IPool<AudioPlayer> audioPlayerPool, AudioClip audioClip,
            AudioMixerGroup audioMixerGroup, float duration , bool isLooping = false)
        {
            _audioPlayerPool = audioPlayerPool;
            // A pooled player is taken at construction, so each instance holds one player until
            // Dispose returns it.
            _player = audioPlayerPool.Get();
            // The wrapped player's end and stop are this player's, so the facade can release it.
            _player.OnEnd += () => OnEnd?.Invoke();
            _player.OnStop += () => OnStop?.Invoke();
            _player.IsLooping = isLooping;
            _audioClip = audioClip;
            _audioMixerGroup = audioMixerGroup;
            // Stored in milliseconds because TransitionTimer counts elapsed time in milliseconds;
            // 2 seconds becomes 2000.
            _duration = duration * 1000f;
            // Captured on the constructing thread so timer callbacks, which run on a pool thread,
            // can be posted back to it for the volume changes.
            _context = SynchronizationContext.Current;
        }

        public int InstanceID => GetHashCode();

        public void Play()
        {
            FadeIn();
            OnPlay?.Invoke();
        }
        

        private void FadeIn()
        {
            _player.SetClip(_audioClip, _audioMixerGroup);
            _player.Volume = 0f;
            TransitionTimer fadeInTimer = new TransitionTimer();
            // The timer is started only after Play so volume ramps from the silent start; the fade
            // has no completion callback, OnEnd comes from the wrapped player.
            fadeInTimer.Initialize(_duration, _context, OnFadeInIntervalElapsed, null);
            _player.Play();
            fadeInTimer.BeginTransition();
        }
        

        private void OnFadeInIntervalElapsed(float timeElapsed)
        {
            // A clip that ends before its fade has already given its player back.
            if (_player == null) return;
            // Scales toward the player's own volume rather than 1; at 500 of 2000 ms with
            // PlayerVolume 0.8 this gives 0.2.
            _player.Volume = _player.PlayerVolume * (timeElapsed / _duration);
        }

        public List<AudioClip> Clips
        {
            get
            {
                if (_player != null)
                {
                    return new List<AudioClip>(_player.Clips);
                }
                else
                {
                    return new List<AudioClip>();
                }
            }
        }


        /// <summary>
        /// Clears the player so a second Dispose does not return it to the pool twice.
        /// </summary>
        public void Dispose()
        {
            if (_player != null)
            {
                _audioPlayerPool.Return(_player);
                _player = null;
            }
        }
    }
}
