/*
 * Stands in for a remote quest service inside the game client by downloading a quest config once
 * and then tracking quest progress, completion and claims locally. The constructor loads per-type
 * parameters and starts the config download; HandleServerResponse turns the chosen config variant
 * into QuestViewData entries in _availableQuests, and then runs Initialize if it was already
 * requested. Every public call returns at once until Initialize has run, then waits a random
 * 100–499 ms. After that wait, each call works on GetSortedQuestList, which surfaces one quest per
 * bucket. Results go out through SytezoFlutterBridge as percent-escaped JSON built by EncodeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using common_infra.Unity.Sytezo.DataModels;
using common_infra.Unity.Sytezo.DataModels.MockQuests;
using common_infra.Unity.Sytezo.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Random = System.Random;

namespace common_infra.Unity.Sytezo
{
    public class MockQuestsManager
    {
        /// <summary>
        /// Start of the config path; FetchQuestConfig appends environment, game id, client id and
        /// version to it.
        /// </summary>
        private const string QUEST_CONFIG_URL_PREFIX = "https://quests.example/misc_web_server/quest_center/";

        private IQuestsInitParams _initParamsProvider;
        private IQuestsGameStateParams _gameStateParams;
        private IQuestsGameProgressParams _progressParams;
        private IQuestsCallbacks _callbacksProvider;
        
        /// <summary>
        /// Fallback dollar values keyed by game id, used by GetDollarValue only when the game state
        /// gives no positive override.
        /// </summary>
        private readonly Dictionary<int, int> _dollarValue = new Dictionary<int, int>
        {
            { 10, 150 }, { 18, 5000 }, { 20, 150 }
        };
        /// <summary>
        /// Set when Initialize is called before any quests are loaded, so HandleServerResponse can
        /// run Initialize once the config arrives.
        /// </summary>
        private bool _pendingInitialize;
        /// <summary>
        /// Gate for every public call: stays false until Initialize finds loaded quests, and is
        /// never reset.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Quests keyed by quest id. Public calls change status and progress on these objects in
        /// place, because GetSortedQuestList hands out references to them.
        /// </summary>
        private Dictionary<string, QuestViewData> _availableQuests = new Dictionary<string, QuestViewData>();
        /// <summary>
        /// Per-type parameters keyed by quest type; quests whose type has no entry here are never
        /// surfaced or given progress.
        /// </summary>
        private Dictionary<string, SytezoQuestTypeParams> _questTypeParams = new Dictionary<string, SytezoQuestTypeParams>();

        public MockQuestsManager(IQuestsInitParams initParamsProvider, IQuestsGameStateParams gameStateParams, IQuestsGameProgressParams progressParams, IQuestsCallbacks callbacksProvider)
        {
            _initParamsProvider = initParamsProvider;
            _gameStateParams = gameStateParams;
            _progressParams = progressParams;
            _callbacksProvider = callbacksProvider;
            _isInitialized = false;
            // Type parameters are loaded before the download starts, because GetSortedQuestList
            // and GetProgressByQuestType look types up in this map.
            LoadQuestTypeParams();
            FetchQuestConfig();
        }

        private void LoadQuestTypeParams()
        {
            List<SytezoQuestTypeParams> params1 = _initParamsProvider.GetQuestTypeParams();
            for (int i = 0; i < params1.Count; i++)
            {
                // Dictionary.Add throws on a repeated quest type, so duplicate type parameters
                // make the constructor fail.
                _questTypeParams.Add(params1[i].GetQuestType(), params1[i]);
            }
        }

        private void FetchQuestConfig()
        {
            // With version 3 the path ends in environment/gameId/clientId/v3/quest.json.
            string url = QUEST_CONFIG_URL_PREFIX + _initParamsProvider.GetEnvironment() + "/" +
                         _initParamsProvider.GetGameId() + "/" +
                         _initParamsProvider.GetClientId() + "/" +
                         "v" + _initParamsProvider.GetQuestVersion() + "/quest.json";
            // Staging builds its own path with no version segment, replacing the one built above.
            if (_initParamsProvider.GetEnvironment() == "staging")
            {
                url = "https://quests.example/misc_web_server/quest_center/staging/" +
                      _initParamsProvider.GetGameId() + "/" +
                      _initParamsProvider.GetClientId() + "/quest.json";
            }
            ConnectionWrapper conn = ConnectionWrapper.Conn;

            // With no connection nothing is downloaded, _availableQuests stays empty, and
            // Initialize can only set the pending flag.
            if (conn == null)
            {
                Debug.Log("Error!! MockQuests: Conn is still null ");
            }
            else
            {
                conn.DownloadSmallFile(url, HandleServerResponse, null);
            }

            // Runs whether or not the download was started.
            SytezoFlutterBridge.Instance.HandleUpdateNewTag("");
        }

        private bool IsQuestEligibleForDebugSurfacing(Dictionary<string, dynamic> questData)
        {
            if (questData == null) return false;
            if (!questData.ContainsKey("enabled")) return false;
            // Only a value of exactly 1 makes a quest eligible; a missing key or any other value
            // leaves it out.
            return (int)questData["enabled"] == 1;
        }

        /// <summary>
        /// The bucket index, quest id and required progress come from HandleServerResponse; every
        /// other field is read from the quest's config entry. Each new quest starts active (status
        /// 1) with zero progress.
        /// </summary>
        private QuestViewData ExplicitlyParseQuestsConfigData(Dictionary<string, dynamic> questData, int bucket,
            string questId, int reqProgress)
        {
            // The coin reward is floor(re × dollar value), raised to at least the minimum payout.
            // For example, re 0.5 with dollar value 150 gives 75, and a minimum payout of 100
            // turns that into 100. Daily quests expire at the end of the local day; all others get
            // expiry 0.
            QuestViewData questViewData = new QuestViewData
            {
                bucket = bucket,
                curProgress = 0,
                reqProgress = reqProgress,
                status = 1,
                custom = questData.ContainsKey("link") ? (string)questData["link"] : "",
                coinReward = questData.ContainsKey("re")
                    ? (int)Math.Max(Math.Floor((double)questData["re"] * GetDollarValue()),
                        _initParamsProvider.GetMinimumCoinPayout())
                    : _initParamsProvider.GetMinimumCoinPayout(),
                description = SanitizeQuestDescription((string)questData["d"], reqProgress),
                expiry = questData.ContainsKey("dq") && (bool)questData["dq"] ? GetTimestampAtDayEnd() : 0,
                questId = questId,
                questType = questData.ContainsKey("qt") ? (string)questData["qt"] : "",
                isDailyQuest = questData.ContainsKey("dq") ? (bool)questData["dq"] : false,
                isXpromoQuest = questData.ContainsKey("cg") ? (int)questData["cg"] == 1 : false,
                iconUrl = "https://assets.example/misc_web_server/quests/images/icons/icon_" +
                          _initParamsProvider.GetGameId() + ".png"
            };
            return questViewData;
        }

        private void HandleServerResponse(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    QuestsInfo questCenterInfo = JsonConvert.DeserializeObject<QuestsInfo>(data);
                    int variant = _initParamsProvider.GetQuestExperimentVariant();
                    // A variant of 0 or less reads "qc_control", and variant 2 reads "qc_var2". If
                    // the config has no entry for that variant, it falls back to the control
                    // entry.
                    string config1 = variant <= 0 ? "qc_control" : $"qc_var{variant}";
                    string source = "qc_control";
                    if (questCenterInfo.qc.ContainsKey(config1))
                    {
                        source = config1;
                    }

                    // An empty or missing bucket set stops the parse before any quest is stored.
                    if (questCenterInfo.qc[source] == null || questCenterInfo.qc[source].buckets == null ||
                        questCenterInfo.qc[source].buckets.Count <= 0)
                    {
                        Debug.Log("Error!! MockQuests: questCenterInfo doesnt contain variant info " + source);
                        return;
                    }

                    List<BucketInfo> bucketInfos = new List<BucketInfo>();
                    foreach (string key in questCenterInfo.qc[source].buckets.Keys)
                    {
                        bucketInfos.Add(questCenterInfo.qc[source].buckets[key]);
                    }

                    // Buckets are ranked by ascending priority. That rank (ctr) becomes each
                    // quest's bucket number, so the lowest priority value is bucket 0.
                    bucketInfos.Sort((c1, c2) => { return c1.priority.CompareTo(c2.priority); });
                    int ctr = 0;
                    foreach (BucketInfo bucketInfo in bucketInfos)
                    {
                        // Quests with no explicit target take the previous eligible quest's target
                        // plus one. For example, if the first quest has no target, the second has
                        // "pa" "12:…" and the third has none, the targets are 5, 12 and 13.
                        int progress = 5; // for first quest progress is 5 in each bucket
                        foreach (string quest in bucketInfo.contents)
                        {
                            if (questCenterInfo.quests.ContainsKey(quest))
                            {
                                // Overrides only replace keys the quest already has; override keys
                                // the quest lacks are ignored. They change the parsed quest entry
                                // itself, so a later bucket listing the same quest sees the
                                // changed values.
                                if (bucketInfo.overrides.ContainsKey(quest))
                                {
                                    Dictionary<string, dynamic> questOverrides = bucketInfo.overrides[quest];
                                    foreach (string overrideKey in questOverrides.Keys)
                                    {
                                        if (questCenterInfo.quests[quest].ContainsKey((overrideKey)))
                                        {
                                            questCenterInfo.quests[quest][overrideKey] = questOverrides[overrideKey];
                                        }
                                    }
                                }

                                if (IsQuestEligibleForDebugSurfacing(questCenterInfo.quests[quest]))
                                {
                                    int targetProgress = GetRequiredProgress(questCenterInfo.quests[quest]);
                                    if (targetProgress == 0)
                                    {
                                        targetProgress = progress;
                                    }

                                    // The dictionary is keyed by quest id alone, so a quest listed
                                    // in two buckets keeps the entry from the later,
                                    // higher-priority-value bucket.
                                    _availableQuests[quest] =
                                        ExplicitlyParseQuestsConfigData(questCenterInfo.quests[quest], ctr, quest,
                                            targetProgress);
                                    progress = targetProgress + 1;
                                }
                            }
                        }

                        ctr++;
                    }

                    // Completes an Initialize call that arrived before the config did.
                    if (_pendingInitialize)
                    {
                        Initialize();
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Error!! MockQuests: QuestCenterInfo exception --> " + e);
                }
            }
        }

        /// <summary>
        /// Despite the name, nothing here is sorted. The method keeps the first eligible quest met
        /// for each bucket while walking _availableQuests and returns at most one quest per bucket.
        /// </summary>
        private List<QuestViewData> GetSortedQuestList()
        {
            List<QuestViewData> sortedQuests = new List<QuestViewData>();
            if (_availableQuests == null || _availableQuests.Count == 0)
            {
                Debug.Log("Error!! MockQuests:  availableQuests.Count == 0");
                return new List<QuestViewData>();
            }

            Dictionary<string, bool> unlockedQuestTypes = _progressParams.GetQuestUnlockStateByType();

            Dictionary<int, List<QuestViewData>> unclaimedQuests = new Dictionary<int, List<QuestViewData>>();
            foreach (string id in _availableQuests.Keys)
            {
                string type = _availableQuests[id].questType;
                // A type missing from the unlock map counts as unlocked; only an explicit false
                // hides it.
                if (unlockedQuestTypes.ContainsKey(type) && !unlockedQuestTypes[type])
                {
                    continue;
                }

                if (!_questTypeParams.ContainsKey(type))
                {
                    continue;
                }

                // Claimed (status 3) non-daily quests drop out so the next quest in their bucket
                // can surface; claimed daily quests stay and keep their bucket's slot.
                if (_availableQuests[id].status > 2 && !_availableQuests[id].isDailyQuest)
                {
                    continue; // claimed and not daily quest move onto the next one
                }

                int key = _availableQuests[id].bucket;
                if (!unclaimedQuests.ContainsKey(key))
                {
                    unclaimedQuests[key] = new List<QuestViewData>();
                }

                unclaimedQuests[key].Add(_availableQuests[id]);
            }

            foreach (int key in unclaimedQuests.Keys)
            {
                sortedQuests.Add(unclaimedQuests[key][0]);
            }

            return sortedQuests;
        }

        private QuestUpdateData GetQuestUpdateDataFromQuestViewData(QuestViewData questViewData)
        {
            // A JSON round trip copies the fields that share names into the update object; section
            // is filled only when the copy leaves it null.
            QuestUpdateData questUpdateData =
                JsonConvert.DeserializeObject<QuestUpdateData>(JsonConvert.SerializeObject(questViewData));
            if (questUpdateData.section == null)
            {
                questUpdateData.section = "legendary";
                if (questViewData.isDailyQuest)
                {
                    questUpdateData.section = "daily";
                }

                // Xpromo is checked last, so a quest that is both daily and xpromo gets the
                // section "xpromo".
                if (questViewData.isXpromoQuest)
                {
                    questUpdateData.section = "xpromo";
                }
            }

            return questUpdateData;
        }

        /// <summary>
        /// Works out the target count from three keys, where later rules win. "pa" gives the number
        /// before the first colon. On daily quests, "cr" gives the number after the first colon
        /// with semicolons removed, so "x:7;" yields 7. A "cg" of 1 forces 1. A failed TryParse
        /// leaves 0, and the caller then falls back to its default.
        /// </summary>
        private int GetRequiredProgress(Dictionary<string, dynamic> questData)
        {
            int progress = 0;
            if (questData.ContainsKey("pa"))
            {
                string progressBland = questData["pa"];
                if (!string.IsNullOrEmpty(progressBland))
                {
                    int.TryParse(progressBland.Split(':')[0], out progress);
                }
            }

            if (questData.ContainsKey("dq") && (bool)questData["dq"])
            {
                if (questData.ContainsKey("cr"))
                {
                    string progressBlad = questData["cr"];
                    if (!string.IsNullOrEmpty(progressBlad))
                    {
                        var split = progressBlad.Split(':');
                        if (split.Length > 1)
                        {
                            int.TryParse(split[1].Replace(";", ""), out progress);
                        }
                    }
                }
            }

            if (questData.ContainsKey("cg") && (int)questData["cg"] == 1)
            {
                progress = 1;
            }

            return progress;
        }

        private string SanitizeQuestDescription(string desc, int progress)
        {
            if (string.IsNullOrEmpty(desc))
            {
                return "";
            }

            // Puts the required count into the text, so "Spin %value% times" becomes "Spin 12
            // times".
            if (desc.Contains("%value%"))
            {
                desc = desc.Replace("%value%", progress.ToString());
            }

            return desc;
        }

        /// <summary>
        /// Returns the absolute progress counter that the game reports for this type's ProgressKey.
        /// It returns 0 when the type, its key or the counter is missing.
        /// </summary>
        private int GetProgressByQuestType(string questType)
        {
            if (!_questTypeParams.ContainsKey(questType) ||
                string.IsNullOrEmpty(_questTypeParams[questType].ProgressKey))
            {
                return 0;
            }

            Dictionary<string, int> gameProgress = _progressParams.GetGameProgress();
            if (gameProgress.ContainsKey(_questTypeParams[questType].ProgressKey))
            {
                return gameProgress[_questTypeParams[questType].ProgressKey];
            }

            return 0;
        }

        /// <summary>
        /// Checked in this order: a positive override from game state, then the per-game table,
        /// then 150 for unknown games.
        /// </summary>
        private int GetDollarValue()
        {
            int overrideValue = _gameStateParams.GetDollarOverride();
            if (overrideValue > 0)
            {
                return overrideValue;
            }

            int gameId = _initParamsProvider.GetGameId();
            if (_dollarValue.ContainsKey(gameId))
            {
                return _dollarValue[gameId];
            }

            return 150;
        }

        /// <summary>
        /// This returns Unix seconds for the local midnight at the end of the current local
        /// day. It is used as the expiry of daily quests, and the int holds seconds until
        /// 2038.
        /// </summary>
        private int GetTimestampAtDayEnd()
        {
            // Today has Local kind, so ToLocalTime leaves it unchanged. The next step adds one
            // day, and the rebuilt date drops any time of day before the value is converted to UTC
            // and counted from the Unix epoch.
            DateTime dateStart = DateTime.Today;
            DateTime dateStartLocalTimeZone = dateStart.ToLocalTime();
            DateTime dateMoveNextDay = dateStartLocalTimeZone.AddSeconds(PSUtil.DAY_IN_SECONDS);
            DateTime dateMovedNextDay = new DateTime(dateMoveNextDay.Year, dateMoveNextDay.Month, dateMoveNextDay.Day,
                0, 0, 0);
            DateTime dateMovedNextDayToUTC = dateMovedNextDay.ToUniversalTime();
            DateTime date1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan tempSpan = dateMovedNextDayToUTC - date1;
            return (int)tempSpan.TotalSeconds;
        }

#region Public API

        /// <summary>
        /// Initialize runs once, and only when quests are loaded. It syncs progress from game state
        /// and then signals that loading is complete. In any other case it only records a pending
        /// request.
        /// </summary>
        public async Task Initialize()
        {
            if (_availableQuests.Count > 0 && !_isInitialized)
            {
                _isInitialized = true;
                await UpdateAllQuests();
                SytezoFlutterBridge.Instance.HandleNotifyLoadComplete(EncodeData("", ""));
            }
            else
            {
                // This branch is also taken after initialization has finished, which only sets the
                // flag again.
                _pendingInitialize = true;
            }
        }

        /// <summary>
        /// Adds a relative progress step to each surfaced quest of the given type. A quest
        /// completes when its progress first reaches the target: with reqProgress 5 and curProgress
        /// 4, a step of 1 gives 5, sets status 2 and sends a completion notice. Quests that are
        /// already complete still count up but send no second notice.
        /// </summary>
        public async Task IncrementActionForQuestType(string questType, int progress = 1)
        {
            if (!_isInitialized)
            {
                return;
            }

            await Task.Delay(GetRandomDelay());
            if (string.IsNullOrEmpty(questType))
            {
                return;
            }

            try
            {
                List<QuestViewData> sortedQuests = GetSortedQuestList();
                foreach (var quest in sortedQuests)
                {
                    if (!quest.questType.Equals(questType))
                    {
                        continue;
                    }

                    // Changes the stored quest, because the list holds the same objects as
                    // _availableQuests.
                    quest.curProgress += progress;
                    if (quest.status >= 2 || quest.curProgress < quest.reqProgress)
                    {
                        continue;
                    }

                    quest.status = 2;
                    QuestUpdateData questUpdateData = GetQuestUpdateDataFromQuestViewData(quest);
                    SytezoFlutterBridge.Instance.HandleNotifyQuestComplete(EncodeData("", questUpdateData));
                }

            }
            catch (Exception e)
            {
                Debug.Log("Error!! MockQuests: Exception " + e);
            }
        }

        /// <summary>
        /// Only the unconditional counts are used; each type goes through
        /// IncrementActionForQuestType separately, with its own random delay.
        /// </summary>
        public async Task IncrementActionForQuestTypeBatched(Dictionary<string, int> incNonConditional,
            Dictionary<string, Dictionary<int, int>> incIntConditional,
            Dictionary<string, Dictionary<string, int>> incStringConditional)
        {
            if (!_isInitialized)
            {
                return;
            }

            // only non conditional are relevant
            foreach (string key in incNonConditional.Keys)
            {
                IncrementActionForQuestType(key, incNonConditional[key]);
            }
        }

        /// <summary>
        /// Copies the game's absolute counters onto surfaced quests. Progress is only ever raised,
        /// never lowered, and a quest completes once it reaches its target. Counts are sent
        /// afterwards.
        /// </summary>
        public async Task UpdateAllQuests()
        {
            if (!_isInitialized)
            {
                return;
            }

            await Task.Delay(GetRandomDelay());
            List<QuestViewData> sortedQuests = GetSortedQuestList();
            foreach (var quest in sortedQuests)
            {
                int progress = GetProgressByQuestType(quest.questType);
                if (progress > quest.curProgress)
                {
                    quest.curProgress = progress;
                    if (quest.status < 2 && quest.curProgress >= quest.reqProgress)
                    {
                        quest.status = 2;
                    }
                }
            }

            HandleUpdateQuestCounts();
        }

        /// <summary>
        /// Marks each listed quest that is complete as claimed (status 3), pays its reward, and
        /// sends a claim notice. It then reports which quest now occupies each bucket that had a
        /// claim. Ids that are not surfaced or not complete are skipped with no notice.
        /// </summary>
        public async Task ClaimQuests(List<string> questIds)
        {
            if (!_isInitialized)
            {
                return;
            }

            await Task.Delay(GetRandomDelay());
            if (questIds.Count == 0)
            {
                Debug.Log("Error!! MockQuests: ClaimQuests No quests for claim");
                return;
            }

            List<int> updatedBuckets = new List<int>();
            List<QuestViewData> sortedQuests = GetSortedQuestList();
            
            foreach (string id in questIds)
            {
                foreach (var quest in sortedQuests)
                {
                    if (quest.questId != id)
                    {
                        continue;
                    }

                    if (quest.status != 2)
                    {
                        continue;
                    }

                    quest.status = 3;
                    // A bucket is recorded once for each claim made in it.
                    updatedBuckets.Add(quest.bucket);
                    JObject jObject = new JObject
                    {
                        ["questId"] = quest.questId,
                        ["cashReward"] = quest.coinReward
                    };
                    SytezoFlutterBridge.Instance.HandleAddCash(EncodeData("", jObject));
                    JObject dataObject = new JObject
                    {
                        ["questId"] = quest.questId
                    };
                    SytezoFlutterBridge.Instance.HandleNotifyQuestClaim(EncodeData("deleteQuestComepleteToaster", dataObject));
                }
            }

            // The list is rebuilt after claiming, so a claimed non-daily quest is replaced by the
            // next quest in its bucket. A claimed daily quest stays and is reported again with
            // status 3. A bucket with nothing left is left out of the report.
            Dictionary<int, QuestViewData> cquests = new Dictionary<int, QuestViewData>();
            foreach (var quest in GetSortedQuestList())
            {
                cquests[quest.bucket] = quest;
            }

            List<QuestViewData> updatedQuests = new List<QuestViewData>();
            foreach (int val in updatedBuckets)
            {
                if (cquests.ContainsKey(val))
                {
                    updatedQuests.Add(cquests[val]);
                }
            }

            SytezoFlutterBridge.Instance.HandleUpdateQuestClaim(EncodeData("updatedQuests", updatedQuests));
            
        }

        /// <summary>
        /// Sends the current one-per-bucket list wrapped under the key "condensedQuestsViewData".
        /// </summary>
        public async Task GetQuestList()
        {
            if (!_isInitialized)
            {
                return;
            }

            await Task.Delay(GetRandomDelay());
            List<QuestViewData> sortedQuests = GetSortedQuestList();
            try
            {
                SytezoFlutterBridge.Instance.HandleUpdateQuestViewList(EncodeData("condensedQuestsViewData", sortedQuests));
            }
            catch (Exception e)
            {
                Debug.Log("Error!! MockQuests: Exception is " + e);
            }
        }

        /// <summary>
        /// Counts only the surfaced quests by status, where 1 is active, 2 is completed and 3 is
        /// claimed, and sends the counts together with the id lists.
        /// </summary>
        public async Task HandleUpdateQuestCounts()
        {
            if (!_isInitialized)
            {
                return;
            }

            await Task.Delay(GetRandomDelay());
            List<string> completedQuestsList = new List<string>();
            List<string> activeQuestsList = new List<string>();
            List<string> claimedQuestsList = new List<string>();
            List<QuestViewData> sortedQuests = GetSortedQuestList();
            foreach (var quest in sortedQuests)
            {
                if (quest.status == 3)
                {
                    claimedQuestsList.Add(quest.questId);
                }

                if (quest.status == 2)
                {
                    completedQuestsList.Add(quest.questId);
                }
                if (quest.status == 1)
                {
                    activeQuestsList.Add(quest.questId);
                }
            }

            JObject countObject = new JObject
            {
                ["completedQuests"] = completedQuestsList.Count,
                ["activeQuests"] = activeQuestsList.Count,
                ["claimedQuests"] = claimedQuestsList.Count,
                ["completedQuestIds"] = JArray.FromObject(completedQuestsList),
                ["activeQuestIds"] = JArray.FromObject(activeQuestsList),
                ["claimedQuestIds"] = JArray.FromObject(claimedQuestsList)
            };
            
            SytezoFlutterBridge.Instance.HandleUpdateQuestCounts(EncodeData("", countObject));
        }

#endregion

        private TimeSpan GetRandomDelay()
        {
            // The upper bound of Next is exclusive, so the delay is 100–499 ms; a new Random is
            // created on each call.
            return TimeSpan.FromMilliseconds(new Random().Next(100, 500));
        }

        /// <summary>
        /// With a key, data is wrapped as an object under that key, so "updatedQuests" gives
        /// {"updatedQuests":[...]}. Without a key, data is serialized as it is. Either way the JSON
        /// is percent-escaped, and any failure returns an empty string.
        /// </summary>
        private string EncodeData(string key, dynamic data)
        {
            try
            {
                string jsonString = System.Uri.EscapeDataString(
                    !string.IsNullOrEmpty(key)
                        ? new JObject { [key] = JToken.Parse(JsonConvert.SerializeObject(data)) }.ToString()
                        : JsonConvert.SerializeObject(data));
                return jsonString;
            }
            catch (Exception e)
            {
                Debug.Log("Error!! MockQuests: exception " + e);
                return "";
            }
        }
    }
}
