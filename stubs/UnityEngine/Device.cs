// Stand-in for the Unity engine: device facts and platform bridges (SystemInfo, GUIUtility's clipboard,
// LayerMask's layer names, AndroidJavaObject/AndroidJavaClass). This host is a desktop: no Java VM.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>Facts about this machine, in the shape Unity reports them on a desktop player.</summary>
    public static class SystemInfo
    {
        /// <summary>e.g. "Linux 6.8 64bit" or "Windows 10.0.22631 64bit".</summary>
        public static string operatingSystem
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                string bits = Environment.Is64BitOperatingSystem ? " 64bit" : string.Empty;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return $"Windows {version.Major}.{version.Minor}.{version.Build}{bits}";
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return $"Mac OS X {version.Major}.{version.Minor}.{version.Build}";
                return $"Linux {version.Major}.{version.Minor}{bits}";
            }
        }

        public static string deviceModel => "PC";

        public static string deviceName => Environment.MachineName;

        /// <summary>Stable for this machine: SHA-1 of the machine name as 40 lower-case hex digits.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using SHA1 sha1 = SHA1.Create();
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>Memory available to this process, in megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L));
    }

    public static class GUIUtility
    {
        /// <summary>An in-process clipboard: what was set is read back.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers; any other name is not defined here and gives -1.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default":
                    return 0;
                case "TransparentFX":
                    return 1;
                case "Ignore Raycast":
                    return 2;
                case "Water":
                    return 4;
                case "UI":
                    return 5;
                default:
                    return -1;
            }
        }
    }

    /// <summary>
    /// A Java object handle. There is no Java VM here: constructing works, every call or field read logs and
    /// returns the type's default (null for objects).
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
        }

        public void Call(string methodName, params object[] args) => Report(methodName);

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Report(methodName);
            return default;
        }

        public void CallStatic(string methodName, params object[] args) => Report(methodName);

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Report(methodName);
            return default;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            Report(fieldName);
            return default;
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Report(fieldName);
            return default;
        }

        public void Dispose()
        {
        }

        private void Report(string member) => Debug.Log($"AndroidJavaObject: no Java VM here, {_className}.{member} gives the default value");
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
