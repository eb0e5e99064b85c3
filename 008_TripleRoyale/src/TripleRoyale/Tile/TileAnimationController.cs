/*
 * Drives a tile's animations: tinting, the flight from the board into the tile rack, moves within
 * the rack, the undo move back, highlight, hint, pop-in and two discard sequences, together with
 * tap and settle sounds and pooled particles. Movement uses two DOTween tweeners, and while either
 * is non-null a flight counts as running. _tileMoveState switches from PlayArea to TileRack when
 * the first flight settles and back when an undo move completes, and MoveTileToPos chooses its
 * behaviour from it. Exit sequences chain through one-shot onComplete listeners and end by
 * returning the tile to the pool and raising TileRackToDisappear. Initialise must run before any
 * of these.
 */
using System;
using System.Collections;
using DG.Tweening;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.Rendering;
using System.Threading.Tasks;
using TripleRoyale.GameBoard;
using TripleRoyale.ParticleEffectSystem.BaseClasses;
using Extensions;
using Extensions.UnityEventExtensions;

namespace TripleRoyale.Tile
{
    public class TileAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Default move duration for MoveTileToPos and the tint fade-in time; the tint fade-out
        /// uses a fixed 0.2 s.
        /// </summary>
        private const float ANIMATION_DURATION = 0.4f;
        private const float FADE_DURATION = 0.4f;
        /// <summary>
        /// Peak root scale during a board-to-rack flight, reached over the first 20% of the
        /// duration and undone over the next 20%.
        /// </summary>
        private const float TILE_SCALE_UP = 2f;
        private const string TILE_RACK_EXPERIMENT = "tile_rack";

        [SerializeField] private GameObject tileViewObj;
        [SerializeField] private TweenAnimation tileRotate;

        [SerializeField] private DoTweenAnimationSequencer highlightTile;

        [SerializeField] private DoTweenAnimationSequencer deHighlightTile;

        [SerializeField] private DoTweenAnimationSequencer
            disappearInTween; // InTween will make tile scale to zero.Once Scale is Zero Out tween will trigger

        [SerializeField] private DoTweenAnimationSequencer disappearOutTween;
        [SerializeField] private DoTweenAnimationSequencer tileInJumpAnimation;
        [SerializeField] private DoTweenAnimationSequencer tileInPopAnimation;

        [SerializeField] private DoTweenAnimationSequencer tileIconHintPlay;


        [SerializeField] private DoTweenAnimationSequencer tileEndJump;
        [SerializeField] private DoTweenAnimationSequencer tileEndDiscard;

        [SerializeField] private SpriteRenderer tileTint;
        [SerializeField] private SpriteRenderer tileBG;
        [SerializeField] private SpriteRenderer tileIcon;
        [SerializeField] private SortingGroup mainSortingGroup;
        [SerializeField] private Transform midEffectHolder;
        [SerializeField] private Transform lowerEffectHolder;
        [SerializeField] private Transform upperEffectHolder;

        /// <summary>
        /// Alpha that the animated tint fades to; the instant path uses a fixed 0.6 instead.
        /// </summary>
        [SerializeField] private float tileTintTarget;
        [SerializeField] private Color fadeColor;
        [SerializeField] private TweenAnimation undoRotate;
        /// <summary>
        /// Indexed by the chosen experiment variant, so it needs an entry for every variant index
        /// GetChosenVariant can return.
        /// </summary>
        [SerializeField] Color[] tintColor;

        private Tile _tile;

        #region TILE_FLY

        Vector3 _start, _diff, _target;
        float _duration;
        float _startTime;
        private bool _waitVariableForTileFlyAnimation;
        bool _isPlaying = false;

        #endregion

        private Core.PoolManager _poolManager;
        private TileRegistry _tileRegistry;
        private IAudioPlayerFacade _audioPlayerFacade;
        /// <summary>
        /// Non-null only while the board-to-rack flight runs; PostTileSettleOnTileRack kills it and
        /// clears it.
        /// </summary>
        private Tweener _playAreaToTileRackTweener;
        /// <summary>
        /// Non-null while a move within the rack runs; it is cleared in its own OnComplete or
        /// killed when a newer rack move replaces it.
        /// </summary>
        private Tweener _tileRackUpdateTweener;
        private int _experimentValue;
        /// <summary>
        /// Separate from Tile.TileCurrentArea: it starts at PlayArea, becomes TileRack when a
        /// flight settles, and returns to PlayArea after an undo move.
        /// </summary>
        private TileCurrentArea _tileMoveState;
        private SignalBus.SignalBus _signalBus;

