/*
 * Converts objects to and from JSON strings, either by generic type or by runtime Type, or with
 * explicit Newtonsoft settings.
 */
using System;
using Newtonsoft.Json;

namespace Serialization
{
    public interface IJSONSerializer : IDisposable
    {
        T FromJson<T>(string jsonString);
        string ToJson<T>(T instance);
        object FromJson(Type type, string jsonString);
        string ToJson<T>(T convertedData, JsonSerializerSettings serializationSettings);
    }
}
