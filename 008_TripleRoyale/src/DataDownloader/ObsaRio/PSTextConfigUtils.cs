/*
 * Looks up a file's version for a given client version in a runtime string of "-"-separated ints,
 * counting from 1. For example, "3-5-8" gives 5 for client version 2 and -1 for client version 4.
 */
using UnityEngine;

namespace DataDownloader.ObsaRio
{
    public static class PSTextConfigUtils
    {
        
        public static int GetVersionForRuntime(string runtimeKey, int clientVersion)
        {
            var versions = PSUtil.ConvertStringToIntList(RuntimeWrapper.GetRuntimeValue<string>(runtimeKey), "-");
         
            if (versions.Count >= clientVersion)
                return versions[clientVersion - 1];

            return -1;
        }
    }
}
