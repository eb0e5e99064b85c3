/*
 * Converts Vector3 values to and from a single JSON string. Writing uses Vector3.ToString with the
 * G9 format. Reading strips optional parentheses, splits on commas and parses three floats; any
 * exception there is logged and a zero vector is returned.
 */
using System;
using common_infra.Unity.UnityExtensions;
using Newtonsoft.Json;
using UnityEngine;

namespace Serialization.Converters
{
    public class Vector3Converter : JsonConverter<Vector3>
    {
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            // Components are written with enough digits to round-trip each float exactly.
            writer.WriteValue(value.ToString("G9"));
        }

        public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            // Expects the token to be a string; the value is cast directly.
            return StringToVector3((string)reader.Value);
        }
        
        #region Utility Functions
        
        private static Vector3 StringToVector3(string sVector)
        {
            // Remove the parentheses
            if (sVector.StartsWith("(") && sVector.EndsWith(")"))
            {
                // Example: "(1.5, 2, 3)" becomes "1.5, 2, 3" and splits into "1.5", " 2" and " 3".
                sVector = sVector.Substring(1, sVector.Length - 2);
            }

            // split the items
            string[] sArray = sVector.Split(',');

            // store as a Vector3
            try
            {
                // Fewer than three parts throws IndexOutOfRangeException, which is caught below
                // and yields (0, 0, 0).
                sArray[0].TryParseToFloat(out var x);
                sArray[1].TryParseToFloat(out var y);
                sArray[2].TryParseToFloat(out var z);

                var result = new Vector3(x, y, z);
                return result;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return new Vector3(0, 0, 0);
        }
        #endregion
    }
}
