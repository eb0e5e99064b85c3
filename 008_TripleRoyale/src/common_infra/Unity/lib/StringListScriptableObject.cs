/*
 * Unity asset that stores a serialized list of strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common_infra.Unity.lib
{
    public class StringListScriptableObject : ScriptableObject
    {
        public List<string> data;
    }
}
