/*
 * Keeps the player's data in two blobs, PLAY and PROG, saves them locally and syncs them with the
 * server. Initialize binds the persistence managers and hands each one its section of the blobs.
 * SaveContent and RestoreContent write and read each blob's full data, timestamp and last synced
 * copy. SyncToServer uploads full or diff payloads and records each sent snapshot in
 * _pendingSyncList by timestamp, so the "save" reply can confirm it; when a hard sync is queued it
 * requests the server copies instead. A "get" reply opens a data resolution in _serverBlobsToSync,
 * and sync completion is held back until UpdateToUseServerBlob or UpdateToUseLocalBlob ends it.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Data.Persistence;
    using Data.Persistence.Blob;
    using Data.Persistence.Blob.BlobData;
    using Data.Persistence.GoldenTile;
    using Data.Persistence.PersistenceManagers;
    using JetBrains.Annotations;
    using ObsaRio;
    using ObsaRio.DependencyManagement;
    using TripleRoyale.Powerup;
    using UnityEngine;

    public class Game : BaseGameDataManager
    {
        /// <summary>
        /// Passed to the base class as its sync duration when the singleton is first created.
        /// </summary>
        private const int GAME_SYNC_INTERVAL = 30;

        /// <summary>
        /// Each name's ToString is used as the blob id, as the key in server payloads and in the
        /// comma list of a get request.
        /// </summary>
        public enum BlobType
        {
            PLAY,
            PROG
        }

        [NotNull]
        private readonly Dictionary<BlobType, IBlobManager> _blobMap;

        [CanBeNull]
        private Dictionary<BlobType, IBlobManager> _serverBlobsToSync;

        [CanBeNull]
        private readonly Dictionary<BlobType, Dictionary<long, string>> _pendingSyncList;

        [CanBeNull]
        private List<BlobType> _blobsToHardSync;

        /// <summary>
        /// Asks HandleServerResponse to raise a forced sync after the current reply has been
        /// handled.
        /// </summary>
        private bool _raiseForceSyncImmediate;

        private static Game _instance;

        private OutOfSyncManager _outOfSyncManager;

        public static Game Instance
        {
            get
            {
                //needed to create instance on app install or on terminate
                if (_instance == null)
                {
                    // Later accesses return this same object, so every caller shares one pair of
                    // blob maps.
                    _instance = new Game(GAME_SYNC_INTERVAL);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Builds one BlobManager per BlobType, using the type name as its id, plus an empty
        /// pending dictionary for each type, so both maps hold both keys from the start.
        /// </summary>
        private Game(long syncDuration) : base(syncDuration)
        {
            // player state blob
            _blobMap = new Dictionary<BlobType, IBlobManager>();
            _pendingSyncList = new Dictionary<BlobType, Dictionary<long, string>>();

            var playerBlob = new BlobManager<PlayerBlobData>(BlobType.PLAY.ToString());
            _blobMap.Add(BlobType.PLAY, playerBlob);
            _pendingSyncList[BlobType.PLAY] = new Dictionary<long, string>();

            // progression state blob
            var progressionBlob = new BlobManager<ProgressionBlobData>(BlobType.PROG.ToString());
            _blobMap.Add(BlobType.PROG, progressionBlob);
            _pendingSyncList[BlobType.PROG] = new Dictionary<long, string>();

            _raiseForceSyncImmediate = false;
        }

        public override void Initialize()
        {
            // Managers must be bound before InitializeDataManagers resolves them through
            // DependencyProvider, and both steps run before base.Initialize.
            BindPersistenceManagers();
            InitializeDataManagers();
            base.Initialize();
        }

        public override JSONObject SaveContent(int index)
        {
            JSONObject jsonObject = base.SaveContent(index);

            // Each blob is written under its id, its timestamp under id+"_lu", and, when no full
            // save is needed, its last synced copy under id+"_lastSync". PLAY, for example, gives
            // PLAY, PLAY_lu and possibly PLAY_lastSync.
            foreach (var data in _blobMap)
            {
                var blob = data.Value;
                jsonObject.AddField(blob.GetBlobId(), PSUtil.EscapeJsonString(blob.GetFullData()));
                jsonObject.AddField(blob.GetBlobId() + "_lu", blob.GetLastUpdateTimestamp());

                if (blob.IsFullSaveRequired() == false)
                {
                    // Store last sync blob only if is it is required
                    jsonObject.AddField(blob.GetBlobId() + "_lastSync", PSUtil.EscapeJsonString(blob.LastSyncedBlob()));
                }
            }

            return jsonObject;
        }

        public override void RestoreContent(JSONObject obj, int index)
        {
            // The base restore runs even for null input. A null object then returns before any
            // blob is touched, so the managers keep their current data.
            base.RestoreContent(obj, index);

            if (PSUtil.IsJsonObjectNull(obj))
            {
                return;
            }

            // Each field is optional. A save without id+"_lastSync" leaves that blob's synced copy
            // as it was.
            foreach (var data in _blobMap)
            {
                var blob = data.Value;

                if (obj.HasField(blob.GetBlobId()))
                {
                    var blobJson = PSUtil.UnescapeJsonString(obj.GetField(blob.GetBlobId()).str);
                    blob.RestoreBlob(blobJson);
                }

                if (obj.HasField(blob.GetBlobId() + "_lu"))
                {
                    // The timestamp comes from the JSON number field and is cast to long.
                    blob.SetLastUpdateTimestamp((long)obj.GetField(blob.GetBlobId() + "_lu").i);
                }

                if (obj.HasField(blob.GetBlobId() + "_lastSync"))
                {
                    var lastSyncedBlobJson = PSUtil.UnescapeJsonString(obj.GetField(blob.GetBlobId() + "_lastSync").str);
                    blob.UpdateLastSyncedBlob(lastSyncedBlobJson);
                }
            }

            // Gives the managers the restored blob content before PostLoad runs.
            InitializeDataManagers();
            PostLoad();
        }

        public override JSONObject ResetContent()
        {
            base.ResetContent();
            return new JSONObject();
        }

        public override void SyncToServer(bool forceSync = false)
        {
            var gsManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();

            // With no stored player id, the user's sync id is adopted. A hard sync of every type
            // is then queued, so this first sync fetches the server copies instead of uploading.
            // Without a sync id nothing can be sent, so the method logs and stops.
            if (string.IsNullOrEmpty(gsManager.GetPlayerId()))
            {
                if (string.IsNullOrEmpty(UserWrapper.Instance.SyncId))
                {
                    Debug.LogError("Cannot sync to server with empty refid");
                    return;
                }
                else
                {
                    gsManager.SetPlayerId(UserWrapper.Instance.SyncId);
                    // Enum.GetValues yields both members, so the list is [PLAY, PROG].
                    _blobsToHardSync = ((BlobType[])Enum.GetValues(typeof(BlobType))).Cast<BlobType>().ToList();
                }
            }

            // The tracking id is brought in line with UserWrapper before the early returns below,
            // so this step runs even when no sync follows.
            if (string.IsNullOrEmpty(gsManager.GetTrackingId()) || gsManager.GetTrackingId() != UserWrapper.Instance.TrackingId)
            {
                gsManager.SetTrackingId(UserWrapper.Instance.TrackingId);
            }

            // While a resolution waits for a choice, or a login is running, the method sends no
            // request and raises no completion.
            if (IsDataResolutionInProgress())
            {
                return;
            }

            if (UserWrapper.Instance.LoginInProgress)
            {
                return;
            }

            // forceSync skips the CheckForSync test.
            if (forceSync || CheckForSync())
            {
                // A queued hard sync takes the place of the upload for this round.
                if (IsHardSyncRequired())
                {
                    HardSync(forceSync);
                    return;
                }

                var fullDataJson = new JSONObject();
                var diffDataJson = new JSONObject();
                var lastUpdateJson = new JSONObject();

                foreach (var data in _blobMap)
                {
                    var blob = data.Value;
                    var blobType = data.Key;

                    string fullBlob = blob.GetFullData();
                    long updateTimestamp = blob.GetLastUpdateTimestamp();

                    // A blob needing a full save goes into "full" whole; otherwise only a
                    // non-empty diff goes into "diff". Either way its timestamp goes into
                    // lastUpdateJson. Example: PLAY needs a full save and PROG's diff is empty, so
                    // full={PLAY}, diff is empty, lu={PLAY}, and only PLAY enters the pending
                    // list.
                    var blobQueued = false;

                    if (blob.IsFullSaveRequired())
                    {
                        fullDataJson.AddField(blob.GetBlobId(), PSUtil.EscapeJsonNestedString(fullBlob));
                        lastUpdateJson.AddField(blob.GetBlobId(), updateTimestamp.ToString());

                        blobQueued = true;
                    }
                    else
                    {
                        var blobDiff = blob.GetDiffData();

                        if (blobDiff != string.Empty)
                        {
                            diffDataJson.AddField(blob.GetBlobId(), PSUtil.EscapeJsonNestedString(blobDiff));
                            lastUpdateJson.AddField(blob.GetBlobId(), updateTimestamp.ToString());

                            blobQueued = true;
                        }
                    }

                    // The whole blob is stored even when only a diff was sent, so a confirmed save
                    // makes the full snapshot from send time the synced copy. A second send with
                    // the same timestamp overwrites the earlier entry.
                    if (blobQueued && _pendingSyncList.ContainsKey(blobType))
                    {
                        _pendingSyncList[blobType][updateTimestamp] = fullBlob;
                    }
                }

                // When no blob changed, no request is sent and FinishResponseHandler completes the
                // round directly.
                if ((fullDataJson.Count > 0) || (diffDataJson.Count > 0))
                {
                    base.SyncToServer(forceSync);

                    // Send a fetch request all the way to the backend
                    var jsonData = new JSONObject();
                    jsonData.AddField("syncId", gsManager.GetPlayerId());
                    // Each payload field is nested JSON printed to a string and escaped; "full"
                    // and "diff" appear only when they hold entries.
                    jsonData.AddField("lu", PSUtil.EscapeJsonString(lastUpdateJson.Print()));

                    if (fullDataJson.Count > 0)
                    {
                        jsonData.AddField("full", PSUtil.EscapeJsonString(fullDataJson.Print()));
                    }

                    if (diffDataJson.Count > 0)
                    {
                        jsonData.AddField("diff", PSUtil.EscapeJsonString(diffDataJson.Print()));
                    }

                    // Sends the "save" action to the "game" controller; the reply reaches
                    // HandleServerResponse and is dispatched by action in RespHandler.
                    ConnectionWrapper.Conn.SendRequest("https://staging.publisher.example/ttr/rest", "save", "game", jsonData, true, true);
                }
                else
                {
                    FinishResponseHandler(string.Empty);
                }
            }
        }

        public override void HandleServerResponse(string data)
        {
            // The forced re-sync is raised only after FinishResponseHandler, so it starts a new
            // round. The flag is cleared before raising so the raise does not repeat.
            RespHandler(data);
            FinishResponseHandler(data);

            if (_raiseForceSyncImmediate)
            {
                _raiseForceSyncImmediate = false;
                PrireBexEvents.RaiseSyncToServer(this, true);
            }
        }

        /// <summary>
        /// Each manager receives this Game and is registered as a singleton, so later code can
        /// resolve it by type. The OutOfSyncManager reference is also kept for HandleFullDataFetch.
        /// </summary>
        private void BindPersistenceManagers()
        {
            DependencyProvider.BindInstanceAsSingle(new AttributesDataManager(this));
            DependencyProvider.BindInstanceAsSingle(new GameStateManager(this));
            DependencyProvider.BindInstanceAsSingle(new InventoryDataManager(this));
            DependencyProvider.BindInstanceAsSingle(new ProgressionBlobManager(this));
            DependencyProvider.BindInstanceAsSingle(new DailyChallengeProgressionManager(this));
            DependencyProvider.BindInstanceAsSingle(new TutorialPersistenceManager(this));
            DependencyProvider.BindInstanceAsSingle(new LeaderboardProgressionBlobManager(this));
            DependencyProvider.BindInstanceAsSingle(new GoldenTileEventProgressionBlobManager(this));
            DependencyProvider.BindInstanceAsSingle(new BonusLevelProgressionManager(this));

            // Bind out of sync manager
            _outOfSyncManager = DependencyProvider.BindInstanceAsSingle(new OutOfSyncManager(this));
        }

        /// <summary>
        /// Hands eight managers their sections of the PLAY blob and gives the whole PROG blob to
        /// ProgressionBlobManager. It runs after restore and after a switch to server blobs, so the
        /// managers point at the objects now in _blobMap. If a cast fails or Blob is null, those
        /// managers keep their old content.
        /// </summary>
        private void InitializeDataManagers()
        {
            var playerBlob = (_blobMap[BlobType.PLAY] as BlobManager<PlayerBlobData>)?.Blob;
            var progressionBlob = (_blobMap[BlobType.PROG] as BlobManager<ProgressionBlobData>)?.Blob;

            if (playerBlob != null)
            {
                DependencyProvider.GetInstanceAsSingle<AttributesDataManager>().SetContent(playerBlob.AttributesData);
                DependencyProvider.GetInstanceAsSingle<GameStateManager>().SetContent(playerBlob.GameState);
                DependencyProvider.GetInstanceAsSingle<InventoryDataManager>().SetContent(playerBlob.InventoryData);
                DependencyProvider.GetInstanceAsSingle<TutorialPersistenceManager>().SetContent(playerBlob.TutorialData);
                
                DependencyProvider.GetInstanceAsSingle<DailyChallengeProgressionManager>().SetContent(playerBlob.DailyChallengeProgressionData);
                DependencyProvider.GetInstanceAsSingle<LeaderboardProgressionBlobManager>().SetContent(playerBlob.AllLeaderboardProgressionData);
                DependencyProvider.GetInstanceAsSingle<GoldenTileEventProgressionBlobManager>().SetContent(playerBlob.GoldenTileProgressionData);
                DependencyProvider.GetInstanceAsSingle<BonusLevelProgressionManager>().SetContent(playerBlob.BonusLevelProgressionBlobData);
            }

            if (progressionBlob != null)
            {
                DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>().SetContent(progressionBlob);
            }
        }

        private bool IsHardSyncRequired()
        {
            return (_blobsToHardSync != null) && (_blobsToHardSync.Count > 0);
        }

        /// <summary>
        /// Sends a "get" request whose "d" field lists the queued types joined by commas, for
        /// example "PLAY,PROG". The queue is then cleared, so the next sync uploads as normal. The
        /// player id check here only tests for the empty string.
        /// </summary>
        private void HardSync(bool forceSync)
        {
            var gsManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            if (gsManager.GetPlayerId() == string.Empty)
            {
                Debug.LogError("Cannot sync to server with empty refid");
                return;
            }

            if (IsHardSyncRequired())
            {
                base.SyncToServer(forceSync);

                var blobTypes = new List<string>();
                foreach (var blobType in _blobsToHardSync)
                {
                    blobTypes.Add(blobType.ToString());
                }

                // Send a fetch request all the way to the backend
                var jsonData = new JSONObject();
                jsonData.AddField("syncId", gsManager.GetPlayerId());
                jsonData.AddField("d", string.Join(",", blobTypes));

                ConnectionWrapper.Conn.SendRequest("https://staging.publisher.example/ttr/rest", "get", "game", jsonData, true, true);
                // Setting the list to null makes IsHardSyncRequired false until a type is queued
                // again.
                _blobsToHardSync.Clear();
                _blobsToHardSync = null;
            }
        }

        /// <summary>
        /// Parses the reply: "s" is a success flag, and "c" and "a" name the controller and action.
        /// Only successful replies are acted on; failures are logged.
        /// </summary>
        private void RespHandler(string data)
        {
            var jObj = new JSONObject(data);

            if (jObj.HasField("s") == false)
            {
                Debug.LogError("Failed to get valid response from server data=" + jObj);
                return;
            }

            var status = jObj.GetField("s").b;
            var controller = jObj.GetField("c").str;
            var action = jObj.GetField("a").str;

            if (status)
            {
                switch (action)
                {
                    case "save":
                        {
                            // Verify the last update timestamp from blobs :-
                            var blobsToResync = new List<BlobType>();

                            // For each blob id, "d" holds a "local:server" timestamp pair.
                            // Example: "120:125" when pending has key 120 sets the blob's
                            // timestamp to 125, makes the snapshot stored under 120 its synced
                            // copy, and drops the entry.
                            var lastUpdateTimestamps = jObj.GetField("d");

                            foreach (var blobEntry in _blobMap)
                            {
                                var blob = blobEntry.Value;
                                var blobType = blobEntry.Key;

                                if (lastUpdateTimestamps.HasField(blob.GetBlobId()))
                                {
                                    var blobUpdate = lastUpdateTimestamps.GetField(blob.GetBlobId()).str.Split(':');

                                    // A value that does not split into exactly two longs marks the
                                    // blob for resync. A well-formed pair whose local timestamp is
                                    // not pending is only logged.
                                    if (blobUpdate.Length == 2
                                        && long.TryParse(blobUpdate[0], out long lastLocalTimestamp)
                                        && long.TryParse(blobUpdate[1], out long lastServerTimestamp))
                                    {
                                        if (_pendingSyncList[blobType].ContainsKey(lastLocalTimestamp))
                                        {
                                            blob.SetLastUpdateTimestamp(lastServerTimestamp);
                                            blob.UpdateLastSyncedBlob(_pendingSyncList[blobType][lastLocalTimestamp]);
                                            _pendingSyncList[blobType].Remove(lastLocalTimestamp);
                                        }
                                        else
                                        {
                                            Debug.LogError("Unsynced last update timestamp being queried");
                                        }
                                    }
                                    else
                                    {
                                        blobsToResync.Add(blobType);
                                    }
                                }
                            }

                            // Any malformed entry queues a hard sync of every type. It also sets
                            // the flag, so HandleServerResponse raises a forced sync that goes
                            // straight to HardSync.
                            if (blobsToResync.Count > 0)
                            {
                                _blobsToHardSync = ((BlobType[])Enum.GetValues(typeof(BlobType))).Cast<BlobType>().ToList();
                                _raiseForceSyncImmediate = true;
                            }

                            // Saves locally, so the confirmed timestamps and synced copies survive
                            // a restart.
                            PSGameUtil.RequestSaveContent(this);
                            break;
                        }

                    case "get":
                        {
                            HandleFullDataFetch(jObj);
                            break;
                        }

                    default:
                        {
                            Debug.LogError("Unhandled server action=" + action + " for controller=" + controller + " data=" + jObj);
                            break;
                        }
                }
            }
            else
            {
                Debug.LogError("Failed server action=" + action + " for controller=" + controller + " data=" + jObj);
            }
        }

        /// <summary>
        /// Does nothing while a resolution is pending. UpdateToUseServerBlob and
        /// UpdateToUseLocalBlob call it again once the resolution has ended.
        /// </summary>
        private void FinishResponseHandler(string data)
        {
            if (IsDataResolutionInProgress() == false)
            {
                base.HandleServerResponse(data);
                PSJobManager.RaiseManagerSyncComplete(this);
            }
        }

        private bool IsDataResolutionInProgress()
        {
            return _serverBlobsToSync != null;
        }

        /// <summary>
        /// Clearing the map and setting it to null ends the resolution, and SyncToServer works
        /// again.
        /// </summary>
        private void CompleteDataResolution()
        {
            _serverBlobsToSync?.Clear();
            _serverBlobsToSync = null;
        }

        /// <summary>
        /// For each local blob, the reply's "d" must hold the blob id and id+"_lu" as a parsable
        /// long; otherwise that blob is skipped. A timestamp of -1 clears the local synced copy,
        /// sets the timestamp to 0 and adds no server copy. Any other value builds a fresh
        /// BlobManager from the server JSON, with that string as its synced copy and that
        /// timestamp.
        /// </summary>
        private void HandleFullDataFetch(JSONObject jObj)
        {
            // A second get reply is ignored while a resolution is already pending.
            if (IsDataResolutionInProgress())
            {
                return;
            }

            var corruptBlobFound = false;
            _serverBlobsToSync = new Dictionary<BlobType, IBlobManager>();

            var fullData = jObj.GetField("d");

            foreach (var data in _blobMap)
            {
                var blob = data.Value;

                if (fullData.HasField(blob.GetBlobId())
                    && fullData.HasField(blob.GetBlobId() + "_lu")
                    && long.TryParse(fullData.GetField(blob.GetBlobId() + "_lu").str, out long timestamp))
                {
                    if (timestamp == -1)
                    {
                        blob.UpdateLastSyncedBlob(null);
                        blob.SetLastUpdateTimestamp(0);
                        continue;
                    }

                    var serverBlob = PSUtil.UnescapeJsonString(fullData.GetField(blob.GetBlobId()).str);

                    if (blob.GetBlobId() == BlobType.PLAY.ToString())
                    {
                        var cloudBlob = new BlobManager<PlayerBlobData>(BlobType.PLAY.ToString());
                        // A restore exception is logged and flagged, but the copy is still added.
                        // The count below is then non-zero, and the corrupt branch is taken.
                        try
                        {
                            cloudBlob.RestoreBlob(serverBlob);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            corruptBlobFound = true;
                        }

                        cloudBlob.UpdateLastSyncedBlob(serverBlob);
                        cloudBlob.SetLastUpdateTimestamp(timestamp);
                        _serverBlobsToSync.Add(BlobType.PLAY, cloudBlob);
                    }
                    else if (blob.GetBlobId() == BlobType.PROG.ToString())
                    {
                        var cloudBlob = new BlobManager<ProgressionBlobData>(BlobType.PROG.ToString());
                        try
                        {
                            cloudBlob.RestoreBlob(serverBlob);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            corruptBlobFound = true;
                        }

                        cloudBlob.UpdateLastSyncedBlob(serverBlob);
                        cloudBlob.SetLastUpdateTimestamp(timestamp);
                        _serverBlobsToSync.Add(BlobType.PROG, cloudBlob);
                    }
                }
            }

            // If any copy failed to restore, the local blobs are kept. Otherwise OutOfSyncManager
            // gets both maps and the server blobs are then applied; UpdateToUseServerBlob does
            // nothing if the resolution has already ended by then.
            if (_serverBlobsToSync.Count != 0)
            {
                if (corruptBlobFound)
                {
                    UpdateToUseLocalBlob();
                }
                else
                {
                    _outOfSyncManager.HandleOutOfSyncRequest(_blobMap, _serverBlobsToSync);
                    UpdateToUseServerBlob();
                }
            }
            else
            {
                // With no server copies at all, the resolution ends at once and a forced sync is
                // raised after this reply, so the next round sends the local data.
                CompleteDataResolution();
                _raiseForceSyncImmediate = true;
            }
        }

        private void ReinitializeGameManagers()
        {
        }

        /// <summary>
        /// Saves locally, then raises a sync event that is not forced.
        /// </summary>
        public void RequestDataSave()
        {
            PSGameUtil.RequestSaveContent(this);
            PrireBexEvents.RaiseSyncToServer(this);
        }

        public void HandleUserCreate()
        {
        }

        public void HandleUserUpdate()
        {
            // On linking card , compare syncIds and update sync status accordingly
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            // A non-empty sync id that differs from the stored player id is adopted, and a hard
            // sync of every type is queued for the next sync.
            if (!string.IsNullOrEmpty(UserWrapper.Instance.SyncId) && gameStateManager.GetPlayerId() != UserWrapper.Instance.SyncId)
            {
                _blobsToHardSync = ((BlobType[])Enum.GetValues(typeof(BlobType))).Cast<BlobType>().ToList();
                gameStateManager.SetPlayerId(UserWrapper.Instance.SyncId);
            }
        }

        /// <summary>
        /// Replaces the local blob objects with the server copies and hands the managers the new
        /// content. ApplyAdminUpdates reads _serverBlobsToSync, so it has to run before
        /// CompleteDataResolution. ResetAdminUpdateField then clears the admin flags on the PLAY
        /// blob, which is now the server object. Finally the pending sync is completed and the data
        /// is saved.
        /// </summary>
        public void UpdateToUseServerBlob()
        {
            if (IsDataResolutionInProgress())
            {
                foreach (var data in _serverBlobsToSync)
                {
                    var blob = data.Value;
                    var blobType = data.Key;

                    _blobMap[blobType] = blob;
                }

                InitializeDataManagers();
                ReinitializeGameManagers();
                ApplyAdminUpdates();
                ResetAdminUpdateField();
                CompleteDataResolution();
                FinishResponseHandler(string.Empty);

                PSGameUtil.RequestSaveContent(this);
            }
        }

        /// <summary>
        /// Keeps the local blobs but takes the server timestamps and clears each synced copy. It
        /// then applies admin changes from the server PLAY blob, ends the resolution, raises a
        /// forced sync and saves. Admin flags are not reset on this path.
        /// </summary>
        public void UpdateToUseLocalBlob()
        {
            if (IsDataResolutionInProgress())
            {
                foreach (var data in _serverBlobsToSync)
                {
                    var blobType = data.Key;
                    if (_blobMap.ContainsKey(blobType))
                    {
                        _blobMap[blobType].SetLastUpdateTimestamp(_serverBlobsToSync[blobType].GetLastUpdateTimestamp());
                        _blobMap[blobType].UpdateLastSyncedBlob(null);
                    }
                    else
                    {
                        Debug.LogError("Not able to find local blob copy for " + blobType);
                    }
                }

                ApplyAdminUpdates();
                CompleteDataResolution();
                FinishResponseHandler(string.Empty);

                PrireBexEvents.RaiseSyncToServer(this, true);
                PSGameUtil.RequestSaveContent(this);
            }
        }

        private void ResetAdminUpdateField()
        {
            // Reset admin update on the local blob
            if (_blobMap.ContainsKey(BlobType.PLAY))
            {
                var playerBlob = (_blobMap[BlobType.PLAY] as BlobManager<PlayerBlobData>)?.Blob;
                if (playerBlob != null)
                {
                    playerBlob.GameState.AdminUpdated = false;
                    playerBlob.GameState.AdminFields = string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs only while a resolution holds a server PLAY blob whose AdminUpdated flag is set.
        /// AdminFields is a '|' separated code list; "mus|sfx", for example, copies the music and
        /// sfx values into GameStateManager and fires both audio signals. Codes not listed in the
        /// switch are ignored.
        /// </summary>
        private void ApplyAdminUpdates()
        {
            if (_serverBlobsToSync.ContainsKey(BlobType.PLAY))
            {
                var playerBlob = (_serverBlobsToSync[BlobType.PLAY] as BlobManager<PlayerBlobData>)?.Blob;
                if ((playerBlob != null) && (playerBlob.GameState != null) && playerBlob.GameState.AdminUpdated)
                {
                    var fieldsUpdated = playerBlob.GameState.AdminFields.Split('|');

                    var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
                    var signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();

                    if (gameStateManager != null)
                    {
                        foreach (var field in fieldsUpdated)
                        {
                            switch (field)
                            {
                                case "c":
                                {
                                    break;
                                }
                                case "py":
                                {
                                    gameStateManager.SetPayerStatus(playerBlob.GameState.Payer);
                                    break;
                                }
                                case "mus":
                                {
                                    gameStateManager.Music = playerBlob.GameState.Music;
                                    signalBus.Fire(new Signals.SignalAudio.SignalMusicState(gameStateManager.Music));
                                    break;
                                }
                                case "sfx":
                                {
                                    gameStateManager.Sfx = playerBlob.GameState.Sfx;
                                    signalBus.Fire(new Signals.SignalAudio.SignalSfxState(gameStateManager.Sfx));
                                    break;
                                }
                                case "hpt":
                                {
                                    gameStateManager.Haptic = playerBlob.GameState.Haptic;
                                    signalBus.Fire(new Signals.SignalHaptic(gameStateManager.Haptic));
                                    break;
                                }
                                // The level manager is moved forward only when the server's
                                // completed-level count is higher than the local one.
                                // ChaptersCompleted and LevelsCompleted are then read back from
                                // the level manager.
                                case "lc":
                                {
                                    var levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
                                    var attributesManager = DependencyProvider.GetInstanceAsSingle<Managers.AttributesManager>();
                                    if ((playerBlob.AttributesData == null) || (levelManager == null) || (attributesManager == null))
                                    {
                                        break;
                                    }

                                    var totalLevelsCleared = playerBlob.AttributesData.LevelsCompleted;
                                    if (totalLevelsCleared > levelManager.GetTotalLevelsCleared())
                                    {
                                        levelManager.GameCheatLevelToJump(totalLevelsCleared);
                                    }

                                    attributesManager.ChaptersCompleted = levelManager.GetLatestGroup();
                                    attributesManager.LevelsCompleted = levelManager.GetLatestLevel();
                                    break;
                                }
                                case "ui":
                                {
                                    if (playerBlob.AttributesData == null)
                                    {
                                        break;
                                    }

                                    ApplyAdminPowerUpInventory(PowerUpType.Undo, playerBlob.AttributesData.UndoInventory);
                                    break;
                                }
                                case "mi":
                                {
                                    if (playerBlob.AttributesData == null)
                                    {
                                        break;
                                    }

                                    ApplyAdminPowerUpInventory(PowerUpType.Wand, playerBlob.AttributesData.MagicInventory);
                                    break;
                                }
                                case "si":
                                {
                                    if (playerBlob.AttributesData == null)
                                    {
                                        break;
                                    }

                                    ApplyAdminPowerUpInventory(PowerUpType.Shuffle, playerBlob.AttributesData.ShuffleInventory);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings the local count to the server value. With local 3 and server 5, a single grant
        /// adds 2; with local 5 and server 2, three single deductions are made. Equal counts change
        /// nothing.
        /// </summary>
        private void ApplyAdminPowerUpInventory(PowerUpType powerUpType, int serverPowerUpQuantity)
        {
            var inventoryManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            var powerUpCount = inventoryManager.GetInventoryCountForPowerUp(powerUpType);

            if (powerUpCount < serverPowerUpQuantity)
            {
                inventoryManager.TryGrantPowerUp(powerUpType, serverPowerUpQuantity - powerUpCount, "earn", "admin_update");
            }
            else if (powerUpCount > serverPowerUpQuantity)
            {
                var deductCount = powerUpCount - serverPowerUpQuantity;
                while (deductCount-- > 0)
                {
                    inventoryManager.TryDeductPowerUp(powerUpType, "admin_update");
                }
            }
        }
    }
}
