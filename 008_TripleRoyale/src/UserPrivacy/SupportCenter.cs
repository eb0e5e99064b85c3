/*
 * Opens a native help-center or email screen through NativeCallbackHandler bridge calls to
 * in.obsario.UserSupport. The help-center calls pass the player's identifiers, payer status and
 * device details as positional arguments. Both help-center routes share one argument builder and
 * differ only in the route string.
 */
using common_infra.Unity;
using Data;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using System.Text;
using UnityEngine;
using Utils;

namespace UserPrivacy
{
    public class SupportCenter
    {
        private const string NATIVE_CLASS = "in.obsario.UserSupport";
        
        private static void SendDataToHelpCenter(string route)
        {
            // Takes the second dot-separated part of the version, so 1.42.3 gives 42; a version
            // with no dot throws IndexOutOfRangeException.
            string gameVersion = Application.version.Split('.')[1];
            string deviceInformation = SystemInfo.deviceName  +","+ SystemInfo.deviceModel;
            string buildType = "Support";
            var gameStateManager =
               DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            StringBuilder sb = new StringBuilder();
            // Extra key^value field; the connection type is always reported as guest.
            sb.Append("connect_type^").Append("guest");
           
            // Arguments are positional, so reordering them changes which value each slot of the
            // bridge call carries.
            NativeCallbackHandler.FireBridgeCall(NATIVE_CLASS, "openHelpCenter",true,
                route,
                UserWrapper.Instance.SyncId,
                UserWrapper.Instance.TrackingId,
                UserWrapper.Instance.PsId,
                UserWrapper.Instance.Name,
                UserWrapper.Instance.Email,
                gameStateManager.GetPayerStatus(),
                buildType,
                gameVersion,
                UserWrapper.Instance.ChosenCountry,
                SystemInfo.operatingSystem,
                deviceInformation,
                UserWrapper.Instance.AdvertiserId,
                UserWrapper.Instance.GameUserInfoHash,
                UserWrapper.Instance.Created,
                sb.ToString()
                );
        }

        public static void OpenHelpCenter()
        {
            SendDataToHelpCenter("helpCenter");
        }

        /// <summary>
        /// Uses the same helpCenter route as OpenHelpCenter.
        /// </summary>
        public static void OpenGameplaySection()
        {
            OpenHelpCenter();
        }
        
        public static void OpenDirectMessage()
        {
            SendDataToHelpCenter("helpBot");
        }

        public static void SendEmail()
        {
            // Sends only the tracking and sync ids with the email request.
            NativeCallbackHandler.FireBridgeCall(NATIVE_CLASS, "sendEmail",true,
                UserWrapper.Instance.TrackingId,
                UserWrapper.Instance.SyncId);
        }
    }
}
