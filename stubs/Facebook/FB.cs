// Stand-in for the Facebook Unity SDK (Facebook.Unity): sign-in is not rebuilt, so the SDK initialises,
// nobody is ever logged in, a login answers Cancelled and Graph calls answer the error "offline".
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IAccessTokenRefreshResult : IResult
    {
    }

    public class AccessToken
    {
        private AccessToken()
        {
        }

        /// <summary>Always null: nobody signs in here.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => false;

        /// <summary>Marks the SDK initialised and calls onInitComplete, through the caller's SynchronizationContext when there is one.</summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("FB.Init (stand-in: Facebook is not reachable from here)");
            IsInitialized = true;
            if (onInitComplete != null)
            {
                Deliver(() => onInitComplete());
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("FB.ActivateApp");
        }

        /// <summary>Answers Cancelled with no error and no token: sign-in is not rebuilt.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("FB.LogInWithReadPermissions: sign-in is not available, answering Cancelled");
            if (callback != null)
            {
                var result = new Result(null, true);
                Deliver(() => callback(result));
            }
        }

        /// <summary>Answers the error "offline".</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("FB.API " + method + " " + query + ": offline");
            if (callback != null)
            {
                var result = new Result("offline", false);
                Deliver(() => callback(result));
            }
        }

        /// <summary>Posts to the caller's SynchronizationContext, like the SDK's callbacks arriving on a later frame; runs at once without one.</summary>
        private static void Deliver(Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        public static class Mobile
        {
            /// <summary>There is no token to refresh: answers the error "offline".</summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                Debug.Log("FB.Mobile.RefreshCurrentAccessToken: offline");
                if (callback != null)
                {
                    var result = new Result("offline", false);
                    Deliver(() => callback(result));
                }
            }
        }

        private sealed class Result : ILoginResult, IGraphResult, IAccessTokenRefreshResult
        {
            public Result(string error, bool cancelled)
            {
                Error = error;
                Cancelled = cancelled;
            }

            public string Error { get; }

            public string RawResult => null;

            public bool Cancelled { get; }

            public Texture2D Texture => null;
        }
    }
}
