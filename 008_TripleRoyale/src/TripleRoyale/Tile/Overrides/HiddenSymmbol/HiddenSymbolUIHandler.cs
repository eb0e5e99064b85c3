using UnityEngine;

namespace TripleRoyale.Tile.Overrides.HiddenSymmbol
{
    /// <summary>
    /// Handles the visuals of the hidden symbol obstacle
    /// </summary>
    public class HiddenSymbolUIHandler : MonoBehaviour, IOverrideUIHandler
    {
        /// <summary>
        /// Base sprite and tint both cover the symbol; the reveal hides both.
        /// </summary>
        [SerializeField] private SpriteRenderer obsTileSprite;
        [SerializeField] private SpriteRenderer obsTileSpriteTint;
        [SerializeField] private ParticleSystem leafParticle;

        /// <summary>
        /// Used to change the state of the Hidden Symbol
        /// </summary>
        public void RevealHiddenSymbol()
        {
            obsTileSpriteTint.enabled = false;
            obsTileSprite.enabled = false;
            // Leaf burst played as the cover comes off.
            leafParticle.Play();
        }
    }
}
