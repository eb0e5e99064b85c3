// Stand-in for the Unity engine: AudioSource, AudioClip and UnityEngine.Audio mixers. No sound is
// produced; a playing source follows its clip's length over simulated time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A clip holds only its length; the blank placeholder for missing art is one silent second.</summary>
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        public int frequency => 44100;
        public int channels => 2;
        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        private float _startTime;
        private bool _playing;
        private float _pausedAt = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Length => clip != null ? clip.length : 0f;

        public bool isPlaying
        {
            get
            {
                Refresh();
                return _playing && _pausedAt < 0;
            }
        }

        /// <summary>Seconds into the clip; 0 when stopped or when a non-looping clip has ended.</summary>
        public float time
        {
            get
            {
                Refresh();
                if (!_playing) return 0f;
                float elapsed = (_pausedAt >= 0 ? _pausedAt : Time.time) - _startTime;
                return loop && Length > 0 ? elapsed % Length : elapsed;
            }
            set => _startTime = Time.time - value;
        }

        private void Refresh()
        {
            if (_playing && !loop && _pausedAt < 0 && Time.time - _startTime >= Length) _playing = false;
        }

        public void Play()
        {
            if (clip == null) return;
            _startTime = Time.time;
            _pausedAt = -1f;
            _playing = true;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
        }

        public void Stop()
        {
            _playing = false;
            _pausedAt = -1f;
        }

        public void Pause()
        {
            if (_playing && _pausedAt < 0) _pausedAt = Time.time;
        }

        public void UnPause()
        {
            if (_pausedAt < 0) return;
            _startTime += Time.time - _pausedAt;
            _pausedAt = -1f;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// A mixer: its groups come from its data file's serialized field "groups" (names); exposed
    /// parameters hold the floats set on them.
    /// </summary>
    public class AudioMixer : Object
    {
        [SerializeField] private List<string> groups = new List<string>();
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private Dictionary<string, AudioMixerGroup> _groupObjects;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Groups whose name or path ends with the given sub-path, as Unity matches them.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            _groupObjects ??= groups.ToDictionary(g => g, g => new AudioMixerGroup { name = g, audioMixer = this });
            return _groupObjects.Where(g => string.IsNullOrEmpty(subPath) || g.Key == subPath || g.Key.EndsWith("/" + subPath))
                .Select(g => g.Value).ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _parameters.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
