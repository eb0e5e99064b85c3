// Stand-in for UnityEngine.Android runtime permissions: no user here to grant one, so every request is denied.
using System;
using System.Threading;

namespace UnityEngine.Android
{
    public class PermissionCallbacks
    {
        public event Action<string> PermissionGranted;

        public event Action<string> PermissionDenied;

        public event Action<string> PermissionDeniedAndDontAskAgain;

        internal void RaisePermissionDenied(string permissionName)
        {
            PermissionDenied?.Invoke(permissionName);
        }
    }

    public struct Permission
    {
        /// <summary>
        /// Answers PermissionDenied later, through the SynchronizationContext current here (the main
        /// thread's), as the system prompt would; with no context at once.
        /// </summary>
        public static void RequestUserPermission(string permission, PermissionCallbacks callbacks)
        {
            Debug.Log("Permission.RequestUserPermission " + permission + ": denied (no user on this machine)");
            if (callbacks == null)
            {
                return;
            }
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => callbacks.RaisePermissionDenied(permission), null);
            }
            else
            {
                callbacks.RaisePermissionDenied(permission);
            }
        }
    }
}
