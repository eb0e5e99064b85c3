/*
 * Drives a leaderboard icon: rank text, rise or fall arrows, event countdown and an offline
 * indicator. Initialize must run first, because it resolves the live leaderboard manager and
 * subscribes to connectivity and rank-change events. Dispose undoes those subscriptions, stops
 * coroutines and disposes the timer. Rank changes rerun the arrow check. A press fires a tracking
 * event whose shape depends on the hosting screen and then opens the leaderboard popup.
 */
namespace TripleRoyale.Leaderboard
{
using System.Collections;
using System.ComponentModel;
using ActiveLeaderboard;
using Common_UI;
using Core;
using HomeScreen;
using WellaLor;
using Popup.LeaderBoard;
using Popup.LevelOutro.LevelComplete;
using WELREREN;
using Sagamap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardIconManager : MonoBehaviour
{
    [SerializeField]
    private GameObject noInternetHolder;
    [SerializeField]
    private DoTweenAnimationSequencer arrowUpTweenAnimationSequencer;
    [SerializeField]
    private DoTweenAnimationSequencer arrowDownTweenAnimationSequencer;
    [SerializeField]
    private DoTweenAnimationSequencer starHolderAnim;
    [SerializeField]
    private WELRERENText rankHolder;
    [SerializeField]
    private CountDownTimer countDownTimer;
    [SerializeField]
    private WELRERENText timerText;
    [SerializeField]
    private ParticleSystem leaderboardMagicDust;
    [SerializeField]
    private WELRERENButton leaderBoardIconButton;
    
    private LeaderboardManager _leaderboardManager;
    private LiveLeaderboardManager _liveLeaderboardManager;
    private const string LEADERBOARD_COMPLETED_TIMER_TEXT = "Finished";
    private BaseScreen _callingClass;
    
    public void Initialize(BaseScreen callingClass)
    {
        _callingClass = callingClass;
        _leaderboardManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
        _liveLeaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
        
        SetLeaderboardTimer();
        // Shows the last saved rank first; CheckForArrowMovements below replaces it with the
        // current rank.
        rankHolder.SetText("#" + _liveLeaderboardManager.GetLastSavedLeaderboardRank().ToString(),true);
        ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChanged;
        // Called once directly so the offline holder matches the present state instead of waiting
        // for the next change.
        OnInternetConnectivityChanged(ConnectionWrapper.IsInternetConnected());
        _liveLeaderboardManager.PropertyChanged += OnLeaderboardRankChanged;
        
        CheckForArrowMovements();
    }

    public void HandleButtonInteraction(bool isInteractable)
    {
        leaderBoardIconButton.interactable = isInteractable;
    }
    
    /// <summary>
    /// Once the event end time has passed, this shows the finished text, restarts the dust effect
    /// and disposes the timer. Otherwise it counts down to the end and runs again when the timer
    /// elapses. If the clock then reads past the end time, that second run takes the finished
    /// branch.
    /// </summary>
    private void SetLeaderboardTimer()
    {
        var eventEndTime = _liveLeaderboardManager.GetEventEndTime();
        if (PSUtil.GetCurrentTimestamp() > eventEndTime)
        {
            timerText.SetText(LEADERBOARD_COMPLETED_TIMER_TEXT,true);
            // Stop then Play restarts the particle effect from its beginning.
            leaderboardMagicDust.Stop();
            leaderboardMagicDust.Play();
            if(countDownTimer != null)
                countDownTimer.Dispose();
        }
        else
        {
            countDownTimer.StartCountDown(eventEndTime, "",LEADERBOARD_COMPLETED_TIMER_TEXT,true);
            // Removed first, so a countdown started again keeps a single handler.
            countDownTimer.OnTimerElapsed -= SetLeaderboardTimer;
            countDownTimer.OnTimerElapsed += SetLeaderboardTimer;            
        }
    }
    
    private void OnLeaderboardRankChanged(object sender, PropertyChangedEventArgs e)
    {
        // Other property notifications from the live manager are ignored.
        if (e.PropertyName == nameof(LiveLeaderboardManager.CurrentRank))
        {
            CheckForArrowMovements();
        }
    }
    
    public void OpenLeaderboardPopup()
    {
        FireTrackingForLeaderboardClick();
        leaderboardMagicDust.Stop();
        // The popup's source is "outro" when the icon is hosted by the daily-challenge
        // level-complete popup, otherwise the current screen name.
        var currentScreen = _callingClass is LevelCompletePopupDailyChallenge ? "outro" :  TrackingUtils.GetCurrentScreen(); 
        PSScreenManager.ShowPopup<LeaderboardPopup>(currentScreen);
    }

    /// <summary>
    /// Only the daily-challenge level-complete popup, the home screen and the saga map screen
    /// produce a tracking event; any other host sends none.
    /// </summary>
    private void FireTrackingForLeaderboardClick()
    {
        if(_callingClass is LevelCompletePopupDailyChallenge)
        {
            var callingClass = _callingClass as LevelCompletePopupDailyChallenge;
            if (callingClass != null)
            {
                Track.TrackCounter("dialog", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "outro", "leaderboard", callingClass.HasLevelWon() ? "clear" : "fail",
                    _liveLeaderboardManager.CurrentRank.ToString(), "", "", "");
            }
            else
            {
                Debug.LogError("Alex: level complete coming as null for tracking");
            }
        }
        else if (_callingClass is HomeScreen || _callingClass is SagamapScreen)
        {
            Track.TrackCounter(TrackingUtils.GetCurrentScreen(), TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "leaderboard", 
                _liveLeaderboardManager.CurrentRank.ToString(), _liveLeaderboardManager.GetLeaderboardScore().ToString(), "", "", "", "");
        }
    }
    
    private void CheckForArrowMovements()
    {
        // Both ranks are read before UpdateLeaderboardPlayerData runs and are passed to the
        // coroutine by value, so the delayed comparison uses these snapshots.
        var lastRank = _liveLeaderboardManager.GetLastSavedLeaderboardRank();
        var upcomingRank = _liveLeaderboardManager.CurrentRank;
        StartCoroutine(ShowArrowAnimation(upcomingRank, lastRank));
        rankHolder.SetText("#" + upcomingRank.ToString(),true);
        _liveLeaderboardManager.UpdateLeaderboardPlayerData();
    }

    /// <summary>
    /// A lower rank number is better: moving from 12 to 9 plays the up arrow, from 9 to 12 the down
    /// arrow, and an unchanged rank plays neither, all after a one-second wait.
    /// </summary>
    private IEnumerator ShowArrowAnimation(int newRank, int oldRank)
    {
        yield return new WaitForSeconds(1f);
        if (newRank < oldRank)
        {
            arrowUpTweenAnimationSequencer.Play();
        }
        else if (newRank > oldRank)
        {
            arrowDownTweenAnimationSequencer.Play();
        }
        yield return new WaitForEndOfFrame();
    }

    private void OnInternetConnectivityChanged(bool connected)
    {
        // The no-internet holder is visible exactly when connectivity is lost.
        noInternetHolder.SetActive(!connected);
    }

    /// <summary>
    /// The owner must call this, since it is not a Unity callback; without it the connectivity and
    /// rank-change handlers stay subscribed. StopAllCoroutines also cancels a pending arrow
    /// animation.
    /// </summary>
    public void Dispose()
    {
        _liveLeaderboardManager.PropertyChanged -= OnLeaderboardRankChanged;
        ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
        StopAllCoroutines();
        if (countDownTimer != null)
        {
            countDownTimer.Dispose();
        }
    }

    public void PlayStarAnim()
    {
        starHolderAnim.Play();
    }
}
}
