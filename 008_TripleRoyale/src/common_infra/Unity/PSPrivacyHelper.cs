/*
 * Keeps the player's privacy consent state in a singleton, saved as JSON in a local file, and
 * decides whether gameplay must be blocked until the current policy version is accepted or a data
 * deletion request is resolved. Initialize loads the file, subscribes to native callbacks and
 * app-pause events, and asks the server for the policy state; HandleResponse stores the version
 * and law from a response. Native bridge data goes through OnNativeCallback into OnDataLoaded,
 * which merges only the fields present, maps the deletion status onto ConsentType and saves, and
 * then fires either the cancelled-deletion or the raised-deletion delegates depending on
 * IsAccountLocked. Every change is written back through SaveToFile, whose keys LoadFromFile must
 * mirror. A small lock-guarded queue is defined alongside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common_infra.Unity
{
    public class PSPrivacyHelper
    {
        /// <summary>
        /// Lazily created singleton: the constructor is private, so Instance is the only way to
        /// reach it, and the getter takes no lock, so two threads touching it first at the same
        /// moment could each build an instance.
        /// </summary>
        private static PSPrivacyHelper _instance;

        public static PSPrivacyHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PSPrivacyHelper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Guards Initialize so the native callback, the connection registration, the pause handler
        /// and the handler arguments are added only once.
        /// </summary>
        private bool _isInitialized = false;
        private const string LAW_NONE = "";
        private const string LAW_UNKNOWN = "unknown";
        /// <summary>
        /// Name passed to PSUtil for both reading and writing the saved state, so LoadFromFile and
        /// SaveToFile always touch the same file.
        /// </summary>
        private const string FILE_NAME = ".privacy.dat";
        /// <summary>
        /// Days during which a deletion request can still be cancelled; DataDeletionTime adds this
        /// many days to the received time.
        /// </summary>
        private const int DELETION_CANCEL_DAYS_LIMIT = 7;

        /// <summary>
        /// Starts as LAW_UNKNOWN, which is not LAW_NONE, so until the file or the server says
        /// otherwise, acceptance counts as required outside the excluded countries.
        /// </summary>
        private string _applicablePrivacyLaw = LAW_UNKNOWN;
        /// <summary>
        /// Acceptance is current only when the accepted version equals the last checked version;
        /// these defaults differ, so a fresh install starts out unaccepted.
        /// </summary>
        private string _privacyVersionChecked = "1";
        private string _privacyPolicyAcceptedVersion = "0";
        private string _userTicketId = "";
        private string _refIdSha = "";
        private string _retrievalRequestId = "";
        private string _retrievalRequestStatus = "";
        private string _retrievalRequestSuccessTime = "";
        private string _firstRetrievalRequestAcceptTime = "";
        private string _retrievalRequestCreatedTime = "";
        private string _deletionRequestId = "";
        private string _deletionRequestSuccessTime = "";
        private string _deletionRequestReceivedTime = "";
        private string _chosenOptOutReason = "";
        private string _chosenDeleteReason = "";

        /// <summary>
        /// Starts as None (0); the ConsentStatus getter treats None as not loaded yet.
        /// </summary>
        private ConsentType _consentStatus;
        private int _retrievalRequestSuccessCount = 0;
        private bool _isRetrievalRequestPendingToBeSent = false;
        private bool _isDeletionRequestPendingToBeSent = false;
        private bool _userEmailChosen = false;
        private bool _userOptedOut = false;
        private bool _isOptInRewardToBeShown = false;
        private bool _hasUserReadTerms = false;
        private bool _isDeleteReasonChosen = false;
        private bool _currentConsentStatus = true;
        /// <summary>
        /// OnApplicationResumed adds PSUtil.SECOND_IN_HOUR to this value to limit status checks to
        /// one per hour.
        /// </summary>
        private long _lastStatusCheckTimestamp = 0;

        /// <summary>
        /// Multicast delegates: Initialize and the Register methods append handlers and nothing
        /// here removes them, so a handler registered twice runs twice.
        /// </summary>
        private System.Action _userAcceptedPrivacyPolicy;
        private System.Action _userCancelledDeletionRequest;
        private System.Action _userRaisedDeletionRequest;

        private PSPrivacyHelper()
        {
        }

        /// <summary>
        /// SaveToFile stores these values as integers, so reordering or inserting members changes
        /// how existing save files are read back.
        /// </summary>
        public enum ConsentType
        {
            None = 0,
            NotAsked,
            Accepted,
            Rejected,
            RequestedDelete,
            DeleteRequestCancelled,
            DataDeleted
        }

        public const string COUNTRY_US = "us";
        public const string COUNTRY_OTHER = "other";

        /// <summary>
        /// Reading loads the file when the field is still None, which happens on first access
        /// before Initialize or when a saved value failed to parse. The setter writes the file only
        /// when the value really changes.
        /// </summary>
        public ConsentType ConsentStatus
        {
            get
            {
                if (_consentStatus == ConsentType.None)
                {
                    LoadFromFile();
                }

                return _consentStatus;
            }
            private set
            {
                bool changed = (_consentStatus != value);
                _consentStatus = value;
                if (changed)
                {
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// An empty or unparsable received time leaves timestamp at 0, so the result is only seven
        /// days' worth; a received time of 1000 gives 1000 plus 7 times PSUtil.DAY_IN_SECONDS.
        /// </summary>
        public long DataDeletionTime
        {
            get
            {
                long.TryParse(_deletionRequestReceivedTime, out var timestamp);

                return timestamp + (DELETION_CANCEL_DAYS_LIMIT * PSUtil.DAY_IN_SECONDS);
            }
        }

        public void RegisterForUserAcceptedPrivacyPolicy(System.Action action)
        {
            _userAcceptedPrivacyPolicy += action;
        }

        /// <summary>
        /// Records acceptance of the version last reported by the server, marks consent Accepted,
        /// saves and then notifies listeners; IsCurrentPrivacyAccepted holds from then on until
        /// HandleResponse stores a different version.
        /// </summary>
        public void RaiseUserAcceptedPrivacyPolicy()
        {
            // Both are set before the file is written, so the accepted version is always saved.
            _privacyPolicyAcceptedVersion = _privacyVersionChecked;
            _consentStatus = ConsentType.Accepted;
            SaveToFile();

            _userAcceptedPrivacyPolicy?.Invoke();
        }

        public void RegisterForUserCancelledDeletionRequest(System.Action action)
        {
            _userCancelledDeletionRequest += action;
        }

        public void RegisterForUserRaisedDeletionRequest(System.Action action)
        {
            _userRaisedDeletionRequest += action;
        }

        /// <summary>
        /// Only the first call does anything; later calls and their handler arguments are ignored,
        /// so listeners added after that must use the Register methods.
        /// </summary>
        public void Initialize(System.Action userAcceptedPrivacyPolicy = null, System.Action userRaisedDeletionRequest = null, System.Action userCancelledDeletionRequest = null)
        {
            if (!_isInitialized)
            {
                _isInitialized = true;
                // Loading has to come first: CheckAndRequestForPrivacyStatus below reads the saved
                // law to decide whether to contact the server.
                LoadFromFile();

                NativeCallbackHandler.RegisterForNativeCallback("SendDataToCCPAv3", OnNativeCallback);

                if (userAcceptedPrivacyPolicy != null)
                {
                    _userAcceptedPrivacyPolicy += userAcceptedPrivacyPolicy;
                }

                if (userRaisedDeletionRequest != null)
                {
                    _userRaisedDeletionRequest += userRaisedDeletionRequest;
                }

                if (userCancelledDeletionRequest != null)
                {
                    _userCancelledDeletionRequest += userCancelledDeletionRequest;
                }

                // The privacy route is registered with the connection layer before the request
                // below is sent on it.
                ConnectionWrapper.Conn.RegisterConnection("ip", "privacy", UserWrapper.Instance);
                CheckAndRequestForPrivacyStatus();

                // The pause handler runs the native status check when the app resumes.
                Core.GameEvents.RegisterForApplicationPause(OnApplicationResumed);
            }
        }

        /// <summary>
        /// Asks the native module to refresh the data request status, and does nothing while the
        /// user has no sync id.
        /// </summary>
        private void PerformStatusCheck()
        {
            if (string.IsNullOrEmpty(UserWrapper.Instance.SyncId))
            {
                return;
            }

            JSONObject toJS = new JSONObject();
            toJS.AddField("route", "data_privacy");
            toJS.AddField("action", "updateDataRequestStatus");

            NativeCallbackHandler.FireBridgeCall("in.obsario.common.flutter.FlutterBridge", "sendDataToFlutterModule", true, toJS.Print(false), false);
        }

        public static void TriggerDataDeletionRequest()
        {
        }

        /// <summary>
        /// Sends the cancel-deletion action on the same bridge route as PerformStatusCheck; no
        /// local state changes here.
        /// </summary>
        public static void TriggerCancelDeletion()
        {
            JSONObject toJS = new JSONObject();
            toJS.AddField("route", "data_privacy");
            toJS.AddField("action", "sendCancelDeletionRequest");

            NativeCallbackHandler.FireBridgeCall("in.obsario.common.flutter.FlutterBridge", "sendDataToFlutterModule", true, toJS.Print(false), false);
        }

        /// <summary>
        /// Expects a JSON object whose data field holds the privacy fields; those fields are merged
        /// first, then the resulting lock state is reported to listeners.
        /// </summary>
        public void OnNativeCallback(string data)
        {
            Debug.Log("CCPA:V3 pdata: " + data);
            var js = new JSONObject(data);
            var privacyData = js.GetField("data");
            OnDataLoaded(privacyData.ToString());
            CheckForChangeInConsentStatus();
        }

        /// <summary>
        /// Runs on every native update, not only when something changed: an unlocked account fires
        /// the cancelled-deletion delegate, anything else fires the raised-deletion one. Since None
        /// and NotAsked also count as locked, an update for a user who never accepted fires the
        /// raised-deletion delegate.
        /// </summary>
        void CheckForChangeInConsentStatus()
        {
            if (!IsAccountLocked())
            {
                _userCancelledDeletionRequest?.Invoke();
            }
            else
            {
                _userRaisedDeletionRequest?.Invoke();
            }
        }

        /// <summary>
        /// Set in OnDataLoaded when the retrieval request status switches to success; nothing in
        /// this class resets it.
        /// </summary>
        public static bool ShowJewelNotifForHelpCenter = false;

        /// <summary>
        /// Merges a partial update: only keys that are present overwrite fields, and absent keys
        /// keep their current values. Empty data changes nothing and skips the save.
        /// </summary>
        private void OnDataLoaded(string data)
        {
            // The old status is kept before it is overwritten so that only a change to success
            // sets the flag; a repeated success leaves it alone.
            string requestStatus = _retrievalRequestStatus;

            Debug.Log("Native callback: " + data);
            if (!string.IsNullOrEmpty(data))
            {
                var js = new JSONObject(data);

                if (js.HasField("userTicketId"))
                    _userTicketId = js.GetField("userTicketId").str;
                if (js.HasField("refIdSha"))
                    _refIdSha = js.GetField("refIdSha").str;
                if (js.HasField("retrievalRequestId"))
                    _retrievalRequestId = js.GetField("retrievalRequestId").str;
                if (js.HasField("retrievalRequestStatus"))
                {
                    _retrievalRequestStatus = js.GetField("retrievalRequestStatus").str;
                    if (requestStatus != _retrievalRequestStatus && _retrievalRequestStatus == "success")
                        ShowJewelNotifForHelpCenter = true;
                }
                if (js.HasField("retrievalRequestSuccessTime"))
                    _retrievalRequestSuccessTime = js.GetField("retrievalRequestSuccessTime").str;
                if (js.HasField("retrievalRequestSuccessCount"))
                    int.TryParse(js.GetField("retrievalRequestSuccessCount").str, out _retrievalRequestSuccessCount);
                if (js.HasField("firstRetrievalRequestAcceptTime"))
                    _firstRetrievalRequestAcceptTime = js.GetField("firstRetrievalRequestAcceptTime").str;
                if (js.HasField("isRetrievalRequestPendingToBeSent"))
                    bool.TryParse(js.GetField("isRetrievalRequestPendingToBeSent").str, out _isRetrievalRequestPendingToBeSent);
                if (js.HasField("retrievalRequestCreatedTime"))
                    _retrievalRequestCreatedTime = js.GetField("retrievalRequestCreatedTime").str;

                if (js.HasField("deletionRequestId"))
                    _deletionRequestId = js.GetField("deletionRequestId").str;
                if (js.HasField("deletionRequestStatus"))
                {
                    string deletionRequestStatus = js.GetField("deletionRequestStatus").str;
                    // Maps the deletion status onto consent: requested and processing both become
                    // RequestedDelete, which blocks gameplay, and any other value leaves consent
                    // unchanged. The field is set directly, so the SaveToFile call at the end is
                    // what saves it.
                    switch (deletionRequestStatus)
                    {
                        case "requested":
                            _consentStatus = ConsentType.RequestedDelete;
                            break;
                        case "processing":
                            _consentStatus = ConsentType.RequestedDelete;
                            break;
                        case "success":
                            _consentStatus = ConsentType.DataDeleted;
                            break;
                        case "user-cancelled":
                            _consentStatus = ConsentType.DeleteRequestCancelled;
                            break;
                    }
                }

                if (js.HasField("deletionRequestSuccessTime"))
                    _deletionRequestSuccessTime = js.GetField("deletionRequestSuccessTime").str;
                if (js.HasField("deletionRequestReceivedTime"))
                    _deletionRequestReceivedTime = js.GetField("deletionRequestReceivedTime").str;
                if (js.HasField("isDeletionRequestPendingToBeSent"))
                    bool.TryParse(js.GetField("isDeletionRequestPendingToBeSent").str, out _isDeletionRequestPendingToBeSent);

                if (js.HasField("userEmailChosen"))
                    bool.TryParse(js.GetField("userEmailChosen").str, out _userEmailChosen);
                if (js.HasField("userOptedOut"))
                    bool.TryParse(js.GetField("userOptedOut").str, out _userOptedOut);
                if (js.HasField("chosenOptOutReason"))
                    _chosenOptOutReason = js.GetField("chosenOptOutReason").str;

                if (js.HasField("isOptInRewardToBeShown"))
                    bool.TryParse(js.GetField("isOptInRewardToBeShown").str, out _isOptInRewardToBeShown);

                if (js.HasField("hasUserReadTerms"))
                    bool.TryParse(js.GetField("hasUserReadTerms").str, out _hasUserReadTerms);
                if (js.HasField("chosenDeleteReason"))
                    _chosenDeleteReason = js.GetField("chosenDeleteReason").str;
                if (js.HasField("isDeleteReasonChosen"))
                    bool.TryParse(js.GetField("isDeleteReasonChosen").str, out _isDeleteReasonChosen);

                if (js.HasField("currentConsentStatus"))
                    bool.TryParse(js.GetField("currentConsentStatus").str, out _currentConsentStatus);

                SaveToFile();
            }
        }

        /// <summary>
        /// Restores the state SaveToFile wrote; the key names, including the short pvc, apl and
        /// ppav, must match on both sides.
        /// </summary>
        private void LoadFromFile()
        {
            string saveData = PSUtil.LoadTextFromFile(FILE_NAME);
            if (!string.IsNullOrEmpty(saveData))
            {
                var js = new JSONObject(saveData);
                // A consent value that does not parse gives 0, which is None, so the ConsentStatus
                // getter will try loading again on its next read.
                int.TryParse(js.GetField("consentStatus").str, out int enumValue);
                _consentStatus = (ConsentType)enumValue;
                _privacyVersionChecked = js.GetField("pvc").str;
                _applicablePrivacyLaw = js.GetField("apl").str;
                _privacyPolicyAcceptedVersion = js.GetField("ppav").str;
                _userTicketId = js.GetField("userTicketId").str;
                _refIdSha = js.GetField("refIdSha").str;
                _retrievalRequestId = js.GetField("retrievalRequestId").str;
                _retrievalRequestStatus = js.GetField("retrievalRequestStatus").str;
                _retrievalRequestSuccessTime = js.GetField("retrievalRequestSuccessTime").str;
                int.TryParse(js.GetField("retrievalRequestSuccessCount").str, out _retrievalRequestSuccessCount);
                _firstRetrievalRequestAcceptTime = js.GetField("firstRetrievalRequestAcceptTime").str;
                bool.TryParse(js.GetField("isRetrievalRequestPendingToBeSent").str, out _isRetrievalRequestPendingToBeSent);
                _retrievalRequestCreatedTime = js.GetField("retrievalRequestCreatedTime").str;

                _deletionRequestId = js.GetField("deletionRequestId").str;
                _deletionRequestSuccessTime = js.GetField("deletionRequestSuccessTime").str;
                _deletionRequestReceivedTime = js.GetField("deletionRequestReceivedTime").str;
                bool.TryParse(js.GetField("isDeletionRequestPendingToBeSent").str, out _isDeletionRequestPendingToBeSent);

                bool.TryParse(js.GetField("userEmailChosen").str, out _userEmailChosen);
                bool.TryParse(js.GetField("userOptedOut").str, out _userOptedOut);
                _chosenOptOutReason = js.GetField("chosenOptOutReason").str;

                bool.TryParse(js.GetField("isOptInRewardToBeShown").str, out _isOptInRewardToBeShown);

                bool.TryParse(js.GetField("hasUserReadTerms").str, out _hasUserReadTerms);
                _chosenDeleteReason = js.GetField("chosenDeleteReason").str;
                bool.TryParse(js.GetField("isDeleteReasonChosen").str, out _isDeleteReasonChosen);

                bool.TryParse(js.GetField("currentConsentStatus").str, out _currentConsentStatus);
            }
            else
            {
                // With no saved data, consent starts as NotAsked and a file is written at once, so
                // later loads take the branch above.
                _consentStatus = ConsentType.NotAsked;
                SaveToFile();
            }
        }

        /// <summary>
        /// Writes the whole state each time, with every value as a string: the enum as its integer
        /// and booleans as True or False, which bool.TryParse in LoadFromFile reads back.
        /// </summary>
        private void SaveToFile()
        {
            var js = new JSONObject();
            js.AddField("consentStatus", ((int)_consentStatus).ToString());
            js.AddField("pvc", _privacyVersionChecked);
            js.AddField("apl", _applicablePrivacyLaw);
            js.AddField("ppav", _privacyPolicyAcceptedVersion);
            js.AddField("userTicketId", _userTicketId);
            js.AddField("refIdSha", _refIdSha);
            js.AddField("retrievalRequestId", _retrievalRequestId);
            js.AddField("retrievalRequestStatus", _retrievalRequestStatus);
            js.AddField("retrievalRequestSuccessTime", _retrievalRequestSuccessTime);
            js.AddField("retrievalRequestSuccessCount", _retrievalRequestSuccessCount.ToString());
            js.AddField("firstRetrievalRequestAcceptTime", _firstRetrievalRequestAcceptTime);
            js.AddField("isRetrievalRequestPendingToBeSent", _isRetrievalRequestPendingToBeSent.ToString());
            js.AddField("retrievalRequestCreatedTime", _retrievalRequestCreatedTime);

            js.AddField("deletionRequestId", _deletionRequestId);
            js.AddField("deletionRequestSuccessTime", _deletionRequestSuccessTime);
            js.AddField("deletionRequestReceivedTime", _deletionRequestReceivedTime);
            js.AddField("isDeletionRequestPendingToBeSent", _isDeletionRequestPendingToBeSent.ToString());

            js.AddField("userEmailChosen", _userEmailChosen.ToString());
            js.AddField("userOptedOut", _userOptedOut.ToString());
            js.AddField("chosenOptOutReason", _chosenOptOutReason);

            js.AddField("isOptInRewardToBeShown", _isOptInRewardToBeShown.ToString());

            js.AddField("hasUserReadTerms", _hasUserReadTerms.ToString());
            js.AddField("chosenDeleteReason", _chosenDeleteReason);
            js.AddField("isDeleteReasonChosen", _isDeleteReasonChosen.ToString());

            js.AddField("currentConsentStatus", _currentConsentStatus.ToString());

            PSUtil.WriteTextToFile(FILE_NAME, js.Print(false));
        }

        /// <summary>
        /// A demo country from PSUtil overrides the real one unless it is empty or a lone null
        /// character; when both are empty the result is COUNTRY_OTHER, which is not excluded, so
        /// acceptance stays required.
        /// </summary>
        private string GetCountry()
        {
            string country = PSUtil.GetCountry();

            string demoCountry = PSUtil.GetDemoCountry();
            Debug.Log("Country passed ahead: " + demoCountry);
            if (!string.IsNullOrEmpty(demoCountry) && demoCountry != "\0")
            {
                country = demoCountry;
            }

            if (string.IsNullOrEmpty(country))
            {
                country = COUNTRY_OTHER;
            }

            return country;
        }

        /// <summary>
        /// List.Contains matches exactly and is case-sensitive, so only these lowercase two-letter
        /// values are excluded.
        /// </summary>
        private static readonly List<string> ExcludedCountryList = new List<string>() {"ng", "au", "in", "ca", "nz"};

        /// <summary>
        /// Returns false when the law is LAW_NONE or the country is excluded; a law still at
        /// LAW_UNKNOWN counts as required. For example, an unknown law with country us gives true,
        /// and with country in gives false.
        /// </summary>
        private bool IsPrivacyAcceptanceRequired()
        {
            if (_applicablePrivacyLaw == LAW_NONE)
            {
                return false;
            }

            string country = GetCountry();
            if (ExcludedCountryList.Contains(country))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the field rather than ConsentStatus, so it never triggers a file load; None,
        /// NotAsked, Rejected, RequestedDelete and DataDeleted all count as locked.
        /// </summary>
        public bool IsAccountLocked()
        {
            return (_consentStatus != ConsentType.Accepted) && (_consentStatus != ConsentType.DeleteRequestCancelled);
        }

        public bool IsDataDeletionRequested()
        {
            return _consentStatus == ConsentType.RequestedDelete;
        }

        /// <summary>
        /// Contacts the server only when acceptance may be needed; the request body is an empty
        /// JSON object.
        /// </summary>
        private void CheckAndRequestForPrivacyStatus()
        {
            if (!IsPrivacyAcceptanceRequired())
            {
                return;
            }

            JSONObject toJS = new JSONObject();
            ConnectionWrapper.Conn.SendRequest("https://prod.game-backend.example/login/rest", "privacy", "ip", toJS, true, false);
        }

        /// <summary>
        /// Stores the server's policy version from v and its law from p. A law equal to LAW_NONE
        /// marks consent Accepted; any other law leaves consent as it is, so in a country that is
        /// not excluded, a version that differs from the accepted one makes BlockGameplay return
        /// true until the user accepts again.
        /// </summary>
        public void HandleResponse(JSONObject data)
        {
            _privacyVersionChecked = data.GetField("v").str;
            _applicablePrivacyLaw = data.GetField("p").str;

            if (_applicablePrivacyLaw == LAW_NONE) // No acceptance required
            {
                _consentStatus = ConsentType.Accepted;
            }

            SaveToFile();
        }

        private void OnApplicationResumed(bool pause)
        {
            // A false pause flag means a resume; the check runs only then, and only once the
            // stored timestamp plus PSUtil.SECOND_IN_HOUR lies before the current time.
            if (!pause && (_lastStatusCheckTimestamp + PSUtil.SECOND_IN_HOUR) < PSUtil.GetCurrentTimestamp()) // Only checking hourly.
            {
                PerformStatusCheck();
            }
        }

        /// <summary>
        /// Needs an unlocked account and matching versions; for example, accepted version 1 with
        /// checked version 2 gives false even when consent is Accepted.
        /// </summary>
        private bool IsCurrentPrivacyAccepted()
        {
            bool isCurrentPolicySigned = (!IsAccountLocked() && _privacyVersionChecked == _privacyPolicyAcceptedVersion);
            return isCurrentPolicySigned;
        }

        /// <summary>
        /// Blocks when acceptance applies and the current version is not accepted, or when a
        /// deletion is requested; the deletion case blocks even in excluded countries or under
        /// LAW_NONE.
        /// </summary>
        public bool BlockGameplay()
        {
            if (IsPrivacyAcceptanceRequired() && !IsCurrentPrivacyAccepted())
            {
                return true;
            }

            if (IsDataDeletionRequested())
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Wraps Queue&lt;T&gt; so that each operation holds the same private lock; a Count check
    /// followed by Dequeue takes the lock twice, so another thread can empty the queue in between.
    /// </summary>
    public class ThreadsafeQueue<T>
    {
        private Queue<T> queue;

        private object queueLock = new object();

        public ThreadsafeQueue() // Default capacity constructor
        {
            queue = new Queue<T>();
        }

        public ThreadsafeQueue(int capacity) // Initial capacity of queue constructor
        {
            queue = new Queue<T>(capacity);
        }

        public void Enqueue(T item)
        {
            lock (queueLock)
            {
                queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty queue, as Queue&lt;T&gt; does.
        /// </summary>
        public T Dequeue()
        {
            lock (queueLock)
            {
                return queue.Dequeue();
            }
        }

        public bool Contains(T item)
        {
            lock (queueLock)
            {
                return queue.Contains(item);
            }
        }

        public int Count
        {
            get
            {
                lock (queueLock)
                {
                    return queue.Count;
                }
            }
        }

        public void Clear()
        {
            lock (queueLock)
            {
                queue.Clear();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (queueLock)
            {
                return queue.GetEnumerator();
            }
        }
    }
}
