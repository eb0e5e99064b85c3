/*
 * Newtonsoft converter for a map from integer tile keys to lists of overrides. Reading walks each
 * property of a JSON object, picks a concrete override class for each array entry from its "ot"
 * field, and collects the results under the parsed key. Writing re-serializes the value with enums
 * written as names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TripleRoyale.Tile.Overrides.HiddenSymmbol;
using UnityEngine;

namespace TripleRoyale.Tile.Overrides
{
    public class OverridesConverter: JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Enum names match the name-based Enum.TryParse in ReadJson. JObject.Parse needs the
            // value to serialize as a JSON object.
            JObject jo = JObject.Parse(JsonConvert.SerializeObject(value, new StringEnumConverter()));
            jo.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);
            
            Dictionary<int, List<IOverrides>> overridesDictionary = new Dictionary<int, List<IOverrides>>();
            
            foreach (var keyName in jsonObject.Properties().Select(p => p.Name).ToList())
            {
                List<IOverrides> overridesList = new List<IOverrides>();
                foreach (var value in jsonObject[keyName])
                {
                    OverrideType overrideType;
                    // A missing "ot" or an unparsable name leaves overrideType at the enum's
                    // default value instead of throwing.
                    Enum.TryParse(value["ot"]?.ToString(), out overrideType);

                    switch (overrideType)
                    {
                        case OverrideType.HardCodedSymbol:
                            // Each entry is deserialized from its own text with default settings,
                            // not with the serializer passed in.
                            overridesList.Add(JsonConvert.DeserializeObject<HardCodedSymbolOverride>(value.ToString()));
                            break;
                        case OverrideType.HiddenSymbol:
                            overridesList.Add(JsonConvert.DeserializeObject<HiddenSymbolOverride>(value.ToString()));
                            break;
                        // Any other type, GoldenTile included, is logged and left out, so that key
                        // can end up with a shorter or empty list.
                        default:
                            Debug.Log("Override type not defined, Please define it");
                            break;
                    }
                }
                // int.Parse throws if a property name is not an integer.
                overridesDictionary.Add(int.Parse(keyName), overridesList);
            }
            
            return overridesDictionary;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<int, List<IOverrides>>);
        }
    }
}
