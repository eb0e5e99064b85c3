/*
 * Carries quest messages between Unity and a native Android layer that talks to Flutter.
 * CreateInstance must run first: it builds a persistent GameObject and stores the IQuestsCallbacks
 * provider that every forwarding Handle method needs. Incoming messages arrive as strings to the
 * public Handle methods. These decode percent-escaped JSON, pull out fields (some of them JSON
 * text nested inside a string), and forward typed data to the provider. Outgoing calls go through
 * FireBridgeCall, which either calls one static Java method directly or routes through
 * NativeCallbackHandler, chosen by the static AssumeMainThread flag.
 */
using System;
using System.Collections.Generic;
using common_infra.Unity.Sytezo.DataModels;
using common_infra.Unity.Sytezo.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace common_infra.Unity.Sytezo
{
    // Unity <-> Native Android
    public class SytezoFlutterBridge : MonoBehaviour
    {
        /// <summary>
        /// Fully qualified Java class name resolved by AndroidJavaClass; with the method name below
        /// it forms the single outbound call target.
        /// </summary>
        private const string FLUTTER_BRIDGE_CLASS_ANDROID = "in.obsario.common.flutter.FlutterBridge";
        private const string FLUTTER_BRIDGE_METHOD_ANDROID = "sendDataToFlutterModule";

        /// <summary>
        /// Assigned only in CreateInstance, and dereferenced by every Handle method that forwards
        /// data.
        /// </summary>
        private IQuestsCallbacks _callbackProvider;
        /// <summary>
        /// Static and shared by all callers of FireBridgeCall; it picks between a direct JNI call
        /// and routing through NativeCallbackHandler.
        /// </summary>
        private static bool _assumeMainThread;

        public static bool AssumeMainThread
        {
            get => _assumeMainThread;
            set => _assumeMainThread = value;
        }

        /// <summary>
        /// Holds the component from the latest CreateInstance call; a second call points it at a
        /// new GameObject, and the earlier one also survives scene loads.
        /// </summary>
        public static SytezoFlutterBridge Instance { get; private set; }

        public static void CreateInstance(IQuestsCallbacks callbackProvider)
        {
            var bridgeGo = new GameObject("SytezoFlutterBridge");
            Instance = bridgeGo.AddComponent<SytezoFlutterBridge>();
            Instance._callbackProvider = callbackProvider;
            // Keeps the bridge and its handlers alive across scene changes.
            DontDestroyOnLoad(bridgeGo);
        }

        // Unity -> Flutter
        public static void FireBridgeCall(params object[] args)
        {
            // When true, the Java static method is invoked right here on the calling thread, and
            // the using block disposes the class handle after the single call.
            if (_assumeMainThread)
            {
                using (AndroidJavaClass flutterBridgeClass = new AndroidJavaClass(FLUTTER_BRIDGE_CLASS_ANDROID))
                {
                    flutterBridgeClass.CallStatic(FLUTTER_BRIDGE_METHOD_ANDROID, args);
                }
            }
            else
            {
                // Otherwise the same class, method and args are handed to NativeCallbackHandler
                // along with a true flag whose meaning is decided there.
                NativeCallbackHandler.FireBridgeCall(
                    FLUTTER_BRIDGE_CLASS_ANDROID,
                    FLUTTER_BRIDGE_METHOD_ANDROID,
                    true,
                    args
                );
            }
        }

        // Flutter -> Unity
        JObject DecodeMessage(string data)
        {
            // The payload is percent-encoded JSON, so it is unescaped before parsing; for example
            // "%7B%22msg%22%3A%22hi%22%7D" becomes {"msg":"hi"}. Any failure is logged and an
            // empty JObject is returned, so callers never receive null and their key lookups
            // simply miss.
            try
            {
                return JObject.Parse(Uri.UnescapeDataString(data));
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: DecodeMessage exception in decoding {data} ex: {e.Message}");
            }

            return new JObject();
        }

        /// <summary>
        /// A missing key logs and yields 0, which callers cannot tell apart from a real 0. A value
        /// that cannot convert to int throws out of this method.
        /// </summary>
        private int GetSafeIntFromJson(JObject jObj, string key)
        {
            if (jObj != null && jObj.ContainsKey(key) && jObj[key] != null)
            {
                return jObj.GetValue(key).ToObject<int>();
            }

            Debug.LogError($"SytezoFlutterBridge: GetSafeIntFromJson parsing for {key} failed in {jObj}");
            return 0;
        }

        /// <summary>
        /// JToken.ToString returns a string value's raw text without quotes, which lets fields
        /// holding nested JSON text be parsed again. A missing key logs and yields "".
        /// </summary>
        private string GetSafeStringFromJson(JObject jObj, string key)
        {
            if (jObj != null && jObj.ContainsKey(key) && jObj[key] != null)
            {
                return jObj.GetValue(key).ToString();
            }

            Debug.LogError($"SytezoFlutterBridge: GetSafeStringFromJson parsing for {key} failed in {jObj}");
            return "";
        }

        /// <summary>
        /// condensedQuestsViewData is JSON text inside a JSON field, so it is decoded twice. A
        /// missing field, an empty string or an empty list ends without any callback.
        /// </summary>
        public void HandleUpdateQuestViewList(string data)
        {
            JObject jsonData = DecodeMessage(data);
            try
            {
                // Extract condensedQuestsViewData string from JSON
                string condensedQuestsViewData = GetSafeStringFromJson(jsonData, "condensedQuestsViewData");
                if (!string.IsNullOrEmpty(condensedQuestsViewData))
                {
                    // Deserialize the inner JSON string to List<QuestViewData>
                    var viewDataList =
                        JsonConvert.DeserializeObject<List<QuestViewData>>(condensedQuestsViewData);
                    if (viewDataList != null && viewDataList.Count > 0)
                    {
                        var questViewData = viewDataList;
                        if (questViewData != null)
                        {
                            _callbackProvider.UpdateQuestViewList(questViewData);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: HandleUpdateQuestViewList exception: {e.Message}");
            }
        }

        public void HandleAddCash(string data)
        {
            var jsonData = DecodeMessage(data);
            var cashReward = GetSafeIntFromJson(jsonData, "cashReward");
            var questId = GetSafeStringFromJson(jsonData, key: "questId");
            // Only positive rewards are forwarded, so a missing, zero or negative cashReward is
            // dropped. questId may be "" if absent.
            if (cashReward > 0)
            {
                _callbackProvider.AddCash(cashReward, questId);
            }
        }

        public void HandleResetDailyQuests(string data)
        {
            // The payload is ignored; the message itself is the signal.
            _callbackProvider.ResetDailyQuests();
        }

        /// <summary>
        /// The counts are read outside the try, so a non-numeric count throws from here instead of
        /// being logged. Each missing id array becomes an empty list; for example
        /// {"completedQuests":2,"completedQuestIds":["a","b"]} yields active 0 and empty active and
        /// claimed id lists.
        /// </summary>
        public void HandleUpdateQuestCounts(string data)
        {
            JObject jsonData = DecodeMessage(data);
            var completedCount = GetSafeIntFromJson(jsonData, "completedQuests");
            var activeCount = GetSafeIntFromJson(jsonData, "activeQuests");
            var claimedCount = GetSafeIntFromJson(jsonData, "claimedQuests");
            try
            {
                // Extract completedQuestIds array from JSON
                List<string> completedQuestIds = new List<string>();
                if (jsonData != null && jsonData.ContainsKey("completedQuestIds") && jsonData["completedQuestIds"] != null)
                {
                    // GetValue(...).ToString() reproduces the array as JSON text, or gives the raw
                    // text if the field is a string holding a JSON array; either form deserializes
                    // into the list.
                    completedQuestIds = JsonConvert.DeserializeObject<List<string>>(jsonData.GetValue("completedQuestIds").ToString());
                }
                List<string> activeQuestIds = new List<string>();
                if (jsonData != null && jsonData.ContainsKey("activeQuestIds") && jsonData["activeQuestIds"] != null)
                {
                    activeQuestIds = JsonConvert.DeserializeObject<List<string>>(jsonData.GetValue("activeQuestIds").ToString());
                }
                List<string> claimedQuestIds = new List<string>();
                if (jsonData != null && jsonData.ContainsKey("claimedQuestIds") && jsonData["claimedQuestIds"] != null)
                {
                    claimedQuestIds = JsonConvert.DeserializeObject<List<string>>(jsonData.GetValue("claimedQuestIds").ToString());
                }
                
                var questStatusCount = new QuestStatusCountsData
                {
                    completed = completedCount,
                    active = activeCount,
                    claimed = claimedCount,
                    completedIds = completedQuestIds,
                    activeIds = activeQuestIds,
                    claimedIds = claimedQuestIds
                };
                _callbackProvider.UpdateQuestCounts(questStatusCount);
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: HandleUpdateQuestCounts exception: {e.Message}");
            }
        }

        public void HandleUpdateNewTag(string data)
        {
            _callbackProvider.UpdateNewTag();
        }

        public void HandleNotifyQuestComplete(string data)
        {
            JObject jsonData = DecodeMessage(data);
            try
            {
                // The whole decoded object is re-serialized and bound onto QuestUpdateData, so its
                // keys must match that type's members under Json.NET's matching.
                var questUpdateData = JsonConvert.DeserializeObject<QuestUpdateData>(jsonData.ToString());
                if (questUpdateData != null)
                {
                    _callbackProvider.NotifyQuestComplete(questUpdateData);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: HandleNotifyQuestComplete exception: {e.Message}");
            }
        }

        public void HandleNotifyQuestMilestone(string data)
        {
            JObject jsonData = DecodeMessage(data);
            try
            {
                // Same decoding as HandleNotifyQuestComplete, but it forwards to the milestone
                // callback.
                var questUpdateData = JsonConvert.DeserializeObject<QuestUpdateData>(jsonData.ToString());
                if (questUpdateData != null)
                {
                    _callbackProvider.NotifyQuestMilestone(questUpdateData);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: HandleNotifyQuestMilestone exception: {e.Message}");
            }
        }

        public void HandleNotifyQuestClaim(string data)
        {
            var jsonData = DecodeMessage(data);
            // The field holds JSON text, and the key is spelled exactly as the sender writes it. A
            // missing field gives "", which skips the whole handler silently.
            var originPrefs = GetSafeStringFromJson(jsonData, "deleteQuestComepleteToaster");
            if (originPrefs != "")
            {
                try
                {
                    // Parse the deleteQuestComepleteToasterString into JObject
                    JObject deleteToasterJson = JObject.Parse(originPrefs);
                    // Extract questId from the parsed JSON
                    var questId = GetSafeStringFromJson(deleteToasterJson, "questId");
                    // questId is "" if the inner JSON lacks it, and it is still forwarded.
                    _callbackProvider.NotifyQuestClaim(questId);
                }
                catch (Exception e)
                {
                    Debug.LogError($"SytezoFlutterBridge: HandleNotifyQuestClaim exception: {e.Message}");
                }
            }
        }

        public void HandleUpdateQuestClaim(string data)
        {
            JObject jsonData = DecodeMessage(data);
            try
            {
                // Extract updatedQuests string from JSON
                var updatedQuestsJson = GetSafeStringFromJson(jsonData, "updatedQuests");

                // Unlike HandleUpdateQuestViewList there is no count check here, so "[]" still
                // reaches UpdateQuestClaim as an empty list.
                if (!string.IsNullOrEmpty(updatedQuestsJson))
                {
                    // Deserialize the inner JSON string to List<QuestViewData>
                    var updatedQuests = JsonConvert.DeserializeObject<List<QuestViewData>>(updatedQuestsJson);
                    if (updatedQuests != null)
                    {
                        _callbackProvider.UpdateQuestClaim(updatedQuests);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SytezoFlutterBridge: HandleUpdateQuestClaim exception: {e.Message}");
            }
        }

        public void HandleToastMessage(string data)
        {
            var jsonData = DecodeMessage(data);
            // A missing msg is logged and still forwarded as "".
            _callbackProvider.ToastMessage(GetSafeStringFromJson(jsonData, "msg"));
        }

        public void HandleNotifyLoadComplete(string data)
        {
            // The payload is ignored.
            _callbackProvider.NotifyLoadComplete();
        }
    }

    /// <summary>
    /// Builds a two-key JSON object with a callback name and an exit flag that defaults to false.
    /// </summary>
    public class SytezoQuestCallback
    {
        private readonly bool _exit;
        private readonly string _callback;

        public SytezoQuestCallback(string callback, bool exit = false)
        {
            _callback = callback;
            _exit = exit;
        }

        public JObject GetJson()
        {
            // For example, new SytezoQuestCallback("onDone").GetJson() gives
            // {"callback":"onDone","exit":false}, with exit kept as a JSON boolean.
            return new JObject
            {
                { "callback", _callback },
                { "exit", _exit }
            };
        }
    }
}
