using System;

namespace Utils
{
    /// <summary>
    /// Two values the Unity serializer and Newtonsoft.Json can both store; the JSON names are the
    /// field names, "first" and "second". Used for ranges, where first is the lower and second
    /// the upper bound.
    /// </summary>
    [Serializable]
    public class SerializableTuple<T1, T2>
    {
        public T1 first;
        public T2 second;
    }
}
