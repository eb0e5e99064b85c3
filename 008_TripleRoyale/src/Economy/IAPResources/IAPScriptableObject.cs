/*
 * An asset holding the list of IAPBundle entries, created from the
 * ScriptableObjects/IAPInfoScriptableObject asset menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Economy.IAPResources {
    [Serializable]
    [CreateAssetMenu(fileName = "IAPInfo", menuName = "ScriptableObjects/IAPInfoScriptableObject", order = 1)]
    public class IAPScriptableObject : ScriptableObject {
        public List<IAPBundle> bundles;
    }
}
