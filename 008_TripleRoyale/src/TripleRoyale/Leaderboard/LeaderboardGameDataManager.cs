/*
 * Fetches leaderboard opponents and their scores from the server and writes them into the stored
 * leaderboard progression. Initialise turns the work on. It requests opponents for any active,
 * unlocked or preparation leaderboard that has none yet, then requests scores, and each later
 * gameplay-start signal requests scores again. Requests go out through the shared connection under
 * the "lb" controller. Replies return through HandleServerResponse, which routes them by action
 * name to the player handler or the score handler. Preparation leaderboards are fetched from one
 * day before their configured start, using a timer callback that reruns the whole player check.
 */
namespace TripleRoyale.Leaderboard
{
using System;
using System.Collections.Generic;
using System.Linq;
using Common_UI;
using Core;
using Data.LeaderBoard;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using Popup.LeaderBoard;
using Popup.LevelOutro.LevelComplete;
using WELREREN;
using static Signals.GameBoardSignals;
using TMPro;
using UnityEngine;
using UnityEngine.ParticleSystemJobs;
using UnityEngine.UI;

public sealed class LeaderboardGameDataManager : BaseGameDataManager, IDisposable
{
    /// <summary>
    /// Raised after a score reply has been written to the progression blob, so listeners can read
    /// fresh scores.
    /// </summary>
    public event Action LeaderboardPlayerFetchAction;
    private const string CONTROLLER = "lb";
    private const string ACTION_FETCH_PLAYERS = "fetchPlayers";
    private const string ACTION_FETCH_SCORES = "fetchScores";
    private readonly LeaderboardProgressionBlobManager _progressionBlobManager;
    private readonly LeaderboardGlobalConfigManager _leaderboardGlobalConfigManager;
    private readonly SignalBus.SignalBus _signalBus;
    /// <summary>
    /// Stays false until Initialise runs, so gameplay-start signals that arrive earlier are
    /// ignored.
    /// </summary>
    private bool _initialised = false;

    public LeaderboardGameDataManager(LeaderboardProgressionBlobManager blobManager, LeaderboardGlobalConfigManager globalConfigManager) : base(long.MaxValue)
    {
        _progressionBlobManager = blobManager;
        _leaderboardGlobalConfigManager = globalConfigManager;
        _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
        // The subscription lasts until Dispose unregisters it.
        _signalBus.Register<SignalGamePlayStarted>(OnGamePlayStarted);

        List<string> leaderboardStatus = new List<string>();
        RegisterComponent(leaderboardStatus, PSGameUtil.LoadContentActionType.OnClick, CONTROLLER, "none");
    }

    public void Initialise()
    {
        // Set before the fetches so that later gameplay-start signals also refresh scores. Players
        // are requested first, but the player reply does not itself trigger a score request, so a
        // leaderboard that had no players here gets scores only on a later call.
        _initialised = true;
        CheckAndFetchPlayersForLeaderboard();
        CheckAndFetchPlayerScoresForLeaderboard();
    }

    private void OnGamePlayStarted(SignalGamePlayStarted obj)
    {
        if (!_initialised)
        {
            return;
        }
        CheckAndFetchPlayerScoresForLeaderboard();
    }

    private void OnTimeMatchToFetchPlayers()
    {
        CheckAndFetchPlayersForLeaderboard();
    }
    
    private void CheckAndFetchPlayersForLeaderboard()
    {
        // Active and unlocked leaderboards are each requested at once when their player list is
        // null or empty; a filled list means opponents were already allocated.
        var activeLDProgressionData = _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Active);
        if (activeLDProgressionData != null
            && (activeLDProgressionData.PlayersList == null || activeLDProgressionData.PlayersList.Count == 0))
        {
            FetchPlayersForLeaderboard(activeLDProgressionData);
        }

        var unlockedLDProgressionData = _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Unlocked);
        if (unlockedLDProgressionData != null
            && (unlockedLDProgressionData.PlayersList == null || unlockedLDProgressionData.PlayersList.Count == 0))
        {
            FetchPlayersForLeaderboard(unlockedLDProgressionData);
        }

