/*
 * Wraps an asset provider, held in a read-only field that the constructor sets once.
 */
using UnityEngine;
using ObsaRio.AssetManagement;

namespace ObsaRio.AudioManagement
{
    public class AudioClipProvider
    {
        private readonly IAssetProvider _assetProvider;

        public AudioClipProvider(IAssetProvider assetProvider)
        {
            _assetProvider = assetProvider;
        }
    }
}
