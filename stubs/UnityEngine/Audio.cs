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
    }

    public class AudioSource : Behaviour
    {
        private float _startTime;
        private bool _playing;
        private float _pausedAt = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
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

        public void Stop()
        {
            _playing = false;
            _pausedAt = -1f;
        }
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
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
