namespace TripleRoyale.Powerup
{
    public static class PowerUpTypeExtensions 
    {
        /// <summary>
        /// Convert powerup type to string
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        /// <returns>Power up type string</returns>
        public static string GetPowerUpString(this PowerUpType powerUpType)
        {
            // Any type without a case falls back to "none". Both managers send these strings as
            // analytics values, so changing them changes reported data.
            string result = "none";
            switch (powerUpType)
            {
                case PowerUpType.Undo:
                    result = "undo";
                    break;
                case PowerUpType.Shuffle:
                    result = "shuffle";
                    break;
                case PowerUpType.Wand:
                    result = "wand";
                    break;
            }

            return result;
        }
    }
}
