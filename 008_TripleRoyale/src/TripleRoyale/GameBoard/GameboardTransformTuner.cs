/*
 * Fits the game board on screen. It moves the board transform to a UI element's world position and
 * scales it uniformly so the level grid fits inside that element's rect. Tile size in screen
 * pixels is measured once from a tile's bounds through the main camera and then cached. Dispose
 * sets the scale back to 1.
 */
using System;
using Data.ConfigData.BaseClasses;
using common_infra.Unity.lib;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public class GameboardTransformTuner : MonoBehaviour, IDisposable
    {
        [SerializeField] private Transform boardTransform;

        /// <summary>
        /// Zero marks the cache as not yet measured; once set, it is reused for the life of this
        /// component.
        /// </summary>
        private Vector2 _tileSize = Vector2.zero;

        public void AdjustGameBoardPositionToCenter(Vector3 boardUIPosition)
        {
            // Converts the world point into the parent's local space, so setting localPosition
            // places the board exactly at that world point.
            Vector3 parentLocalPosition = boardTransform.parent.InverseTransformPoint(boardUIPosition);
            boardTransform.localPosition = parentLocalPosition;
        }

        public void ResizeBoard(Bounds tileBounds, RectTransform boardUI, BaseLevelConfigData levelConfigData)
        {
            var tileSize = GetTileSize(tileBounds);
            Vector2 screenSizeAtTileAnchor = boardUI.rect.size;

            var topColliderScreen = PSScreenManager.GetTopMostTweenedScreen();
            // The rect size is in canvas units; multiplying by the canvas scaleFactor turns it
            // into pixels, matching the pixel tile size.
            screenSizeAtTileAnchor *= topColliderScreen.transform.parent.GetComponent<Canvas>().scaleFactor;

            Pair<float> gameBoardSize = levelConfigData.GetGridDimensions();
            // Each dimension is raised to at least 6, and the second is kept within 3 of the
            // first. For example, (4, 10) becomes (6, 10), and (12, 6) becomes (12, 9).
            gameBoardSize = new Pair<float>(Math.Max(gameBoardSize.First, 6f), Math.Max(gameBoardSize.Second, 6f));
            if (gameBoardSize.First - gameBoardSize.Second > 3)
            {
                gameBoardSize = new Pair<float>(gameBoardSize.First, gameBoardSize.First - 3);    
            }
            // The second dimension sets the width and the first sets the height.
            float totalBoardWidth = tileSize.x * gameBoardSize.Second;
            float totalBoardHeight = tileSize.y * gameBoardSize.First;

            float widthScale = screenSizeAtTileAnchor.x / totalBoardWidth;
            float heightScale = screenSizeAtTileAnchor.y / totalBoardHeight;

            // Takes the smaller scale so both sides fit. For example, a 1000×1600 px rect with 100
            // px tiles on a (12, 9) board gives 1000/900 ≈ 1.11 and 1600/1200 ≈ 1.33, so the scale
            // is 1.11.
            SetScale(widthScale > heightScale ? heightScale : widthScale);
        }

        public void Dispose()
        {
            SetScale(1);
        }

        private void SetScale(float scale)
        {
            boardTransform.localScale = scale * Vector3.one;
        }

        private Vector2 GetTileSize(Bounds tileBounds)
        {
            if (_tileSize == Vector2.zero)
            {
                Camera mainCamera = Camera.main;
                Vector3 minPoint = mainCamera.WorldToScreenPoint(tileBounds.min);
                Vector3 maxPoint = mainCamera.WorldToScreenPoint(tileBounds.max);
                // Tall screens use 0.86, which shrinks the measured tile and so enlarges the final
                // scale. A 1080×2340 screen (ratio 2.17) gets 0.86, while a 1536×2048 screen
                // (ratio 1.33) gets 1.
                float factor = 0.86f;
                if ((float)Screen.height / Screen.width < 1.7)
                {
                    factor = 1;
                }

                float width = (maxPoint.x - minPoint.x) * factor;
                float height = (maxPoint.y - minPoint.y) * factor;
                _tileSize = new Vector2(width, height);
            }

            return _tileSize;
        }
    }
}
