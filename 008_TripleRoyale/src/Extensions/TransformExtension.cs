/*
 * Sets the layer of a transform's object and of all its descendants, inactive ones included;
 * GetComponentsInChildren(true) also returns t itself.
 */
using UnityEngine;

namespace Extensions {
    public static class TransformExtension {
        public static void SetLayer(this Transform t, int layerId) {
            t.gameObject.layer = layerId;
            Transform[] children = t.GetComponentsInChildren<Transform>(true);
            foreach (var child in children) child.gameObject.layer = layerId;
        }
    }
}
