/*
 * Supplies the pieces of a generated player name: an adjective list, a name list and the bounds
 * for the appended number. The lists start empty when the JSON omits them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Data.ConfigData.PlayerName
{
    public class RandomPlayerNameData
    {
        [JsonProperty("adj")]
        public List<string> Adjectives;
        [JsonProperty("nm")] 
        public List<string> Names;

        [JsonProperty("rds")]
        public int RandomNumberStart;
        
        [JsonProperty("rde")]
        public int RandomNumberEnd;

        public RandomPlayerNameData()
        {
            Adjectives = new List<string>();
            Names = new List<string>();
        }
    }
}
