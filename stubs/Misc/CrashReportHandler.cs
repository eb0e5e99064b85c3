// Stand-in for UnityEngine.CrashReportHandler: no crash reports are made here; metadata is dropped.
namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        public static void SetUserMetadata(string key, string value)
        {
        }
    }
}
