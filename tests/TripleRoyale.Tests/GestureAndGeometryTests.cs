/*
 * Drives gesture recognition by feeding fake touches and stepping the player loop frame by frame.
 * It checks whether pairs of squares overlap, plain or rotated. It also plays tweens and checks
 * the completion event, the audio player and the path waypoints.
 */
using System.Collections.Generic;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using Utils.Geometry;
using Utils.GestureDetection;
using Xunit;

namespace TripleRoyale.Tests
{
    public class GestureTests : EngineTest
    {
        private class Swipes : ISwipeGesture
        {
            /// <summary>
            /// Directions are recorded in the order the callbacks fire; the track type is ignored.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            public void LeftSwipe(string trackType) => Seen.Add("left");
            public void RightSwipe(string trackType) => Seen.Add("right");
            public void UpSwipe(string trackType) => Seen.Add("up");
            public void DownSwipe(string trackType) => Seen.Add("down");
        }

        [Fact]
        public void ASwipeIsRecognisedByItsDirectionAndATapIsNot()
        {
            var registrar = new SwipeRegistrar();
            var swipes = new Swipes();
            registrar.Register(swipes);
            try
            {
                // A 300-unit leftward move with only 10 units of drift, expected to count as left.
                Swipe(new Vector2(500, 800), new Vector2(200, 810), 0.3f);
                // A 300-unit rise, expected to count as up.
                Swipe(new Vector2(500, 800), new Vector2(505, 1100), 0.3f);
                // A move of 2 by 1 units, a tap, which must record nothing.
                Swipe(new Vector2(500, 800), new Vector2(502, 801), 0.3f);
            }
            finally
            {
                // Clearing the touches before disposal means a swipe that throws never leaves a
                // finger down for later frames or tests.
                Input.FeedTouches();
                registrar.Dispose();
            }

            // Only the two real swipes appear, in the order they were made.
            Assert.Equal(new[] { "left", "up" }, swipes.Seen);
        }

        /// <summary>A finger lands, moves for the given time and lifts, one frame each end.</summary>
        private static void Swipe(Vector2 from, Vector2 to, float seconds)
        {
            // The Began touch gets its own frame, so the start position is seen before any
            // movement.
            Input.FeedTouches(new Touch { position = from, phase = TouchPhase.Began });
            PlayerLoop.Step();
            Input.FeedTouches(new Touch { position = to, phase = TouchPhase.Moved });
            // The Moved touch is fed again on every frame for the given time, which sets the
            // swipe's duration.
            PlayerLoop.RunFor(seconds);
            Input.FeedTouches(new Touch { position = to, phase = TouchPhase.Ended });
            PlayerLoop.Step();
            // With no touches fed, the following frame sees the finger gone.
            Input.FeedTouches();
        }
    }

    public class SquareGeometryTests
    {
        [Fact]
        public void EqualUnrotatedSquaresOverlapWhenTheyCrossOrTouchButNotWhenApart()
        {
            var squares = new SquareUtils();
            var square = new Square(2, 0, 0, 0);

            Assert.True(squares.CheckSquareOverlap(square, new Square(2, 1.5f, 1, 0)));
            // The name calls the offset-2 case touching, and touching counts as overlap.
            Assert.True(squares.CheckSquareOverlap(square, new Square(2, 2, 0, 0)));
            // At an offset of 2.5 the squares are apart, so there is no overlap.
            Assert.False(squares.CheckSquareOverlap(square, new Square(2, 2.5f, 0, 0)));
        }

        [Fact]
        public void RotatedOrUnequalSquaresOverlapOnlyWhenTheyCross()
        {
            var squares = new SquareUtils();
            var square = new Square(2, 0, 0, 0);

            Assert.True(squares.CheckSquareOverlap(square, new Square(1, 1.2f, 0, 0)));
            Assert.False(squares.CheckSquareOverlap(square, new Square(1, 1.5f, 0, 0)));
            Assert.False(squares.CheckSquareOverlap(square, new Square(1, 3, 0, 0)));
            // A quarter-turn of PI/4 radians pushes the corners outward, so an offset of 2.2 still
            // crosses.
            Assert.True(squares.CheckSquareOverlap(square, new Square(2, 2.2f, 0, Mathf.PI / 4)));
            Assert.False(squares.CheckSquareOverlap(square, new Square(2, 2.5f, 0, Mathf.PI / 4)));
        }
    }

    public class TweenAnimationTests : EngineTest
    {
        [Fact]
        public void ATweenKeepsItsInspectorEventBesideItsClipAndItsPathWhenPlayedBackwards()
        {
            var provider = AudioTests.NewProvider();
            // The audio facade is bound before any tween plays its clip.
            DependencyProvider.BindInstanceAsSingle<IAudioPlayerFacade>(new AudioPlayerFacade(provider, "Master"));
            var scale = new GameObject("Scaled").AddComponent<TweenAnimation>();
            scale.tweenType = DG.Tweening.DOTweenAnimation.AnimationType.Scale;
            scale.tweenVector = Vector3.one * 2;
            scale.duration = 0.1f;
            scale.isOnCompleteEvent = true;
            scale.onComplete = new UnityEngine.Events.UnityEvent();
            int completed = 0;
            scale.onComplete.AddListener(() => completed++);
            scale.playAudioClip = true;
            scale.audioClip = provider.LoadAsset<AudioClip>("tile_tap");
            scale.PlayTween();
            // 0.3 seconds covers the 0.1-second duration, so the completion event fires exactly
            // once.
            PlayerLoop.RunFor(0.3f);
            Assert.Equal(1, completed);
            // The expected object name is the clip's name with "Player" appended.
            Assert.Equal("tile_tapPlayer", Object.FindObjectOfType<AudioSource>().gameObject.name);

            var moved = new GameObject("Moved").AddComponent<TweenAnimation>();
            moved.animationType = AnimationType.Path;
            moved.path = moved.gameObject.AddComponent<DG.Tweening.DOTweenPath>();
            moved.path.wps = new List<Vector3> { new Vector3(1, 0, 0), new Vector3(2, 0, 0) };
            moved.tweenTo = false;
            moved.PrePlaySetup();
            // Calling setup twice on a backwards path must leave the waypoints in their original
            // order.
            moved.PrePlaySetup();
            Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(2, 0, 0) }, moved.path.wps);
        }
    }
}
