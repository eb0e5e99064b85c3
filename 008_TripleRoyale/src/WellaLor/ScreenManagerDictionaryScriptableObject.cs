/*
 * Serializable asset that maps a screen component type, stored by its assembly-qualified name, to
 * a prefab path and an asset bundle name, held in three index-aligned lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WellaLor
{
    [Serializable]
    public class ScreenManagerDictionaryScriptableObject : ScriptableObject {

        [SerializeField]
        public List<string> keys = new List<string>();
        
        [SerializeField]
        public List<string> values = new List<string>();
        
        [SerializeField] 
        public List<string> labels = new List<string>();
        
        /// <summary>
        /// Linear scan that returns the first index whose key equals the type's assembly-qualified
        /// name, or -1.
        /// </summary>
        public int ContainsAndGetIndex(Type searchKey)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == searchKey.AssemblyQualifiedName)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// indexAt must be a valid index, such as one returned by ContainsAndGetIndex; the key is
        /// left as it is.
        /// </summary>
        public void UpdateAt(int indexAt, string prefabPath ,string assetBundleName)
        {
            values[indexAt] = prefabPath;
            labels[indexAt] = assetBundleName;
        }

        /// <summary>
        /// Appends to all three lists together so the indices stay aligned; an existing key is not
        /// checked, so a repeated type adds a second entry.
        /// </summary>
        public void Add(Type prefabCompType, string prefabPath, string assetBundleName)
        {
            keys.Add(prefabCompType.AssemblyQualifiedName);
            values.Add(prefabPath);
            labels.Add(assetBundleName);
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
            labels.Clear();
        }
    }
}
