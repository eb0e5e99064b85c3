using System;

namespace Utils.RuntimeScriptableObject
{
    /// <summary>
    /// A key/value pair the Unity serializer can store, for dictionary-like lists edited in the
    /// inspector (e.g. tween sequences or button profiles by name). Lists of these are searched
    /// by key, so keys are not required to be unique.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public TKey key;
        public TValue value;
    }
}
