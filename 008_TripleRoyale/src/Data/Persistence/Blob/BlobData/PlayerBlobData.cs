/*
 * Root of the saved player blob, versioned through BaseBlobData. It has one short key per section:
 * game state, attributes, inventory, tutorials, daily challenge, leaderboards, golden tiles and
 * bonus levels.
 */
using Data.Persistence.Blob.BlobData.Player;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData
{
    public class PlayerBlobData : BaseBlobData
    {
        [JsonProperty("g")] public GameStateData GameState { get; set; }       
        [JsonProperty("a")] public AttributesData AttributesData { get; set; }
        [JsonProperty("i")] public InventoryData InventoryData { get; set; }
        [JsonProperty("t")] public TutorialData TutorialData { get; set; }
        /// <summary>
        /// The only section that is itself versioned blob data, so it carries its own Version.
        /// </summary>
        [JsonProperty("dc")] public DailyChallengeProgressionBlobData DailyChallengeProgressionData { get; set; }
        [JsonProperty("lbd")] public AllLeaderboardProgressionData AllLeaderboardProgressionData { get; set; }
        [JsonProperty("gted")] public GoldenTileProgressionData GoldenTileProgressionData { get; set; }
        [JsonProperty("bl")] public BonusLevelProgressionBlobData BonusLevelProgressionBlobData { get; set; }

        /// <summary>
        /// Builds all eight sections with their own defaults, so every section exists on a new
        /// instance and serializes with its starting values.
        /// </summary>
        public PlayerBlobData()
        {
            AllLeaderboardProgressionData = new AllLeaderboardProgressionData();
            AttributesData = new AttributesData();
            InventoryData = new InventoryData();
            GameState = new GameStateData();
            TutorialData = new TutorialData();
            DailyChallengeProgressionData = new DailyChallengeProgressionBlobData();
            GoldenTileProgressionData = new GoldenTileProgressionData();
            BonusLevelProgressionBlobData = new BonusLevelProgressionBlobData();
            Version = 1;// This is for versioning, when in future this struct will changes then We should increment the version
        }
    }
}
