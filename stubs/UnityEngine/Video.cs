// Stand-in for the Unity engine: UnityEngine.Video (VideoPlayer, VideoClip). No video is decoded; a player
// becomes prepared one frame after Prepare.
using System.Threading;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private VideoClip _clip;
        private int _generation;

        /// <summary>Raised when a Prepare has completed.</summary>
        public event EventHandler prepareCompleted;

        /// <summary>A new clip must be prepared again.</summary>
        public VideoClip clip
        {
            get => _clip;
            set
            {
                if (value == _clip) return;
                _clip = value;
                Unprepare();
            }
        }

        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }

        /// <summary>
        /// Completes on the next frame, posted to the current SynchronizationContext (the main loop's); with none
        /// it completes at once. A Stop or clip change in between cancels it.
        /// </summary>
        public void Prepare()
        {
            int generation = _generation;
            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null)
            {
                CompletePrepare(generation);
                return;
            }
            context.Post(_ => CompletePrepare(generation), null);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
        }

        /// <summary>Stops playback and drops the prepared state, as Unity does.</summary>
        public void Stop() => Unprepare();

        private void Unprepare()
        {
            isPrepared = false;
            _generation++;
        }

        private void CompletePrepare(int generation)
        {
            if (generation != _generation || isPrepared || IsDestroyed) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
    }
}
