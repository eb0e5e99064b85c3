/*
 * Routes calls from C# to Android Java classes, and routes JSON messages from native code back to
 * registered C# handlers. FireBridgeCall and FireBridgeCallWithReturnType put a request in a
 * concurrent queue and pass FireBridgeCallOnMainThread to PSThreadDispatcher.RunOnMainThread. Each
 * run of that method dequeues one request and performs it through AndroidJavaCall or
 * AndroidJavaCallWithReturnType. Incoming data reaches HandleBridgeCall, which picks the delegate
 * registered under the JSON "handle" field. All static members go through the instance set in
 * Awake, so Awake must run before any of them is used.
 */
using commonInfra.Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace common_infra.Unity
{
    public class NativeCallbackHandler : MonoBehaviour
    {
        public delegate void NativeCallback(string data);

        private static NativeCallbackHandler _instance;

        /// <summary>
        /// Maps a handle name to a multicast delegate; an entry can hold null after its last
        /// handler is removed.
        /// </summary>
        private Dictionary<string, NativeCallback> _callbackMap;

        /// <summary>
        /// Concurrent so requests can be enqueued from any thread while the main thread dequeues
        /// them.
        /// </summary>
        private ConcurrentQueue<NativeCallbackData> _bridgeCallRequests;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            _instance = this;
            _callbackMap = new Dictionary<string, NativeCallback>();
            _bridgeCallRequests = new ConcurrentQueue<NativeCallbackData>();
            // Runs once with an empty queue; the failed dequeue yields a default struct with a
            // null className, so it returns without a call.
            FireBridgeCallOnMainThread();
        }

        public static void FireBridgeCallWithReturnType(string className, string methodName, bool isStatic, dynamic valueType, Action<object> methodCallback, params object[] args)
        {
            _instance._bridgeCallRequests.Enqueue(new NativeCallbackData(className, methodName, isStatic, valueType, methodCallback, args));
            // One main-thread run is scheduled per enqueued request, so each run takes one request
            // in FIFO order.
            PSThreadDispatcher.RunOnMainThread(_instance.FireBridgeCallOnMainThread);
        }

        public static void FireBridgeCall(string className, string methodName, bool isStatic, params object[] args)
        {
            _instance._bridgeCallRequests.Enqueue(new NativeCallbackData(className, methodName, isStatic, null, null, args));
            PSThreadDispatcher.RunOnMainThread(_instance.FireBridgeCallOnMainThread);
        }

        private void FireBridgeCallOnMainThread()
        {
            object response = null;
            _instance._bridgeCallRequests.TryDequeue(out var data);
            if (string.IsNullOrEmpty(data.className))
            {
                return;
            }
            // A request with neither a callback nor a default value is a void call. Otherwise the
            // dynamic defaultValue makes the generic type resolve at run time from its runtime
            // type, e.g. a long default calls CallStatic<long>.
            if (data.callback == null && data.defaultValue == null)
            {
                AndroidJavaCall(data.methodName, data.className, data.isStatic, data.args);
            }
            else
            {
                response = AndroidJavaCallWithReturnType(data.methodName, data.defaultValue, data.className, data.isStatic, data.args);
                data.callback?.Invoke(response);
            }
        }

        public void HandleBridgeCall(string data)
        {
            // The payload must be a JSON object, since JObject.Parse throws on other text; the
            // whole raw string, not just the handle, is passed to the handlers.
            string handle = JObject.Parse(data)["handle"]?.ToObject<string>();
            // Missing or unregistered handles are ignored.
            if (!string.IsNullOrEmpty(handle) && _instance._callbackMap.ContainsKey(handle))
            {
                _instance._callbackMap[handle]?.Invoke(data);
            }
        }

        public static void RegisterForNativeCallback(string handle, NativeCallback nativeCallback)
        {
            if (!_instance._callbackMap.ContainsKey(handle))
            {
                _instance._callbackMap.Add(handle, nativeCallback);
            }
            else
            {
                NativeCallback callback = _instance._callbackMap[handle];
                if (callback == null)
                {
                    callback = nativeCallback;
                }
                else
                {
                    // Delegates combine, so a handler registered twice runs twice per message.
                    callback += nativeCallback;
                }
                _instance._callbackMap[handle] = callback;
            }
        }

        public static void UnregisterForNativeCallback(string handle, NativeCallback nativeCallback)
        {
            if (_instance._callbackMap.ContainsKey(handle))
            {
                NativeCallback callback = _instance._callbackMap[handle];
                // Removes the last matching occurrence. Removing the only handler leaves null
                // under the key, which both Register and HandleBridgeCall accept.
                callback -= nativeCallback;
                _instance._callbackMap[handle] = callback;
            }
        }

        public static T AndroidJavaCallWithReturnType<T>(string methodName, T defaultValue, string androidJavaClass, bool isStatic, params object[] args)
        {
            T result = defaultValue;
            // Off Android the default value is returned without touching Java.
            if (Application.platform != RuntimePlatform.Android)
            {
                return defaultValue;
            }
            try
            {
                if (isStatic)
                {
                    using (AndroidJavaClass javaClass = new AndroidJavaClass(androidJavaClass))
                    {
                        if (javaClass != null)
                        {
                            result = javaClass.CallStatic<T>(methodName, args);
                        }
                        else
                        {
                            Debug.Log("native callback handler: android class else " + androidJavaClass + " " + javaClass);
                            result = defaultValue;
                        }
                    }
                }
                else
                {
                    // A non-static call builds a new Java object with its no-argument constructor
                    // each time, and the using block releases it afterwards.
                    using (AndroidJavaObject javaObject = new AndroidJavaObject(androidJavaClass))
                    {
                        if (javaObject != null)
                        {
                            result = javaObject.Call<T>(methodName, args);
                        }
                        else
                        {
                            Debug.Log("native callback handler: android class else " + androidJavaClass + " " + javaObject);
                            result = defaultValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any Java-side or binding exception yields the default value instead of
                // propagating.
                return defaultValue;
            }
            return result;
        }

        public static void AndroidJavaCall(string methodName, string androidJavaClass, bool isStatic, params object[] args)
        {
            if (isStatic)
            {
                using AndroidJavaClass javaClass = new AndroidJavaClass(androidJavaClass);
                javaClass.CallStatic(methodName, args);
            }
            else
            {
                using AndroidJavaObject javaObject = new AndroidJavaObject(androidJavaClass);
                javaObject.Call(methodName, args);
            }
        }

        /// <summary>
        /// One queued bridge request; the struct's default value, with a null className, marks an
        /// empty queue.
        /// </summary>
        private struct NativeCallbackData
        {
            public string className;

            public string methodName;

            public bool isStatic;

            /// <summary>
            /// Dynamic, so its runtime type selects the generic return type in
            /// AndroidJavaCallWithReturnType.
            /// </summary>
            public dynamic defaultValue;

            public Action<object> callback;

            public object[] args;

            public NativeCallbackData(string className, string methodName, bool isStatic, object valueType, Action<object> methodCallback, object[] args)
            {
                this.className = className;
                this.methodName = methodName;
                this.isStatic = isStatic;
                this.defaultValue = valueType;
                this.callback = methodCallback;
                this.args = args;
            }
        }

    }
}
