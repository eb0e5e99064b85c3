// Stand-in for the Unity engine: Animator, Animation and AnimationClip. No animation is evaluated; the
// clips have a length and the Animation component knows its clips by name.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>No controller or state machine here: CrossFade and SetTrigger have nothing to drive.</summary>
    public class Animator : Behaviour
    {
        /// <summary>A stable 32-bit hash of the name (FNV-1a over UTF-8); equal names give equal ids.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return unchecked((int)hash);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer)
        {
        }

        public void SetTrigger(int id)
        {
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }
    }

    /// <summary>A clip: only its length is known here.</summary>
    public class AnimationClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length { get; set; }
    }

    /// <summary>Holds clips by name; nothing is animated.</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();

        public void AddClip(AnimationClip clip, string newName)
        {
            _clips[newName] = clip;
        }

        /// <summary>False if no clip has that name.</summary>
        public bool Play(string animation) => _clips.ContainsKey(animation);
    }
}
