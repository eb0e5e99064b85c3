using System;
using WELREREN;

namespace TripleRoyale.Common_UI.UIViewController
{
    /// <summary>
    /// Class to relay all the styles related to an Image component. Will be called by <see cref="UIViewController"/>
    /// </summary>
    [Serializable]
    public class ImageSpriteController
    {
        #region Required components
        [UnityEngine.SerializeField]
        private WELRERENImage ImageComponent;
        #endregion
        
        #region parameters
        /// <summary>
        /// Exposes the target image so callers can change it outside style switching.
        /// </summary>
        public WELRERENImage GetImageComponent => ImageComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite[] _sprites;

        /// <summary>
        /// The index picks one configured sprite and must be below the length of _sprites, or
        /// indexing throws.
        /// </summary>
        public void UpdateSprite(int index = 0)
        {
            ImageComponent.sprite = _sprites[index];
        }

        #endregion
    }
}
