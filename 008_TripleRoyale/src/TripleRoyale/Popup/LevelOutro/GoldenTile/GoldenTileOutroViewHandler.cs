/*
 * Runs the golden-tile part of the level outro popup. Initialize stores the won or lost flag, the
 * collected count and the popup reference, and writes "+N" into the score text.
 * ShowGoldenTileHolder and CloseGoldenTileHolder each log a tracking event and play the win or
 * lose intro or outro. PlayTileCollectionAnimation flies one to four icons from this transform to
 * endPos and pulses the popup's icon. Initialize has to run first, because every other public
 * method reads the fields it sets.
 */
using ObsaRio.DependencyManagement;
using WELREREN;
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions.UnityEventExtensions;
using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using UnityEngine;
using UnityEngine.Events;


namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
  public class GoldenTileOutroViewHandler : MonoBehaviour
  {
    private const string LEADERBOARD_REVIVE_TEXT = "Revive to keep";
    [SerializeField] private WELRERENText titleText;
    [SerializeField] private DoTweenAnimationSequencer animateWinIn;
    [SerializeField] private DoTweenAnimationSequencer animateWinOut;
    [SerializeField] private DoTweenAnimationSequencer animateLoseIn;
    [SerializeField] private DoTweenAnimationSequencer animateLoseOut;
    [SerializeField] private WELRERENText scoreHolder;
    [SerializeField] private PrefabFlyAnimator prefabFlyAnimator;
    [SerializeField] private Transform endPos;
    private LevelCompletePopup.LevelCompletePopup _levelCompletePopup;
    private GameplayStateCacheManager _gameplayStateCacheManager;
    private bool _isLevelWon;

    /// <summary>
    /// Set by Initialize. It feeds both the "+N" label and the size of the icon trail.
    /// </summary>
    private int _collectedGoldenTiles;
    /// <summary>
    /// Bounds for the number of flying icons: 0 collected tiles still flies 1 icon, and 7 tiles
    /// flies only 4.
    /// </summary>
    private const int TRAIL_COUNT_MIN_CAP = 1;
    private const int TRAIL_COUNT_MAX_CAP = 4;

    /// <summary>
    /// Must be called before the show, play and close methods. It also fetches
    /// GameplayStateCacheManager from DependencyProvider.
    /// </summary>
    public void Initialize(LevelCompletePopup.LevelCompletePopup levelCompletePopup, bool isLevelWon, int collectedGoldenTiles)
    {
      _collectedGoldenTiles = collectedGoldenTiles;
      _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
      _levelCompletePopup = levelCompletePopup;
      _isLevelWon = isLevelWon;
      SetupTileCollectedTileCount(collectedGoldenTiles);
    }

    public void ShowGoldenTileHolder()
    {
      Track.TrackCounter("dialog", Core.TrackingUtils.GetPackPuzzleId(), Core.TrackingUtils.GetSeedIdAttemptNumber(), Constants.TRACK_REWARD_GRANT, "view", "", Core.TrackingUtils.GetGoldenTileEventNum(), "", "", "");
      PlayInAnimation();
      // The text is written on every call, and only its visibility changes.
      titleText.text = LEADERBOARD_REVIVE_TEXT;
      // Shown only when the level was lost and the cache reports the golden tile as visible for
      // this level.
      titleText.gameObject.SetActive(!_isLevelWon && _gameplayStateCacheManager.IsGoldenTileVisibleForLevel);
    }

    /// <summary>
    /// The coroutine ends as soon as the inner trail coroutine has been started, so a caller that
    /// yields on it does not wait for the flight. Completion comes through onFlyComplete instead.
    /// </summary>
    public IEnumerator PlayTileCollectionAnimation(Action onSpawnComplete = null, Action onFlyComplete = null)
    {
      yield return new WaitForSeconds(0.5f);
      // Example: 3 collected tiles gives a trail of 3, and 10 gives 4.
      int trailCount = Mathf.Clamp(_collectedGoldenTiles, TRAIL_COUNT_MIN_CAP, TRAIL_COUNT_MAX_CAP);
      // The inner coroutine runs on this MonoBehaviour, so it stops if this object is disabled or
      // destroyed. Icons are parented under the top-most base screen, and each pulse calls the
      // popup's GoldenTileIconPulsate.
      StartCoroutine(prefabFlyAnimator.SpawnAndFlyPrefabInTrail(
        transform, // startRefPos
        endPos, // endRefPos
        new Vector2(1, 1), // spawnMinMaxPosOffset
        new Vector2(0.4f, 0.4f), // spawnMinMaxScalePercent
        new Vector3(0, 0, 0), // spawnMinMaxAngleRange
        new Vector3(0, 0, 0), // flyMinMaxAngleRange
        PSScreenManager.GetTopMostBaseScreen().transform, // spawnParent
        "pf_GoldenTileIcon", // prefabName
        trailCount, // trailCount,
        0.1f, // trailDuration,
        -2, // antiClockwiseDegreesRange
        3, // clockwiseDegreesRange
        null, // onFlyCompleteEachTrail,
        null, // onStartEachTrail,
        _levelCompletePopup.GoldenTileIconPulsate, // onTriggerPulsateCallback,
        onFlyComplete, // onFlyCompleteAllTrails
        onSpawnComplete, // onAllObjectsSpawned,
        BezierCurveMode.NormalQuadraticCurve)
      );
    }

    /// <summary>
    /// The outro starts first, and the close event is logged right after it, without waiting for
    /// the animation to end.
    /// </summary>
    public void CloseGoldenTileHolder(Action callBack = null)
    {
      PlayOutAnimation(callBack);
      Track.TrackCounter("dialog", Core.TrackingUtils.GetPackPuzzleId(), Core.TrackingUtils.GetSeedIdAttemptNumber(), Constants.TRACK_REWARD_GRANT, "close", "", Core.TrackingUtils.GetGoldenTileEventNum(), "", "", "");
    }

    private void SetupTileCollectedTileCount(int value)
    {
      // Example: a value of 3 displays "+3".
      scoreHolder.SetText("+" + value.ToString(), true);
    }

    private void PlayInAnimation()
    {
      // A won level plays the win sequence and returns early. Any other outcome falls through to
      // the lose sequence.
      if (_isLevelWon)
      {
        animateWinIn.Play();
        return;
      }
      animateLoseIn.Play();
    }



    /// <summary>
    /// The callback runs when the chosen outro's onComplete fires, not when Play returns.
    /// </summary>
    private void PlayOutAnimation(Action callBack = null)
    {
      if (_isLevelWon)
      {
        // Registered through AddListenerOnce. A null callback is tolerated by the null-conditional
        // call.
        animateWinOut.onComplete.AddListenerOnce(() => { callBack?.Invoke(); });
        animateWinOut.Play();
        return;
      }
      animateLoseOut.onComplete.AddListenerOnce(() => { callBack?.Invoke(); });
      animateLoseOut.Play();
    }
  }
}
