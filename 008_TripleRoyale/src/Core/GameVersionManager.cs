using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Compares this build with the build last run on the device and with the minimum builds set
    /// in the runtime config. The build number is the second part of Application.version, as in
    /// PSUtil and MailUtils: "1.42.0" is build 42. Arrays hold two slots: slot 0 is the soft
    /// update (popup capped with cooldowns), slot 1 the hard update.
    /// </summary>
    public class GameVersionManager
    {
        /// <summary>
        /// Runtime value "softMinimumBuild:hardMinimumBuild"; 0 means no minimum. The key name is
        /// this file's choice, the sources do not name it.
        /// </summary>
        private const string MINIMUM_BUILD_RUNTIME_KEY = "mbv";
        private const string MINIMUM_BUILD_RUNTIME_DEFAULT = "0:0";
        private const int SLOT_COUNT = 2;

        private const string SAVED_BUILD_VERSION_KEY = "saved_build_version";

        /// <summary>
        /// The minimum builds from the runtime config, { soft, hard }; a missing or bad value
        /// gives 0 for its slot.
        /// </summary>
        public int[] GetMinimumSupportedBuildVersion()
        {
            List<int> runtimeValues = RuntimeWrapper.GetRuntimeAsList<int>(MINIMUM_BUILD_RUNTIME_KEY, MINIMUM_BUILD_RUNTIME_DEFAULT);
            var minimumBuildVersions = new int[SLOT_COUNT];
            for (int i = 0; i < SLOT_COUNT && i < runtimeValues.Count; i++)
            {
                minimumBuildVersions[i] = runtimeValues[i];
            }

            return minimumBuildVersions;
        }

        /// <summary>
        /// { soft, hard }: true where a minimum is set and this build is below it.
        /// </summary>
        public bool[] CheckIfForcedUpdateNeeded()
        {
            int currentBuildVersion = GetCurrentBuildVersion();
            int[] minimumBuildVersions = GetMinimumSupportedBuildVersion();
            var isUpdateNeeded = new bool[SLOT_COUNT];
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                isUpdateNeeded[i] = minimumBuildVersions[i] > 0 && currentBuildVersion < minimumBuildVersions[i];
            }

            return isUpdateNeeded;
        }

        /// <summary>
        /// True when the version saved by UpdateSavedBuildVersion differs from this one; false on
        /// the first run, when nothing is saved yet.
        /// </summary>
        public bool HasGameUpdated()
        {
            if (!PlayerPrefs.HasKey(SAVED_BUILD_VERSION_KEY))
            {
                return false;
            }

            return PlayerPrefs.GetString(SAVED_BUILD_VERSION_KEY) != Application.version;
        }

        public void UpdateSavedBuildVersion()
        {
            PlayerPrefs.SetString(SAVED_BUILD_VERSION_KEY, Application.version);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A version without a numeric second part gives 0.
        /// </summary>
        private static int GetCurrentBuildVersion()
        {
            var versionParts = Application.version.Split('.');
            if (versionParts.Length < 2 || !int.TryParse(versionParts[1], out var buildVersion))
            {
                return 0;
            }

            return buildVersion;
        }
    }
}
