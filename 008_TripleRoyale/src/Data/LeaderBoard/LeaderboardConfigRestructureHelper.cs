/*
 * Converts a leaderboard config payload whose rows are positional arrays into a keyed form.
 * RestructureJsonData parses the text, copies eventTypeName, generatedTs and version, and passes
 * the parsed object to GetAllLeaderBoardConfig. That method takes the column names from the schema
 * array and the rows from the first property of the payload. ExtractAllLeaderBoardConfig then
 * pairs each row's cells with those names by position. Cells under the names in
 * KEYS_WITH_ARRAY_VALUES hold JSON array text and are parsed into real arrays, while all other
 * cells stay strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.LeaderBoard
{
    public class LeaderboardConfigRestructureHelper
    {
        private const string EVENT_TYPE_NAME = "eventTypeName";

        private const string GENERATED_TS = "generatedTs";
        private const string VERSION = "version";
        private const string SCHEMA = "schema";
        private const string CONFIG = "config";


        /// <summary>
        /// Columns whose cells are strings of JSON array text, such as "[1,2]". These are parsed
        /// into arrays rather than copied as strings.
        /// </summary>
        private readonly string[] KEYS_WITH_ARRAY_VALUES =
            { "wr", "rup_1_r", "rup_2_r", "nop_A", "nop_B", "nop_C" };

        public string RestructureJsonData(string data)
        {
            try
            {
                JObject restructuredJsonObject = new JObject();
                JObject deserializedObject = JsonConvert.DeserializeObject<JObject>(data);
                // When deserialization yields null, the caller gets an empty string rather than a
                // half-built object.
                if (deserializedObject == null) return string.Empty;

                restructuredJsonObject.Add(EVENT_TYPE_NAME, deserializedObject.GetValue(EVENT_TYPE_NAME));
                restructuredJsonObject.Add(GENERATED_TS, deserializedObject.GetValue(GENERATED_TS));
                restructuredJsonObject.Add(VERSION, deserializedObject.GetValue(VERSION));
                JArray allArrayConfig = GetAllLeaderBoardConfig(deserializedObject);
                // The schema itself is not copied. The output holds only eventTypeName,
                // generatedTs, version and config.
                restructuredJsonObject.Add(CONFIG, allArrayConfig);

                return JsonConvert.SerializeObject(restructuredJsonObject);
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown unchanged, including malformed JSON or a row
                // shorter than the schema from the helper methods.
                Console.WriteLine(e);
                throw;
            }
        }

        private JArray GetAllLeaderBoardConfig(JObject deserializedObject)
        {
            List<string> schemaKeys = ExtractAllSchemaKeys(deserializedObject);
            if (schemaKeys == null) return null;
            // Rows come from the value of the first property in document order, not from a named
            // key, so the row data must come first in the input; First on that JProperty gives its
            // value.
            var configValues = deserializedObject.First?.First;
            if (configValues == null) return null;
            return ExtractAllLeaderBoardConfig(configValues.Children(), schemaKeys);
        }

        private List<string> ExtractAllSchemaKeys(JObject deserializedObject)
        {
            var schemaValues = deserializedObject.GetValue(SCHEMA);
            if (schemaValues == null) return null;
            var schemaKeys = new List<string>();
            foreach (JToken jsonToken in schemaValues.Children())
            {
                schemaKeys.Add(jsonToken.Value<string>());
            }

            return schemaKeys;
        }

        private JArray ExtractAllLeaderBoardConfig(IEnumerable<JToken> config, IReadOnlyList<string> schemaKeys)
        {
            JArray restructuredLeaderBoardConfig = new JArray();
            foreach (JToken jObjectChild in config)
            {
                var configValues = jObjectChild.Children();
                List<string> configList = new List<string>();
                foreach (JToken configChild in configValues)
                {
                    // Each cell is read as a string, so a numeric cell such as a start time of 100
                    // comes through as "100".
                    var configValue = configChild.Value<string>();
                    configList.Add(configValue);
                }

                JObject contestObject = new JObject();
                // Pairs cells by index. For example, schema [eventId, st, wr] and row ["e1",
                // "100", "[...]"] give {eventId: "e1", st: "100", wr: [...]}. A row shorter than
                // the schema throws, extra cells are ignored, and a repeated schema key makes Add
                // throw.
                for (int i = 0; i < schemaKeys.Count; ++i)
                {
                    var key = schemaKeys[i];
                    if (KEYS_WITH_ARRAY_VALUES.Contains(key))
                    {
                        var data = JsonConvert.DeserializeObject<JArray>(configList[i]);
                        contestObject.Add(key, data);
                    }
                    else
                    {
                        contestObject.Add(key, configList[i]);
                    }
                }

                restructuredLeaderBoardConfig.Add(contestObject);
            }

            return restructuredLeaderBoardConfig;
        }
    }
}
