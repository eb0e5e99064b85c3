/*
 * Bonus-level config entries whose objective parameter is polymorphic. A custom Json.NET converter
 * picks the concrete parameter class from the objective name stored under "lo" when reading, and
 * writes the object back with enum values as names. This lets the "lo" text round-trip through
 * Enum.TryParse.
 */
using System;
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class BonusLevelConfigData: BaseLevelConfigData
    {
        [JsonProperty("lop")]
        [JsonConverter(typeof(BonusLevelObjectivesConverter))]
        public IBonusLevelObjectiveParameter LevelObjectiveParameter;
    }

    public class BonusLevelObjectivesConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is serialized with a fresh StringEnumConverter, so enums are written as
            // names. The result is then reparsed as a JObject, so the value must serialize to a
            // JSON object. The outer serializer's settings are not applied here.
            JObject jsonObject = JObject.Parse(JsonConvert.SerializeObject(value, new StringEnumConverter()));
            jsonObject.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);
            // If "lo" is missing or unparseable, TryParse leaves objective at the default
            // BonusLevelObjectives value, and the switch then handles that value like any other.
            Enum.TryParse(item["lo"]?.ToString(), out BonusLevelObjectives objective);

            switch (objective)
            {
                case BonusLevelObjectives.Timed:
                    // Each branch deserializes the whole object, including "lo", into the concrete
                    // parameter class with default Json.NET settings.
                    return JsonConvert.DeserializeObject<TimedBonusLevelObjectiveParameter>(item.ToString());
                case BonusLevelObjectives.TimedHiddenTiles:
                    return JsonConvert.DeserializeObject<TimedHiddenTileBonusLevelObjectiveParameter>(item.ToString());
                case BonusLevelObjectives.HiddenTiles:
                    return JsonConvert.DeserializeObject<HiddenTileBonusLevelObjectiveParameter>(item.ToString());
                case BonusLevelObjectives.SuperHardLevels:
                    return JsonConvert.DeserializeObject<SuperHardBonusLevelObjectiveParameter>(item.ToString());
                // Unrecognised objectives are logged and yield a null LevelObjectiveParameter
                // rather than an exception.
                default:
                    Debug.Log("Override type not defined, Please define it");
                    return null;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact interface type, not the concrete parameter classes.
            return objectType == typeof(IBonusLevelObjectiveParameter);
        }
    }
}
