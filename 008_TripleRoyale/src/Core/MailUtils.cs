/*
 * Opens the device mail client with a prefilled support email. SendMail builds or escapes the
 * subject, puts a diagnostics header from GetEmailHeader above the body, percent-encodes both and
 * hands a mailto link to Application.OpenURL. The header reads user, device, level and payer data,
 * so GameStateManager and LevelManager must already be bound in DependencyProvider.
 */
using System.Text;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace Core
{
    public static class MailUtils
    {
        /// <summary>
        /// Placeholders 0 to 14 map in order to the fifteen arguments in GetEmailHeader; adding a
        /// field means changing both.
        /// </summary>
        const string EMAIL_BODY_FORMAT = //MANDATORY
            "UserId:{0}," + "Version:{1}," + "GameId:{2}," + "DeviceId:{3}," + "OS:{4}," + "AdvId:{5}," + "ClientId:{6}," +
            "Internet:{7}," + "Country:{8}," + "LN:{9}," + "PNP:{10}," + "Issue:{11}," + "Game:{12}," + "TrackingId:{13}," + "Device:{14}";

        const string PAYER_CONSTANT = "1";
        const string NON_PAYER_CONSTANT = "0";
        const string INTERNET_CONNECTED_CONSTANT = "1";
        const string INTERNET_NOT_CONNECTED_CONSTANT = "0";

        private const string SUPPORT_EMAIL_SUBJECT = "Help-Tile-Match";
        private const string SUPPORT_EMAIL_ADDRESS = "support@tilegame.example";

        public static void SendMail(string issue, string bodyMessage = "", string subject = "")
        {
            // A caller-supplied subject is only escaped. Otherwise the subject is built as
            // prefix-platform-version part, e.g. version 1.42.0 on Android gives
            // Help-Tile-Match-Android-42.
            if (subject != "")
            {
                subject = MyEscapeURL(subject);
            }
            else
            {
                var subBuilder = new StringBuilder();
                subBuilder.Append(SUPPORT_EMAIL_SUBJECT);
                subBuilder.Append("-");
                if (Application.platform == RuntimePlatform.Android)
                {
                    subBuilder.Append("Android");
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    subBuilder.Append("iOS");
                }
                else
                {
                    subBuilder.Append("Unity");
                }

                subBuilder.Append("-");
                // Takes the second dot-separated part of the version, so the version must contain
                // at least one dot.
                subBuilder.Append(Application.version.Split('.')[1]);
                subject = MyEscapeURL(subBuilder.ToString());
            }

            // The body is the header, a newline and the caller's message, escaped together.
            var body = GetEmailHeader(issue) + "\n" + bodyMessage;
            body = MyEscapeURL(body);
            var emailLink = 
                "mailto:" + SUPPORT_EMAIL_ADDRESS + "?subject=" + subject + "&body=" + body;
            Application.OpenURL(emailLink);
        }

        /// <summary>
        /// EscapeURL encodes spaces as '+', which a mailto link shows literally, so each '+'
        /// becomes %20. A literal plus in the input is already encoded as %2B and is unaffected.
        /// </summary>
        private static string MyEscapeURL(string url)
        {
            return UnityWebRequest.EscapeURL(url).Replace("+", "%20");
        }

        private static string GetEmailHeader(string emailIssue)
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // Payer status and connectivity are written as 1 or 0, and device name and model share
            // one comma-separated field.
            return string.Format(EMAIL_BODY_FORMAT,
                           UserWrapper.Instance.SyncId,
                           Application.version,
                           26,
                           UserWrapper.Instance.DeviceId,
                           SystemInfo.operatingSystem,
                           UserWrapper.Instance.AdvertiserId,
                           PSUtil.GetTrackingClient(),
                           ConnectionWrapper.IsInternetConnected(false) ? INTERNET_CONNECTED_CONSTANT : INTERNET_NOT_CONNECTED_CONSTANT,
                           PSUtil.GetCountry(),
                           levelManager.GetCurrentLevel(),
                           gameStateManager.GetPayerStatus() ? PAYER_CONSTANT : NON_PAYER_CONSTANT,
                           emailIssue,
                           "Tile Match",
                           UserWrapper.Instance.TrackingId,
                           SystemInfo.deviceName + "," + SystemInfo.deviceModel) + "\n" +
                   "_______________________" + "\n" +
                   "Please don't delete the information above." + "\n" +
                   "_______________________";
        }
    }
}
