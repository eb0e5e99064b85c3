/*
 * Unity view for a tile's sprites: background, icon, two obstacle anchors and a sorting group.
 * Initialise resets colours and transform, records the icon's starting scale and fetches the asset
 * provider. It must therefore run before ResetTileIconScale, SetNormalTileView, SetEventTileView
 * or Dispose.
 */
using ObsaRio.DependencyManagement;
using DG.Tweening;
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.Rendering;

namespace TripleRoyale.Tile
{
    public class TileView : MonoBehaviour
    {
        #region Fields and Properties

        [SerializeField]
        private SpriteRenderer tileBackground;

        [SerializeField]
        private SpriteRenderer tileIcon;

        [SerializeField]
        private Transform tileObstacleUpperView;
        [SerializeField]
        private Transform tileObstacleMiddleView;
        [SerializeField]
        private SortingGroup _sortingGroup;

        private Vector3 _initScale;
        private GameBoardTileAssetProvider _gameBoardTileAssetProvider;

        #endregion

        #region Methods

        public void Initialise()
        {
            Color color1 = tileBackground.color;
            tileBackground.color = new Color(color1.r, color1.g, color1.b, 255);
            transform.localPosition = new Vector3(25, 25, 0);
            transform.localEulerAngles = Vector3.zero;
            Color color = tileIcon.color;
            tileIcon.color = new Color(color.r, color.g, color.b, 255);
            // ResetTileIconScale restores this value. Before Initialise it is Vector3.zero.
            _initScale = tileIcon.transform.localScale;
            _gameBoardTileAssetProvider = DependencyProvider.GetInstanceAsSingle<GameBoardTileAssetProvider>();
            SetNormalTileView();
        }
        
        /// <summary>
        /// TileOverrides passes these anchors to its override controllers.
        /// </summary>
        public Transform GetTileObstacleUpperView()
        {
            return tileObstacleUpperView;
        }
        public Transform GetTileObstacleMiddleView()
        {
            return tileObstacleMiddleView;
        }

        public Bounds GetTileViewBounds()
        {
            // The bounds come from the background renderer alone, in world space.
            return tileBackground.GetComponent<Renderer>().bounds;
        }

        public void UpdateTileIcon(Sprite tile)
        {
            tileIcon.sprite = tile;
        }

        /// <summary>
        /// Also puts the sorting order back to 0, undoing SetSortingOrder.
        /// </summary>
        public void ResetTileIconScale()
        {
            tileIcon.transform.localScale = _initScale;
            _sortingGroup.sortingOrder = 0;
        }

        /// <summary>
        /// Puts back the normal background, undoing any SetEventTileView.
        /// </summary>
        public void Dispose()
        {
            SetNormalTileView();
        }

        public void SetSortingOrder(int value)
        {
            _sortingGroup.sortingOrder = value;
        }

        public void SetEventTileView()
        {
            // Event and normal views differ only in the background sprite taken from the asset
            // provider.
            tileBackground.sprite =_gameBoardTileAssetProvider.GetEventTileBg();
        }

        public void SetNormalTileView()
        {
            tileBackground.sprite = _gameBoardTileAssetProvider.GetNormalTileBg();
        }

        #endregion
    }
}