        public void Initialise(Tile tile)
        {
            _tile = tile;
            _tileMoveState = TileCurrentArea.PlayArea;
            _poolManager = DependencyProvider.GetInstanceAsSingle<Core.PoolManager>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            // The variant is read once here, so the tint color stays fixed until Initialise runs
            // again.
            _experimentValue = ExperimentWrapper.Instance.GetChosenVariant(TILE_RACK_EXPERIMENT);
            tileTint.color = tintColor[_experimentValue];
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
        }

        /// <summary>
        /// Enabling activates the tint object first so the fade is visible, then either tweens
        /// alpha to tileTintTarget over 0.4 s or sets the variant color at alpha 0.6 at once.
        /// Disabling fades to 0 over 0.2 s and deactivates the object when done, or sets alpha 0
        /// and deactivates it immediately.
        /// </summary>
        public void PlayTint(bool isEnabled, bool isInstant = false)
        {
            if (isEnabled)
            {
                tileTint.gameObject.SetActive(true);

                if (!isInstant)
                    tileTint.DOFade(tileTintTarget, ANIMATION_DURATION);
                else
                {
                    Color col = tintColor[_experimentValue];
                    col.a = 0.6f;
                    tileTint.color = col;
                }

                return;
            }

            if (!isInstant)
                tileTint.DOFade(0, 0.2f).OnComplete(() => { tileTint.gameObject.SetActive(false); });
            else
            {
                Color col = tintColor[_experimentValue];
                col.a = 0f;
                tileTint.color = col;
                tileTint.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Waits for any rack move and then any board-to-rack flight to finish, so the undo move
        /// does not start while either tween runs. It then switches to the TileMove layer, plays
        /// undoRotate after 0.1 s and tweens the local position. On completion it marks the tile as
        /// back in PlayArea, fires the animations-complete signal with false, plays the tap
        /// particle, runs the callback and restores the Tile layer.
        /// </summary>
        public IEnumerator MoveTileTo(Vector3 pos, Action callback = null, float duration = 0.4f)
        {
            if (_tileRackUpdateTweener != null)
            {
                yield return _tileRackUpdateTweener.WaitForCompletion();
                // The null-conditional is needed because the tween's own completion handler may
                // already have cleared the field while this coroutine waited.
                _tileRackUpdateTweener?.Kill();
                _tileRackUpdateTweener = null;
            }

            if (_playAreaToTileRackTweener != null)
            {
                yield return _playAreaToTileRackTweener.WaitForCompletion();
                _playAreaToTileRackTweener?.Kill();
                _playAreaToTileRackTweener = null;
            }

            mainSortingGroup.sortingLayerName = "TileMove";
            Invoke(nameof(UndoRotate), 0.1f);
            _tile.transform.DOLocalMove(pos, duration)
                .OnComplete(() =>
                {
                    _tileMoveState = TileCurrentArea.PlayArea;
                    _signalBus.Fire(new Signals.GameBoardSignals.SignalOnAnimationsStartComplete(false));
                    PlayTapParticle();
                    callback?.Invoke();
                    mainSortingGroup.sortingLayerName = "Tile";
                });
        }

        private void UndoRotate()
        {
            undoRotate.PlayTween();
        }

        /// <summary>
        /// In PlayArea state the first call starts the flight: a scale pop, a local move that
        /// settles through PostTileSettleOnTileRack, and a tilt scheduled 0.1 s before the end.
        /// Later calls during the flight only retarget it with ChangeEndValue instead of restarting
        /// it. In TileRack state any running rack move is killed and replaced. Example: duration
        /// 0.4 gives 0.08 s up, 0.08 s down and the tilt at 0.3 s.
        /// </summary>
        public void MoveTileToPos(Vector3 target, float duration = ANIMATION_DURATION)
        {
            if (_tileMoveState == TileCurrentArea.PlayArea)
            {
                if (_playAreaToTileRackTweener == null)
                {
                    _tile.transform.DOScale(TILE_SCALE_UP, 0.2f * duration).OnComplete(() =>
                    {
                        _tile.transform.DOScale(1, 0.2f * duration);
                    });
                    _playAreaToTileRackTweener = _tile.transform.DOLocalMove(target, duration)
                        .OnComplete(PostTileSettleOnTileRack);
                    Invoke(nameof(TileTiltAnimationOnSettle), duration - 0.1f);
                }
                else
                {
                    _playAreaToTileRackTweener.ChangeEndValue(target);
                }
            }

            if (_tileMoveState == TileCurrentArea.TileRack)
            {
                if (_tileRackUpdateTweener != null)
                {
                    _tileRackUpdateTweener.Kill();
                    _tileRackUpdateTweener = null;
                }

                // Clearing the field on completion lets IsTileFlyAnimationRunning report false
                // once the rack move ends.
                _tileRackUpdateTweener = _tile.transform.DOLocalMove(target, duration).OnComplete(() =>
                {
                    _tileRackUpdateTweener.Kill();
                    _tileRackUpdateTweener = null;
                });
            }
        }

        /// <summary>
        /// Removes the tile from TileRegistry's animating set and switches to TileRack, so later
        /// MoveTileToPos calls take the rack path; clearing the tweener marks the flight as
        /// finished.
        /// </summary>
        private void PostTileSettleOnTileRack()
        {
            _tileRegistry.UnregisterAnimatingTiles(_tile.TileId);
            _tileMoveState = TileCurrentArea.TileRack;
            _playAreaToTileRackTweener.Kill();
            _playAreaToTileRackTweener = null;
        }

        private void TileTiltAnimationOnSettle()
        {
            tileRotate.PlayTween();
        }

        public bool IsTileFlyAnimationRunning()
        {
            return _tileRackUpdateTweener != null || _playAreaToTileRackTweener != null;
        }

        // Exit Animation:

        public void PlayDisappearAnimation(Action callBack = null)
        {
            // eventStar tiles get the leaderboard match particle and others get the regular one; a
            // null from the pool only skips the effect.
            ParticleEffectSystem.BaseClasses.ParticleEffectSystem particleEffectSystem = null;
            if (_tile.TileModel.Tiletype == Tiletype.eventStar)
            {
                particleEffectSystem = _poolManager.GetLeaderboardTileMatchParticleEffectFromPool();
            }
            else
            {
                particleEffectSystem = _poolManager.GetTileMatchParticleEffectPool();
            }

            if (particleEffectSystem != null)
            {
                Transform particleEffectSystemTransform = particleEffectSystem.transform;
                particleEffectSystemTransform.SetLayer(upperEffectHolder.gameObject.layer);
                particleEffectSystemTransform.localPosition = upperEffectHolder.transform.position;
                particleEffectSystem.Play();
            }

            // Listeners are attached with AddListenerOnce before Play. The out tween starts only
            // after the in tween completes, and the callback runs after the tile has been returned
            // to the pool and its sorting order reset.
            disappearInTween.onComplete.AddListenerOnce(() =>
            {
                disappearOutTween.onComplete.AddListenerOnce(() =>
                {
                    ReturnParticleOnComplete(_tile.TileId);
                    _tile.SetSortingOrder(0);
                    callBack?.Invoke();
                });
                disappearOutTween.Play();
            });
            disappearInTween.Play();
        }

        public void PlayTileEndDiscard(Action callBack = null)
        {
            // After the jump: a match particle plays, the background and icon fade over about 0.2
            // s alongside the discard sequence, and when the discard completes the tile returns to
            // the pool and the callback runs.
            tileEndJump.onComplete.AddListenerOnce(() =>
            {
                var particleEffectSystem =
                    _poolManager.GetTileMatchParticleEffectPool();
                if (particleEffectSystem != null)
                {
                    Transform particleEffectSystemTransform = particleEffectSystem.transform;
                    particleEffectSystemTransform.SetLayer(upperEffectHolder.gameObject.layer);
                    particleEffectSystemTransform.localPosition = upperEffectHolder.transform.position;
                    particleEffectSystem.Play();
                }

                StartCoroutine(LerpFade());
                tileEndDiscard.onComplete.AddListenerOnce(() =>
                {
                    ReturnParticleOnComplete(_tile.TileId);
                    _tile.SetSortingOrder(0);
                    callBack?.Invoke();
                });
                tileEndDiscard.Play();
            });
            tileEndJump.Play();
        }

        /// <summary>
        /// Each frame sets white with alpha lerped from 1 toward 0 by elapsed/0.2. The loop exits
        /// before alpha reaches 0, so the last step assigns fadeColor. Example at 60 fps: about 12
        /// frames, with a final lerped alpha near 0.08.
        /// </summary>
        IEnumerator LerpFade()
        {
            float timeElapsed = 0;
            float duration = 0.2f;

            while (timeElapsed < duration)
            {
                float res = Mathf.Lerp(1, 0, timeElapsed / duration);
                Color col = new Color(1, 1, 1, res);
                tileBG.color = col;
                tileIcon.color = col;
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            tileBG.color = fadeColor;
            tileIcon.color = fadeColor;
        }

        /// <summary>
        /// Looks the tile up by id in TileRegistry, returns it to the pool, and only then raises
        /// TileRackToDisappear on its overrides.
        /// </summary>
        private void ReturnParticleOnComplete(int tileId)
        {
            var tile = _tileRegistry.GetTileFromTileId(tileId);
            _poolManager.ReturnTileToPool(tile);
            tile.TileOverrides.GetOverrideStateMachine()
                .RaiseStateMachineTransition(Overrides.Transitions.TileRackToDisappear);
        }

        // Enter Animation
        public void PlayHighlightTile()
        {
            // Switches to the TileMove layer; it stays there until PlayDeHighlightTile(true),
            // HintDeHighlight, Dispose or the end of an undo move restores Tile.
            mainSortingGroup.sortingLayerName = "TileMove";
            PlayTapParticle();
            // The tap sound is tied to the sequence's onPlay through a one-shot listener, so it
            // plays once per highlight.
            highlightTile.onPlay.AddListenerOnce(() =>
            {
                _audioPlayerFacade.PlayOneShot("tile_tap");
            });
            highlightTile.Play();
        }

        /// <summary>
        /// Unlike the match particles, the tap particle is parented to upperEffectHolder at its
        /// origin, so it follows the tile.
        /// </summary>
        private void PlayTapParticle()
        {
            // Play Tap Particle at upper layer
            var particleEffectSystem =
                _poolManager.GetTileTapParticleEffectPool();
            if (particleEffectSystem != null)
            {
                Transform particleEffectSystemTransform = particleEffectSystem.transform;
                particleEffectSystemTransform.SetLayer(upperEffectHolder.gameObject.layer);
                particleEffectSystem.SetParent(upperEffectHolder);
                particleEffectSystemTransform.localPosition = Vector3.zero;
                particleEffectSystem.Play();
            }
        }


        public void PlayDeHighlightTile(bool setTileLayer = false)
        {
            if (setTileLayer)
            {
                mainSortingGroup.sortingLayerName = "Tile";
            }

            deHighlightTile.Play();
        }

        public void HintHighlight()
        {
            mainSortingGroup.sortingLayerName = "TileMove";
            tileIconHintPlay.Play();
        }

        public void HintDeHighlight()
        {
            mainSortingGroup.sortingLayerName = "Tile";
            tileIconHintPlay.Stop();
            tileViewObj.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Only tiles whose index % 5 == 4, such as 4, 9 and 14, play audio: a tap 500 ms after the
        /// start and a settle at the end. The onStart listener is async, so the delay does not hold
        /// up the sequence. callBack runs for every tile.
        /// </summary>
        public void PlayTileInPopAnimation(int tileIndex, Action callBack = null)
        {
            tileInPopAnimation.onStart.AddListenerOnce(async () =>
            {
                if ((tileIndex % 5) == 4)
                {
                    await Task.Delay(500);
                    _audioPlayerFacade.PlayOneShot("tile_tap");
                }
            });
            tileInPopAnimation.onComplete.AddListenerOnce(() =>
            {
                if ((tileIndex % 5) == 4)
                {
                    _audioPlayerFacade.PlayOneShot("tile_settle");
                }
                
                callBack?.Invoke();
            });
            tileInPopAnimation.Play();
        }

        public void PlayTileSettleAudio()
        {
            _audioPlayerFacade.PlayOneShot("tile_settle");
        }

        public void PlayTileTapAudio()
        {
            _audioPlayerFacade.PlayOneShot("tile_tap");
        }

        /// <summary>
        /// Restores the Tile layer and hides the tint instantly, without a tween, so nothing is
        /// still fading when the pooled tile is reused.
        /// </summary>
        public void Dispose()
        {
            mainSortingGroup.sortingLayerName = "Tile";
            PlayTint(false, true);
        }
    }
}
