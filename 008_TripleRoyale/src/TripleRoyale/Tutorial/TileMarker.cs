/*
 * Shows or removes the tutorial hand on a highlighted tile. SetupMarker chooses by MarkerType.
 * AddHandMarker loads the "Hand" asset asynchronously as a child of the tile, and
 * DestroyHandMarker releases it. A request counter lets a newer add or a destroy cancel a load
 * that is still in flight.
 */
using System;
using Extensions;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.Tutorial
{
    public class TileMarker : IDisposable
    {
        private IAssetProvider _assetProvider;
        private HandTutorialMarker _handMarker;
        /// <summary>
        /// Bumped by every DestroyHandMarker call. A load compares the value it captured at the
        /// start with this one to tell whether it was superseded.
        /// </summary>
        private int _handRequest;

        public TileMarker()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public void SetupMarker(MarkerType infoMarkerType, MarkerPosition infoMarkerPosition, Tile.Tile highlightedTile,
                          Step currentStepInfo)
        {
            switch (infoMarkerType)
            {
                case MarkerType.Hand:
                    SetupHandMarker(highlightedTile,infoMarkerPosition, currentStepInfo);
                    break;
                case MarkerType.None:
                    DestroyHandMarker();
                    break;
                default:
                    return;
            }
        }

        private void SetupHandMarker(Tile.Tile highlightedTile,MarkerPosition infoMarkerPosition, Step currentStepInfo)
        {
            DestroyHandMarker();
            // With an overlay shown, the hand goes on the TileTutorial layer; otherwise it goes on
            // the Tile layer.
            AddHandMarker(highlightedTile,infoMarkerPosition,
                          currentStepInfo.showOverlay ? LayerIds.TileTutorial : LayerIds.Tile);
        }

        public async void AddHandMarker(Tile.Tile tile, MarkerPosition markerPosition, int layerId)
        {
            DestroyHandMarker();
            var request = _handRequest;
            var handGameObj = await _assetProvider.InstantiateAsync("Hand",tile.transform, false);
            // Example: two quick adds capture 1 and 2. When the first load finishes the counter is
            // 2, so that instance is released instead of shown.
            if (request != _handRequest)
            {
                _assetProvider.ReleaseInstance(handGameObj);
                return;
            }
            handGameObj.transform.SetLayer(layerId);
            _handMarker = handGameObj.GetComponent<HandTutorialMarker>();
            _handMarker.Initialise(markerPosition);
        }
        public void DestroyHandMarker()
        {
            _handRequest++;
            // Unity's bool check on a component is false for null or destroyed objects, so those
            // are skipped.
            if (_handMarker)
            {
                _handMarker.Dispose();
                _assetProvider.ReleaseInstance(_handMarker.gameObject);
                _handMarker = null;
            }
        }

        public void Dispose()
        {
            DestroyHandMarker();
        }
    }
}
