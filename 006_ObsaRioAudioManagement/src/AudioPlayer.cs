/*
 * Wraps one Unity AudioSource as a poolable player that reports when its clip finishes. Play
 * starts an async loop that waits Task.Delay(1) between ticks. Each tick watches the source's
 * playback time: once a non-looping clip has shown a positive time and then dropped back to zero,
 * the loop stops and OnEnd fires once. Stop halts the loop and the source, then fires OnStop. The
 * pool hooks switch the GameObject on and off, and OnReset clears every subscriber, restores full
 * volume and drops the clip so the next borrower starts clean.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;
using UnityEngine.Audio;

namespace ObsaRio.AudioManagement
{
    public class AudioPlayer : IAudioClipPlayer, IPoolable
    {
        private AudioSource _audioSource;
        private Transform _targetTransform;

        private bool _didStart;

        #region Events

        public event Action OnStop;
        public event Action OnEnd;

        private Action OnBeforePlay;
        private Action OnPlay;
        private Action OnPause;
        private Action OnResume;
        private Action OnMute;
        private Action OnUnmute;
        
        private bool _endInvoked;
        #endregion

        /// <summary>
        /// Uses Unity's implicit bool check on the source, so a destroyed or missing source yields
        /// null instead of a list.
        /// </summary>
        public List<AudioClip>Clips=>_audioSource? new List<AudioClip> {_audioSource.clip}:null;
        
        public int InstanceID => GetHashCode();
        public bool IsPlaying => _audioSource.isPlaying;
        public bool IsLooping
        {
            get => _audioSource.loop;
            set => _audioSource.loop = value;
        }
        
        /// <summary>
        /// Base volume chosen by the caller. Volume writes the effective value, and a fade scales
        /// its ramp against this one.
        /// </summary>
        public float PlayerVolume { get;private set; } = 1;
        public void SetVolume(float volume)
        {
            PlayerVolume = volume;
            Volume = PlayerVolume;
        }

        public int PoolId => GetHashCode();

        /// <summary>
        /// Without a target transform the source plays fully 2D; the pool's factory never passes
        /// one.
        /// </summary>
        public AudioPlayer(AudioSource audioSource, Transform targetTransform = null, float spatialBlend = 0.75f)
        {
            _audioSource = audioSource;
            _targetTransform = targetTransform;
            InitializeAudioSource(spatialBlend);
        }

        private bool _isTicking;
        /// <summary>
        /// Because the method is async void, callers don't wait for it, and the loop keeps running
        /// until StopTicking clears _isTicking.
        /// </summary>
        private async void StartTicking()
        {
            _isTicking = true;
            while (_isTicking)
            {
                if (_audioSource != null)
                {
                    Tick();
                }

                await Task.Delay(1);
            }
        }
        public void StopTicking()
        {
            _isTicking = false;
        }

        protected void InitializeAudioSource(float spatialBlend)
        {
            if (_targetTransform == null)
            {
                _audioSource.spatialBlend = 0;
                return;
            }
            _audioSource.transform.SetParent(_targetTransform);
            _audioSource.spatialBlend = spatialBlend;
        }

        public void Play()
        {
            OnBeforePlay?.Invoke();
            // Cleared before ticking starts so that a replayed player can raise OnEnd again.
            _endInvoked = false;
            StartTicking();
            _audioSource.Play();
            OnPlay?.Invoke();
        }

        public void Stop()
        {
            StopTicking();
            _audioSource.Stop();
            _didStart = false;
            OnStop?.Invoke();
        }

        /// <summary>
        /// Example: a clip played to its end had time above 0 and now reads 0, so IsDone is true. A
        /// clip that hasn't produced a positive time yet still has _didStart false and counts as
        /// not done.
        /// </summary>
        private bool IsDone => !_audioSource.loop && _didStart && _audioSource.time <= 0;

        private void Tick()
        {
            //flagging the audio source to know it has started playing properly.
            _didStart |= _audioSource.time > 0;
            // _endInvoked limits OnEnd to one call per Play.
            if (IsDone && !_endInvoked)
            {
                StopTicking();
                OnEnd?.Invoke();
                _didStart = false;
                _endInvoked = true;
            }
        }

        private void UnsubscribeFromAllEvents()
        {
            OnBeforePlay = null;
            OnPlay = null;
            OnPause = null;
            OnResume = null;
            OnMute = null;
            OnUnmute = null;
            OnStop = null;
            OnEnd = null;
        }

        public void Dispose()
        {
            Debug.LogError("This should not be called, rather return the object back to the pool!");
        }

        public void OnCreate()
        {
            _audioSource.gameObject.SetActive(false);
        }

        public void OnInitialize()
        {
            if (_audioSource is null)
            {
                Debug.LogError("AudioSource shouldn't be null!");
                return;
            }
            _audioSource.gameObject.SetActive(true);
        }

        public void OnReset()
        {
            PlayerVolume = 1;
            SetVolume(PlayerVolume);
            // Subscribers are cleared before Stop, so stopping during a reset can't raise OnStop
            // back into the facade, which would return the player to the pool a second time.
            UnsubscribeFromAllEvents();
            if (IsPlaying)
            {
                Stop();
            }

            _didStart = false;
            // The loop flag isn't reset here, so each borrower sets IsLooping itself.
            _audioSource.clip = null;
            _audioSource.gameObject.SetActive(false);
        }

        public void SetClip(AudioClip audioClip, AudioMixerGroup audioMixerGroup = null)
        {
            _audioSource.clip = audioClip;
            _audioSource.outputAudioMixerGroup = audioMixerGroup;
            _audioSource.gameObject.name = audioClip? $"{audioClip.name}Player": $"AudioPlayer";
        }

        public float Volume
        {
            set => _audioSource.volume = value;
        }
    }
}
