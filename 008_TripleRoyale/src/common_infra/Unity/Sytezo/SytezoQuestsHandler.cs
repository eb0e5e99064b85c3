/*
 * Builds JSON requests for a quest center and sends each one through
 * SytezoFlutterBridge.FireBridgeCall as a single compact string. Every request carries route
 * "sytezo", controller "quests" and an action name. Private helpers then attach blocks built from
 * the four provider interfaces passed to the constructor: an environment and game-state snapshot
 * on every request, and a game-progress block on most of them. Initialize must run first, because
 * it sets the flag that every other public sender checks, and requests made before it are dropped.
 * The nested classes read provider values and turn them into the JObjects that these helpers
 * attach.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using common_infra.Unity.Sytezo.Interfaces;

namespace common_infra.Unity.Sytezo
{
    public class SytezoQuestsHandler
    {
        /// <summary>
        /// Set to true only by Initialize, and cleared by the constructor and ResetInGameQuestData.
        /// Every public sender other than those two returns without firing a call while it is
        /// false.
        /// </summary>
        private bool           _questCenterInitialized;
        /// <summary>
        /// The providers are kept for the handler's lifetime and queried again on each request, so
        /// each JSON block reflects the game's values at the time of the call, not at construction.
        /// </summary>
        private readonly IQuestsInitParams          _initParamsProvider;
        private readonly IQuestsGameStateParams     _gameStateParamsProvider;
        /// <summary>
        /// Read only by GetGameProgressParams, which wraps it in a new SytezoQuestsGameProgress on
        /// every request that needs progress data.
        /// </summary>
        private readonly IQuestsGameProgressParams  _gameProgressProvider;
        /// <summary>
        /// Passed to the bridge once, in the constructor. The rest of this class never reads it
        /// again.
        /// </summary>
        private readonly IQuestsCallbacks           _callbacksProvider;
        
        public SytezoQuestsHandler(IQuestsInitParams initParamsProvider, IQuestsGameStateParams gameStateParamsProvider, IQuestsGameProgressParams gameProgressProvider, IQuestsCallbacks callbacksProvider)
        {
            _initParamsProvider         = initParamsProvider;
            _gameStateParamsProvider    = gameStateParamsProvider;
            _gameProgressProvider       = gameProgressProvider;
            _callbacksProvider          = callbacksProvider; 
            
            // The bridge instance is created here with the callbacks provider, before any method
            // below can fire a request through it.
            SytezoFlutterBridge.CreateInstance(_callbacksProvider);
            _questCenterInitialized = false;
        }


        // ----------------------- External Functions:

        public void Initialize()
        {
            // Once the flag is set, further calls return here. The initialize request therefore
            // goes out at most once until ResetInGameQuestData clears the flag.
            if(_questCenterInitialized) return;
            
            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "initialize"}
            };
            // Only this request carries the init block and the adwall block. The four helpers
            // write disjoint keys, so their order only changes the key order in the JSON.
            GetInitParams(args);
            GetBaseFlutterParams(args);
            GetGameProgressParams(args);
            GetAdwallParam(args);
            // The third array element is true here and in SaveDataToFlutter, ResetInGameQuestData,
            // ShareDataBetweenGames and GettingSharedData. It is false in every other request of
            // this class.
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, true });

            // The flag is set right after the call is fired. This method reads no result from
            // FireBridgeCall, so later requests are allowed without any confirmation.
            _questCenterInitialized = true;
        }

        public void ShowQuestCenter()
        {
            // Each guarded sender starts like this: it logs a warning that names the method and
            // drops the request rather than queuing it for later.
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute ShowQuestCenter before initialization");
                return;
            }

            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "showQuestCenter"}
            };
            // Opening the quest center sends the base snapshot and the progress block but no
            // callback object.
            GetBaseFlutterParams(args);
            GetGameProgressParams(args);
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void GetQuestList()
        {
            if (!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute GetQuestList before initialization");
                return;
            }

            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "getCondensedQuestsViewData"}
            };
            GetBaseFlutterParams(args);
            // The callback object names "HandleUpdateQuestViewList" as the handler for the reply.
            // This request sends no game-progress block, only the base snapshot.
            args["callback"] = new SytezoQuestCallback("HandleUpdateQuestViewList").GetJson();
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void UpdateAllQuests()
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute UpdateAllQuests before initialization");
                return;
            }
           
            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "updateAllQuests"}
            };
            GetBaseFlutterParams(args);
            // This payload has the same shape as UpdateQuestStatusCounts and
            // ResetDailyQuestsComplete; only the action name differs.
            GetGameProgressParams(args);
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void IncrementActionForQuestType(string questType)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute IncrementActionForQuestType before initialization");
                return;
            }
           
            // All three overloads get the shared incQuestProgress request from
            // IncrementActionHandler and then add questType. This overload sends no
            // conditionalProgress key at all.
            JObject args = IncrementActionHandler();
            args["questType"] = questType;
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void IncrementActionForQuestType(string questType, int conditionalProgress)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute IncrementActionForQuestType before initialization");
                return;
            }
           
            JObject args = IncrementActionHandler();
            args["questType"]           = questType;
            // The int overload stores conditionalProgress as a JSON number and the string overload
            // below stores it as a JSON string, so 5 is sent as 5 here and "5" there.
            args["conditionalProgress"] = conditionalProgress;
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }
        
        public void IncrementActionForQuestType(string questType, string conditionalProgress)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute IncrementActionForQuestType before initialization");
                return;
            }
           
            JObject args = IncrementActionHandler();
            args["questType"]           = questType;
            // Apart from the JSON type of conditionalProgress, this payload is identical to the
            // int overload.
            args["conditionalProgress"] = conditionalProgress;
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        /// <summary>
        /// Batch increment multiple quest types in a single bridge call.
        /// This optimizes performance when multiple quest types need to be incremented simultaneously.
        /// </summary>
        /// <param name="incNonConditional">Non-conditional quest increments: questType -> increment count</param>
        /// <param name="incIntConditional">Integer conditional quest increments: questType -> {conditionType -> increment count}</param>
        /// <param name="incStringConditional">String conditional quest increments: questType -> {conditionType -> increment count}</param>
        public void IncrementActionForQuestTypeBatched(
            Dictionary<string, int> incNonConditional,
            Dictionary<string, Dictionary<int, int>> incIntConditional,
            Dictionary<string, Dictionary<string, int>> incStringConditional)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute IncrementActionForQuestTypeBatched before initialization");
                return;
            }

            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "incQuestProgressBatched"}
            };

            // Build batchedData object
            JObject batchedData = new JObject();

            // Each map is added only when it is non-null and non-empty. A null argument and an
            // empty dictionary are therefore treated alike, and the key is left out.
            if (incNonConditional != null && incNonConditional.Count > 0)
            {
                batchedData["nonConditional"] = JObject.FromObject(incNonConditional);
            }

            if (incIntConditional != null && incIntConditional.Count > 0)
            {
                // JObject.FromObject turns each nested dictionary into a nested object, and
                // integer condition keys become property names. For example, intConditional
                // {"spin": {3: 2}} is sent as {"spin":{"3":2}}.
                batchedData["intConditional"] = JObject.FromObject(incIntConditional);
            }

            if (incStringConditional != null && incStringConditional.Count > 0)
            {
                // String-keyed conditions keep their keys as written. For example, {"win": {"big":
                // 1}} becomes {"win":{"big":1}}.
                batchedData["stringConditional"] = JObject.FromObject(incStringConditional);
            }

            // Only proceed if there's data to send
            if (batchedData.Count == 0)
            {
                // If all three maps are null or empty, the method returns here even though the
                // guard passed, and no bridge call is fired.
                return;
            }

            // The base and progress blocks are built only after the empty check, so an empty batch
            // does not read the providers at all.
            GetBaseFlutterParams(args);
            GetGameProgressParams(args);
            // batchedData goes in last. Its keys are exactly the subset of nonConditional,
            // intConditional and stringConditional that had entries.
            args["batchedData"] = batchedData;

            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        /// <summary>
        /// Returns an incQuestProgress request that already holds the base and progress blocks. It
        /// does not check the initialized flag, so each caller guards first, adds its own fields
        /// and fires the request.
        /// </summary>
        private JObject IncrementActionHandler()
        {
            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "incQuestProgress"}
            };
            GetBaseFlutterParams(args);
            GetGameProgressParams(args);
            return args;
        }

        public void UpdateQuestStatusCounts()
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute UpdateQuestStatusCounts before initialization");
                return;
            }
           
            // The payload matches UpdateAllQuests except for the action name.
            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "updateQuestStatusCounts"}
            };
            GetBaseFlutterParams(args);
            GetGameProgressParams(args);
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void TryResetDailyQuests()
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute TryResetDailyQuests before initialization");
                return;
            }

            // This method changes no local state and reads no result. The Callbacks block in the
            // init data registers HandleResetDailyQuests under the key resetDailyQuests.
            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "shouldResetDailyQuests"}
            };
            GetBaseFlutterParams(args);
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void ResetDailyQuestsComplete()
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute ResetDailyQuestsComplete before initialization");
                return;
            }


            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "resetDailyQuestsComplete"}
            };
            GetBaseFlutterParams(args);
            // Unlike TryResetDailyQuests, this request carries the progress block as well as the
            // base snapshot.
            GetGameProgressParams(args);
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void ClaimQuests(List<string> questIds)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute ClaimQuests before initialization");
                return;
            }

            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "claimListOfQuests"}
            };
            GetBaseFlutterParams(args);
            // questIds must not be null, because JArray.FromObject rejects null. An empty list is
            // sent as [], and the result is routed to HandleUpdateQuestClaim.
            args["claimList"] = JArray.FromObject(questIds);
            args["callback"] = new SytezoQuestCallback("HandleUpdateQuestClaim").GetJson();
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void ClickQuest(string questId)
        {
            if(!_questCenterInitialized)
            {
                Debug.LogWarning("SytezoQuestsHandler - trying to execute XpromoRedirection before initialization");
                return;
            }

            JObject args = new JObject
            {
                { "route", "sytezo"},
                { "controller", "quests"},
                { "action", "handleQuestClickAction"}
            };
            GetBaseFlutterParams(args);
            // The clicked questId is sent with the base snapshot only, without a progress block.
            args["questId"] = questId;
            SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, false });
        }

        public void SaveDataToFlutter() // should just call at a point of save
        {
            // When the handler is uninitialized, this request is skipped silently, with no
            // warning. ShareDataBetweenGames and GettingSharedData behave the same way.
            if (_questCenterInitialized)
            {
                JObject args = new JObject
                {
                    { "route", "sytezo"},
                    { "controller", "quests"},
                    { "action", "saveProgress"}
                };
                GetBaseFlutterParams(args);
                GetGameProgressParams(args);
                SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, true });
            }
        }

        // ----------------------- Internal Functions:

        private void GetInitParams(JObject flutterData)
        {
            // A new init snapshot is built on each call. The init provider is therefore read again
            // every time Initialize runs, both on the first run and after each
            // ResetInGameQuestData.
            SytezoQuestsInitState initParams = new SytezoQuestsInitState(_initParamsProvider);
            flutterData["init"] = initParams.GetJson();
        }

        private void GetBaseFlutterParams(JObject flutterData)
        {
            // Every request gets env and isFlutterApp=false from here. env comes from the init
            // provider even though this helper runs for every action.
            flutterData["env"]          = _initParamsProvider.GetEnvironment();
            flutterData["isFlutterApp"] = false;
            
            // The game-state snapshot is rebuilt on every request, so values such as coins, level
            // and online state are read at send time.
            SytezoQuestsGameState gameState = new SytezoQuestsGameState(_gameStateParamsProvider);
            flutterData["gameState"] = gameState.GetJson();
        }

        private void GetGameProgressParams(JObject flutterData)
        {
            // The four progress keys are always added together. Each getter replaces a null or
            // empty provider map with {"_": ""}.
            SytezoQuestsGameProgress gameProgress = new SytezoQuestsGameProgress(_gameProgressProvider);
            flutterData["gameProgress"]         = gameProgress.GetGameProgress();
            flutterData["questUnlockState"]     = gameProgress.GetQuestUnlockState();
            flutterData["questDescOverrides"]   = gameProgress.GetQuestDescOverrides();
            flutterData["questRewardOverrides"] = gameProgress.GetQuestRewardOverrides();
        }
        
        private void GetAdwallParam(JObject flutterData)
        {
            // The adwall block holds only the "_" placeholder key, because SytezoQuestsAdwallState
            // reads no data.
            SytezoQuestsAdwallState adwall = new SytezoQuestsAdwallState();
            flutterData["initAdwall"] = adwall.GetJson();
        }
        
        // ----------------------- Internal Classes:

        private class SytezoQuestsInitState
        {
            /// <summary>
            /// The provider is kept so that the SytezoQuestVersion, QuestTypeParams and Callbacks
            /// properties can query it while the constructor runs.
            /// </summary>
            private readonly IQuestsInitParams _paramsProvider;
            
            private readonly int     _gameId;
            private readonly int     _clientId;
            private readonly string  _refId = "";
            private readonly string  _adId = "";
            private readonly string  _nativeAdId = "";
            private readonly bool    _isLat;
            private readonly bool    _isLatWithoutAdjust;
            private readonly bool    _isTablet;
            private readonly string  _country = "";
  
            private readonly int  _build = -1;
  
            private readonly int  _maxCoins = -1;
            private readonly string _baseFile = "";
            private readonly int _genericMetric = -1;
            private readonly JObject _questVersion;
            private readonly string  _questAllocation = "";
            private readonly int     _customisableUIAllocation;
            private readonly int     _minPayout = -1;
            private readonly int     _payoutRoundOff = -1;

            private readonly JObject _questTypeParams;
            private readonly JObject _gameUserInfoHash;
            private readonly JObject _callbacks;

            private readonly List<double> _milestones;
            private readonly int  _milestoneMinThreshold;
            
            
            public SytezoQuestsInitState(IQuestsInitParams paramsProvider)
            {
                _paramsProvider             = paramsProvider;
                
                // Every value is read once, in the constructor. GetJson only serializes the stored
                // fields, so a snapshot does not change after it is built.
                _gameId                     = _paramsProvider.GetGameId();
                _clientId                   = _paramsProvider.GetClientId();
                _refId                      = _paramsProvider.GetRefId();
                _adId                       = _paramsProvider.GetAdvertiserOrAdjustId();
                _nativeAdId                 = _paramsProvider.GetAdvertiserId();
                _isLat                      = _paramsProvider.IsLimitAdTracking();
                _isLatWithoutAdjust         = _paramsProvider.IsLimitAdTrackingWithoutAdjust();
                _isTablet                   = _paramsProvider.IsTablet();
                _country                    = _paramsProvider.GetCountry();
                _build                      = _paramsProvider.GetBuildNumber();
                _maxCoins                   = _paramsProvider.GetMaxCoinLimit();
                _minPayout                  = _paramsProvider.GetMinimumCoinPayout();
                _payoutRoundOff             = _paramsProvider.GetCoinPayoutRoundOff();
                _genericMetric              = _paramsProvider.GetGenericMetric();
                _baseFile                   = _paramsProvider.GetBaseQuestFile();
                // The version object is keyed by "sytezo_qc_ab_" followed by the client id. Client
                // id 12 gives the key "sytezo_qc_ab_12".
                _questVersion               = SytezoQuestVersion;
                int questVariant = _paramsProvider.GetQuestExperimentVariant();
                // A variant of 0 or below maps to "control", and any positive variant n maps to
                // "var" plus n. For example, 2 gives "var2" and -1 gives "control".
                _questAllocation = questVariant <= 0 ? "control" : $"var{questVariant}";
                _customisableUIAllocation   = _paramsProvider.GetCustomizableUIVariant();
                // The provider may return null or an empty object here; GetJson then leaves
                // gameUserHashInfoParams out.
                _gameUserInfoHash           = _paramsProvider.GetUserInfoParams();
                _questTypeParams            = QuestTypeParams;
                // The Callbacks and QuestTypeParams properties are evaluated in the constructor.
                // The quest type list and the toast-handler switch are therefore read once per
                // snapshot.
                _callbacks                  = Callbacks;
                // This list is later passed to JArray.FromObject in GetJson, which rejects null.
                // The provider must return a list; an empty one is sent as [].
                _milestones                 = _paramsProvider.GetMilestones();
                _milestoneMinThreshold      = _paramsProvider.GetMilestoneMinimumThreshold();
            }

            public JObject GetJson()
            {
                JObject json = new JObject
                {
                    { "gameId"                      , _gameId },
                    { "clientId"                    , _clientId },
                    { "refId"                       , _refId },
                    { "adId"                        , _adId },
                    { "nativeAdId"                  , _nativeAdId },
                    { "isLat"                       , _isLat },          // player preference on ad tracking. Used by ad attribution 
                    { "isLatWithoutAdjust"          , _isLatWithoutAdjust }, // adjust state on ad tracking. When network latency prevents getting an adjust state we disable tracking, actual limited state will be retrieved in the next game session.
                    { "isTablet"                    , _isTablet },          // is tablet do not show header if on tablet
                    { "country"                     , _country },
                    { "build"                       , _build }, // android version code. Lookup custom variables in Firebase console, if empty defaults to base file.      
                    { "maxCoins"                    , _maxCoins},
                    { "baseFile"                    , _baseFile },
                    { "genericMetric"               , _genericMetric },
                    { "questVersion"                , _questVersion }, // Localizable game specific value that tells us what set of quests to load.
                    { "questAllocation"             , _questAllocation },
                    { "sytezoCustomisableQCVariant"   , _customisableUIAllocation},
                    { "minPayout"                   , _minPayout},
                    { "payoutRoundOff"              , _payoutRoundOff},
                    { "questTypeParams"             , _questTypeParams },
                    { "callbacks"                   , _callbacks },
                    { "milestones"                  , JArray.FromObject(_milestones) },
                    { "milestoneMinThreshold"       , _milestoneMinThreshold }

                };
                // gameUserHashInfoParams is omitted entirely when the provider gave null or an
                // empty object. It is never sent as an empty value.
                if (_gameUserInfoHash != null && _gameUserInfoHash.Count > 0)
                {
                    json["gameUserHashInfoParams"] = _gameUserInfoHash;
                }

                return json;
            }

            /// <summary>
            /// A new object is built on each access, and GetClientId is called again rather than
            /// reusing _clientId. The property is read once, from the constructor.
            /// </summary>
            private JObject SytezoQuestVersion => new JObject
            {
                { "sytezo_qc_ab_" + _paramsProvider.GetClientId(), _paramsProvider.GetQuestVersion() }
            };

            private JObject QuestTypeParams
            {
                get
                {
                    JObject questTypeParams = new JObject();
                    // Each entry's GetQuestType becomes a key. If two entries report the same
                    // quest type, the later one overwrites the earlier.
                    _paramsProvider.GetQuestTypeParams().ForEach(questTypeParam =>
                    {
                        questTypeParams[questTypeParam.GetQuestType()] = questTypeParam.GetJson();
                    });

                    return questTypeParams;
                }
            }
            
            private JObject Callbacks
            {
                get
                {
                    // Each key names a callback that the quest center can invoke. The string given
                    // to SytezoQuestCallback names the game-side handler that receives it.
                    JObject calls = new JObject
                    {
                        { "addCash", new SytezoQuestCallback("HandleAddCash").GetJson() },
                        { "resetDailyQuests", new SytezoQuestCallback("HandleResetDailyQuests").GetJson() },
                        { "updateNotifs", new SytezoQuestCallback("HandleUpdateQuestCounts").GetJson() },
                        { "updateNewTag", new SytezoQuestCallback("HandleUpdateNewTag").GetJson() },
                        { "showQuestAnim", new SytezoQuestCallback("HandleNotifyQuestComplete").GetJson() },
                        { "showMilestone", new SytezoQuestCallback("HandleNotifyQuestMilestone").GetJson() },
                        { "deleteQuestFromQuestCompletedConfig", new SytezoQuestCallback("HandleNotifyQuestClaim").GetJson() },
                        { "loadComplete", new SytezoQuestCallback("HandleNotifyLoadComplete").GetJson() },
                    };
                    
                    // toastHandler is registered only when the provider enables it, so the
                    // callbacks object has eight keys without it and nine with it.
                    if (_paramsProvider.IsCustomToastHandlerEnabled())
                    {
                        calls["toastHandler"] = new SytezoQuestCallback("HandleToastMessage").GetJson();
                    }
                    
                    return calls;
                }
            }
        }

        private class SytezoQuestsGameState
        {
            /// <summary>
            /// Follows the same snapshot pattern as the init state: the constructor copies every
            /// value, and GetJson only writes them out.
            /// </summary>
            private readonly IQuestsGameStateParams _paramsProvider;
            
            // Non localizable values.
            private readonly int _ratedVersion = -1;
            private readonly int _userLevel;
            private readonly int _consLogins;
            private readonly int _appVersion;
            private readonly int _userCreated;
            private readonly string _trackingPhylum = "";
            private readonly string _trackingClass = "";
            private readonly int _fbConnectCoins;
            private readonly int _inviteCoins;
            private readonly int _dollarOverride;
            private readonly int _coins;
            private readonly int _subscriptionStatus;
            private readonly bool _fbConnected;
            private readonly bool _notifPerms ;
            private readonly bool _isOnline;
            private readonly bool _isPayer;
            private readonly bool _areQuestsUnlocked;

            public SytezoQuestsGameState(IQuestsGameStateParams paramsProvider)
            {
                _paramsProvider = paramsProvider;
                
                _userLevel         = _paramsProvider.GetUserLevel();
                _consLogins        = _paramsProvider.GetConsecutiveLoginCount();
                _appVersion        = _paramsProvider.GetAppVersion();
                
                _ratedVersion      = _paramsProvider.GetRatedVersion();
                _userCreated       = _paramsProvider.GetUserCreatedTimestamp();
                
                _fbConnected       = _paramsProvider.IsFbConnected();
                _notifPerms        = _paramsProvider.IsNotificationPermissionGranted();
                _isOnline          = _paramsProvider.IsOnline();
                _isPayer           = _paramsProvider.IsPayer();
                _areQuestsUnlocked = _paramsProvider.AreQuestsUnlocked();
                
                _coins               = _paramsProvider.GetCurrentCoins();
                _trackingClass       = _paramsProvider.GetTrackingClass();
                _trackingPhylum      = _paramsProvider.GetTrackingPhylum();
                _fbConnectCoins      = _paramsProvider.GetFbConnectCoinReward();
                _inviteCoins         = _paramsProvider.GetInviteCoinReward();
                _dollarOverride      = _paramsProvider.GetDollarOverride();
                _subscriptionStatus  = _paramsProvider.GetSubscriptionStatus();
            }

            public JObject GetJson()
            {
                // These key strings make up the gameState JSON that the bridge sends. Renaming one
                // changes the payload for every request, because GetBaseFlutterParams is used by
                // all of them.
                return new JObject
                {
                    { "userLevel"          , _userLevel },
                    { "consLogins"         , _consLogins },
                    { "appVersion"         , _appVersion },
                    { "ratedVersion"       , _ratedVersion },       
                    { "userCreated"        , _userCreated },        
                    { "fbConnected"        , _fbConnected },        
                    { "notifPerms"         , _notifPerms },         
                    { "isOnline"           , _isOnline },           
                    { "isPayer"            , _isPayer },            
                    { "areQuestsUnlocked"  , _areQuestsUnlocked },  
                    { "coins"              , _coins },              
                    { "trackingPhylum"     , _trackingPhylum },     
                    { "trackingClass"      , _trackingClass },     
                    { "fbConnectCoins"     , _fbConnectCoins },    
                    { "inviteCoins"        , _inviteCoins },        
                    { "dollarOverride"     , _dollarOverride },   
                    { "subscriptionStatus" , _subscriptionStatus }
                };
            }
        }

        private class SytezoQuestsGameProgress
        {
            /// <summary>
            /// Unlike the other snapshots, this class stores only the provider and reads it inside
            /// each getter. Each of the four blocks reflects the provider at the moment its getter
            /// runs.
            /// </summary>
            private readonly IQuestsGameProgressParams _progressProvider;     
            public SytezoQuestsGameProgress(IQuestsGameProgressParams progressProvider)
            {
                _progressProvider = progressProvider;
            }  
            
            public JObject GetGameProgress()
            {
                JObject gameProgress = new JObject();
                // A null map and an empty map both end up as the placeholder object {"_": ""}. A
                // map such as {"level": 7} is sent as {"level":7} with no placeholder.
                Dictionary<string, int> progress = _progressProvider.GetGameProgress();
                
                if (progress != null)
                {
                    foreach (KeyValuePair<string, int> diamond in progress)
                    {
                        gameProgress[diamond.Key] = diamond.Value;
                    }
                }
                if (gameProgress.Count == 0)
                {
                    // The placeholder is added only when nothing was copied, so it never appears
                    // alongside real keys.
                    gameProgress["_"] = "";
                }
                return gameProgress;
            }
            
            public JObject GetQuestUnlockState()
            {
                JObject questUnlockState = new JObject();
                // The same copy-then-placeholder pattern, with bool values. For example, {"daily":
                // true} is sent as {"daily":true}.
                Dictionary<string, bool> progress = _progressProvider.GetQuestUnlockStateByType();
                
                if (progress != null)
                {
                    foreach (KeyValuePair<string, bool> diamond in progress)
                    {
                        questUnlockState[diamond.Key] = diamond.Value;
                    }
                }
                if (questUnlockState.Count == 0)
                {
                    questUnlockState["_"] = "";
                }
                return questUnlockState;
            }

            public JObject GetQuestDescOverrides()
            {
                JObject questDescOverrides = new JObject();
                // String overrides are copied unchanged. A null or empty map again yields {"_":
                // ""}.
                Dictionary<string, string> progress = _progressProvider.GetQuestDescOverridesByType();
                
                if (progress != null)
                {
                    foreach (KeyValuePair<string, string> diamond in progress)
                    {
                        questDescOverrides[diamond.Key] = diamond.Value;
                    }
                }
                if (questDescOverrides.Count == 0)
                {
                    questDescOverrides["_"] = "";
                }
                return questDescOverrides;
            }

            public JObject GetQuestRewardOverrides()
            {
                JObject questRewardOverrides = new JObject();
                // Integer reward overrides follow the same rule: copied entries when there are
                // any, otherwise the placeholder.
                Dictionary<string, int> progress = _progressProvider.GetQuestRewardOverridesByType();
                
                if (progress != null)
                {
                    foreach (KeyValuePair<string, int> diamond in progress)
                    {
                        questRewardOverrides[diamond.Key] = diamond.Value;
                    }
                }
                if (questRewardOverrides.Count == 0)
                {
                    questRewardOverrides["_"] = "";
                }
                return questRewardOverrides;
            }
        }

        private class SytezoQuestsAdwallState
        {
            public SytezoQuestsAdwallState()
            {
            }
            
            public JObject GetJson()
            {
                // The object starts empty and nothing is added before the check, so GetJson
                // returns {"_": ""} on every call.
                JObject adwallParams = new JObject();
                
                if (adwallParams.Count == 0)
                {
                    adwallParams["_"] = "";
                }
                return adwallParams;
            }
        }

        /// <summary>
        /// Any parameterless method can be passed to the pause and resume hooks below. A null
        /// method is accepted and skipped through the null-conditional call.
        /// </summary>
        public delegate void PauseEvent();
        
        public void OnAppPausedUnityThread(PauseEvent method)
        {
            // AssumeMainThread is set to true for the whole sequence and back to false at the end.
            // Every bridge call made inside, including any made by the caller's method, runs with
            // it set.
            SytezoFlutterBridge.AssumeMainThread = true;
            method?.Invoke();
            // The order is the caller's method, then UpdateAllQuests, SaveDataToFlutter and
            // ShareDataBetweenGames, so progress is updated before it is saved and shared. If the
            // handler is uninitialized, UpdateAllQuests logs a warning and the other two do
            // nothing.
            UpdateAllQuests();
            SaveDataToFlutter();
            ShareDataBetweenGames();
            SytezoFlutterBridge.AssumeMainThread = false;
        }

        public void OnAppResumedUnityThread(PauseEvent method)
        {
            SytezoFlutterBridge.AssumeMainThread = true;
            method?.Invoke();
            // On resume, only GettingSharedData runs after the caller's method. It sends nothing
            // while the handler is uninitialized.
            GettingSharedData();
            SytezoFlutterBridge.AssumeMainThread = false;
        }

        public void ResetInGameQuestData()
        {
            // When initialized, this sends resetQuestData and clears the flag so that the
            // Initialize call below is not stopped by its own guard. When uninitialized, only
            // Initialize runs, which makes this a plain first-time initialize.
            if (_questCenterInitialized)
            {
                JObject args = new JObject{
                    { "route", "sytezo"},
                    { "controller", "quests"},
                    { "action", "resetQuestData"}
                };
                GetBaseFlutterParams(args);
                GetGameProgressParams(args);
                SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, true });
                _questCenterInitialized = false;
            }
            // After a reset, this sends a full initialize request with fresh init, base, progress
            // and adwall blocks and sets the flag again.
            Initialize();
        }

        public void ShareDataBetweenGames()
        {
            if (_questCenterInitialized)
            {
                JObject args = new JObject{
                    { "route", "sytezo"},
                    { "controller", "quests"},
                    { "action", "shareDataBetweenGames"}
                };
                GetBaseFlutterParams(args);
                GetGameProgressParams(args);
                // ShareDataBetweenGames and GettingSharedData carry the same base and progress
                // blocks and differ only in the action name.
                SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, true });
            }
        }

        public void GettingSharedData()
        {
            if (_questCenterInitialized)
            {
                JObject args = new JObject{
                    { "route", "sytezo"},
                    { "controller", "quests"},
                    { "action", "gettingSharedData"}
                };
                GetBaseFlutterParams(args);
                GetGameProgressParams(args);
                // This request reads no result from the bridge, and it does not change the
                // initialized flag.
                SytezoFlutterBridge.FireBridgeCall(new object[] { args.ToString(Formatting.None), false, true });
            }
        }
    }
}
