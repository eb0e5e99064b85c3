using System.Collections;
using UnityEngine;

namespace Utils.SpriteRendererUtils
{
    /// <summary>
    /// Scales the sprite renderer on this object uniformly so its sprite covers the whole view of
    /// the main camera, cropping the longer side instead of leaving bars. Run InitializeRoutine
    /// after each sprite change.
    /// </summary>
    public class ImageScreenScaleFitter : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        public IEnumerator InitializeRoutine()
        {
            // One frame later the camera has its final size for this device and the new sprite
            // is in place.
            yield return null;
            FitToScreen();
        }

        private void FitToScreen()
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }

            var sceneCamera = Camera.main;
            if (spriteRenderer == null || spriteRenderer.sprite == null || sceneCamera == null)
            {
                return;
            }

            Vector3 spriteSize = spriteRenderer.sprite.bounds.size;
            if (spriteSize.x <= 0f || spriteSize.y <= 0f)
            {
                return;
            }

            float viewHeight = 2f * sceneCamera.orthographicSize;
            float viewWidth = viewHeight * sceneCamera.aspect;

            // The larger ratio is used so both sides are covered, e.g. max(1.1, 1.4) gives 1.4.
            float scale = Mathf.Max(viewWidth / spriteSize.x, viewHeight / spriteSize.y);
            transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