        // find if the preparation period started in next 24 hours
        var preparedLDProgressionData = _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Preparation);

        // Only a preparation leaderboard with no players goes on to the timing check below.
        if (preparedLDProgressionData == null) return;

        if (preparedLDProgressionData.PlayersList != null && preparedLDProgressionData.PlayersList.Count > 0) return;

        // The fetch window opens one day before the configured start. For a start time T, a check
        // made before T minus one day schedules OnTimeMatchToFetchPlayers for that moment, and
        // that callback reruns this whole method. A check made at or after that moment fetches
        // right away.
        var leaderboardStartTime = _leaderboardGlobalConfigManager.FindConfigDataById(preparedLDProgressionData.LeaderBoardId).StartTime - PSUtil.DAY_IN_SECONDS;
        var currentTimestamp = PSUtil.GetCurrentTimestamp();
        if (currentTimestamp < leaderboardStartTime)
        {
            TimeManager.Instance.RegisterForTimeComplete(leaderboardStartTime, OnTimeMatchToFetchPlayers);
        }
        else
        {
            FetchPlayersForLeaderboard(preparedLDProgressionData);
        }
    }

    /// <summary>
    /// Asks the server for opponent ids for one leaderboard; the reply arrives later through
    /// HandleServerResponse.
    /// </summary>
    private void FetchPlayersForLeaderboard(LeaderboardProgressionData leaderboardProgressionData)
    {
        var configData = _leaderboardGlobalConfigManager.FindConfigDataById(leaderboardProgressionData.LeaderBoardId);
        // Bucket C's distribution is the default, so any bucket id other than A or B uses it.
        var bucketDistribution = configData.BucketCDistribution;

        if (leaderboardProgressionData.BucketId == LeaderboardBuckets.A)
        {
            bucketDistribution = configData.BucketADistribution;
        }
        else if (leaderboardProgressionData.BucketId == LeaderboardBuckets.B)
        {
            bucketDistribution = configData.BucketBDistribution;
        }
      
        var json = new JSONObject();
        json.AddField("lbID", leaderboardProgressionData.LeaderBoardId);
        // The distribution list is sent as one comma-joined string, e.g. a list of 5, 10, 15
        // becomes "5,10,15".
        json.AddField("playerCount", PSUtil.ConvertIntListToString(bucketDistribution, ","));
      
        Track.TrackCounter("leaderboard", leaderboardProgressionData.LeaderBoardId, leaderboardProgressionData.BucketId.ToString(), "players", ACTION_FETCH_PLAYERS, "", leaderboardProgressionData.LeaderBoardState.ToString(), "", "", "");
        ConnectionWrapper.Conn.SendRequest("https://server.example/api", ACTION_FETCH_PLAYERS, CONTROLLER, json, true, true);
    }

    /// <summary>
    /// Builds one LeaderboardPlayerData per comma-separated id in the reply; an empty players
    /// string still yields one entry with an empty id.
    /// </summary>
    private void HandleFetchPlayerResponse(JSONObject jObj)
    {
        var data = jObj.GetField("d");
        string leaderboardId = data.GetField("lbID").str;
        string playersString = data.GetField("players").str;
        string[] playersStringSplit = playersString.Split(",");
        List<LeaderboardPlayerData> leaderboardPlayerDataList = new List<LeaderboardPlayerData>();
        foreach (string playerId in playersStringSplit)
        {
            leaderboardPlayerDataList.Add(new LeaderboardPlayerData(playerId));
        }
        var leaderBoardProgressionData = _progressionBlobManager.GetLeaderBoardProgressionData(leaderboardId);
        if (leaderBoardProgressionData != null)
        {
            // Players are written only while the stored list holds at most one entry, so a
            // repeated or late reply does not add a second batch to an already filled list.
            if (leaderBoardProgressionData.PlayersList.Count <= 1)
            {
                Track.TrackCounter("leaderboard", leaderBoardProgressionData.LeaderBoardId, leaderBoardProgressionData.BucketId.ToString(), "players", "success", (leaderBoardProgressionData.PlayersList.Count).ToString(), leaderBoardProgressionData.LeaderBoardState.ToString(), "", "", "");
                _progressionBlobManager.AddPlayerToPlayersList(leaderboardId, leaderboardPlayerDataList);
                Track.TrackCounter("leaderboard", leaderboardId, _progressionBlobManager.GetLeaderboardBuckedId(leaderboardId).ToString(), "allocate", "", "", "", "", "", "");
            }
        }
       
    }

    public override void HandleServerResponse(string data)
    {
        JSONObject msg = new JSONObject(data, -2, false, false);
        bool status = msg.GetField("s").b;
        var action = msg.GetField("a").str;
        if (status)
        {
            if(action == ACTION_FETCH_PLAYERS)
                HandleFetchPlayerResponse(msg);
            else if(action == ACTION_FETCH_SCORES)
                HandleFetchPlayerScoreResponse(msg);
        }
        else
        {
            // Only failed player fetches are tracked; a failed score fetch produces no tracking
            // event here.
            if (action == ACTION_FETCH_PLAYERS)
            {
                Track.TrackCounter("leaderboard", "", "", "players", "response_error", "", "", "", "", "");
            }
        }
        // The base handler runs after the local dispatch for every reply, whether it succeeded or
        // failed.
        base.HandleServerResponse(data);
    }

    /// <summary>
    /// Active takes precedence. When an active leaderboard exists, the unlocked one is not checked,
    /// and if the active one has no players, nothing is requested.
    /// </summary>
    public void CheckAndFetchPlayerScoresForLeaderboard()
    {
        var activeLDProgressionData = _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Active);
        if (activeLDProgressionData != null)
        {
            if (activeLDProgressionData.PlayersList is {Count: > 0})
                FetchPlayerScoresForLeaderboard(activeLDProgressionData);
        }
        else
        {
            var unlockedLDProgressionData =
                _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Unlocked);
            if (unlockedLDProgressionData is {PlayersList: {Count: > 0}})
                FetchPlayerScoresForLeaderboard(unlockedLDProgressionData);
        }
    }

    private void FetchPlayerScoresForLeaderboard(LeaderboardProgressionData leaderboardProgressionData)
    {
        // The set drops repeated player ids so each is sent once; its enumeration order, and so
        // the order in the request, is not fixed.
        HashSet<string> playersId = new HashSet<string>();
        foreach (var leaderboardPlayerData in leaderboardProgressionData.PlayersList)
        {
            playersId.Add(leaderboardPlayerData.PlayerId);
        }
      
        var json = new JSONObject();
        json.AddField("lbID", leaderboardProgressionData.LeaderBoardId);
        json.AddField("players", PSUtil.ConvertStringListToString(playersId.ToList(), ","));
        ConnectionWrapper.Conn.SendRequest("https://server.example/api", ACTION_FETCH_SCORES, CONTROLLER, json, true, true);
    }
    
    /// <summary>
    /// Each comma-separated entry is an id and a score joined by an underscore. For "p1_350,p2_90"
    /// the dictionary becomes p1→350 and p2→90.
    /// </summary>
    private void HandleFetchPlayerScoreResponse(JSONObject jObj)
    {
        var data = jObj.GetField("d");
        string leaderboardId = data.GetField("lbID").str;
        string playersString = data.GetField("players").str;
        string[] playersStringSplit = playersString.Split(",");
        Dictionary<string, long> playerScoreDict = new Dictionary<string, long>();
        foreach (var playerString in playersStringSplit)
        {
            var playerSplit = playerString.Split("_");
            // Dictionary.Add throws if an id appears twice, and long.Parse throws on a non-numeric
            // score; either way the blob is not updated and the event is not raised.
            playerScoreDict.Add(playerSplit[0], long.Parse(playerSplit[1]));
        }

        _progressionBlobManager.UpdatePlayerScores(leaderboardId, playerScoreDict);
        LeaderboardPlayerFetchAction?.Invoke();
    }

    public void Dispose()
    {
        // Pairs with the registration in the constructor; without it the signal bus keeps calling
        // this instance.
        _signalBus.Unregister<SignalGamePlayStarted>(OnGamePlayStarted);
    }
}
}
