using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Serialization
{
    /// <summary>
    /// Thin wrapper over the static JsonConvert API; it holds no state, so Dispose has nothing to
    /// release.
    /// </summary>
    public class NewtonsoftSerializer : IJSONSerializer, IDisposable
    {
        #region DeserializeToObject
        /// <summary>
        /// Deserailize the supplied JSON data and converts it into a new instance of type <typeparam name="T">T</typeparam><br/><br/>
        /// <b>Note: Ideally you should be calling the generic version of this function: FromJson, otherwise It would call the non-Generic version of this function </b>
        /// </summary>
        /// <typeparam name="T">Target class that the JSON file represents</typeparam>
        /// <param name="jsonString">JSON string that you want to deserialize</param>
        /// <returns>A new instance of <typeparam name="T">T</typeparam> with data from the supplied JSON file</returns>
        public T FromJson<T>(string jsonString)
        {
            // Returns default(T) for a JSON "null" literal; malformed JSON throws rather than
            // returning a default.
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        #endregion

        #region SerializeToJson
        /// <summary>
        /// Serializes The class obect into a JSON format string<br/><br/>
        /// <b>Note: Ideally you should be calling the generic version of this function: ToJson, otherwise It would call the non-Generic version of this function </b>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance">The Instance that you want to serialize</param>
        /// <returns>Instance serialized in the JSON string format</returns>
        public string ToJson<T>( T instance )
        {
            // Uses the global JsonConvert default settings, so converters such as Vector3Converter
            // apply only if registered there or on the type.
            return JsonConvert.SerializeObject(instance);
        }
        #endregion

        /// <summary>
        /// Non-generic form for when the target type is only known at runtime; the result must be
        /// cast by the caller.
        /// </summary>
        public object FromJson(Type type, string jsonString)
        {
            return JsonConvert.DeserializeObject(jsonString, type);
        }

        /// <summary>
        /// Overload for callers that need custom settings, for example converters or null handling,
        /// without changing global defaults.
        /// </summary>
        public string ToJson<T>(T convertedData, JsonSerializerSettings serializationSettings)
        {
            return JsonConvert.SerializeObject(convertedData, serializationSettings);
        }

        public void Dispose()
        {
        }
    }
}
