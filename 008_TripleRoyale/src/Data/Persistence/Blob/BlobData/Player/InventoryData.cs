/*
 * Saved power-up stock keyed by PowerUpType, filled with 5 of every defined type at construction,
 * plus a free revive count that starts at 1.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripleRoyale.Powerup;

namespace Data.Persistence.Blob.BlobData.Player
{
    public class InventoryData
    {
        [JsonProperty("pi")] public Dictionary<PowerUpType, int> PowerUpInventory { get; set; }
        
        /// <summary>
        /// Without JsonProperty it is serialized under its own name, FreeRevive.
        /// </summary>
        public int FreeRevive { get; set; }

        public InventoryData()
        {
            FreeRevive = 1;
            PowerUpInventory = new Dictionary<PowerUpType, int>();
            foreach (PowerUpType powerUpName in Enum.GetValues(typeof(PowerUpType)))
            {
                PowerUpInventory[powerUpName] = 5;
            }
        }
    }
}
