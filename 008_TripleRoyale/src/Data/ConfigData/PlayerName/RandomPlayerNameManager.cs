/*
 * Generates a random player name from the "RandomPlayerNameConfig" text asset. Each call reloads
 * and deserializes the asset. The name is then built by joining a random adjective, a random name
 * and a random number in the configured range, formatted to at least four digits. If parsing
 * yields nothing, the result is an empty string.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using common_infra.Unity.lib;
using Newtonsoft.Json;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace Data.ConfigData.PlayerName
{
    public class RandomPlayerNameManager : IDisposable
    {
        private RandomPlayerNameData _randomPlayerNameData;
        private readonly IAssetProvider _assetProvider;

        public RandomPlayerNameManager()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        private async Task LoadRandomPlayerConfig()
        {
            var textAsset = await _assetProvider.LoadAssetAsync<TextAsset>("RandomPlayerNameConfig");
            _randomPlayerNameData = JsonConvert.DeserializeObject<RandomPlayerNameData>(textAsset.text);
        }

        public async Task<string> GetARandomNameForPlayer()
        {
            // Runs on every call, so each generated name reflects the asset as it currently loads.
            await LoadRandomPlayerConfig();
            
            if (_randomPlayerNameData == null)
            {
                return string.Empty;
            }
            
            var random = new PSRandom();
            var adjectiveRandomIndex = random.GetNextInt(0, _randomPlayerNameData.Adjectives.Count);
            var nameRandomIndex = random.GetNextInt(0, _randomPlayerNameData.Names.Count);
            var numberInName = random.GetNextInt(_randomPlayerNameData.RandomNumberStart, _randomPlayerNameData.RandomNumberEnd);
            // The "0000" format pads with zeros: 7 becomes "0007", and 12345 stays "12345".
            var numberInNameFormatted = $"{numberInName:0000}";
            var randomName = new StringBuilder();
            randomName.Append(_randomPlayerNameData.Adjectives[adjectiveRandomIndex]);
            randomName.Append(_randomPlayerNameData.Names[nameRandomIndex]);
            randomName.Append(numberInNameFormatted);
            return randomName.ToString();
        }

        public void Dispose()
        {
        }
    }
}
