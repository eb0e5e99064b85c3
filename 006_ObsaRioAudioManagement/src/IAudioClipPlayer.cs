/*
 * Contract the facade tracks: an id for its lookup, Play, the current clips, and stop and end
 * events that trigger release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObsaRio.AudioManagement
{
    public interface IAudioClipPlayer : IAudioEvents, IDisposable
    {
        int InstanceID { get; }

        void Play();
        List<AudioClip> Clips { get; }
    }

    public interface IAudioEvents
    {
        event Action OnStop;
        event Action OnEnd;
    }
}
