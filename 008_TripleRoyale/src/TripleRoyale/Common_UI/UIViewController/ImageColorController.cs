using System;
using WELREREN;

namespace TripleRoyale.Common_UI.UIViewController {
    /// <summary>
    /// Class to relay all the styles related to an Image component. Will be called by <see cref="UIViewController"/>
    /// </summary>
    [Serializable]
    public class ImageColorController
    {
        #region Required components
        [UnityEngine.SerializeField]
        private WELRERENImage ImageComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Color[] _colors;

        /// <summary>
        /// The index picks one configured colour and must be below the length of _colors, or
        /// indexing throws.
        /// </summary>
        public void UpdateColor(int index = 0)
        {
            ImageComponent.color = _colors[index];
        }

        #endregion
    }
}
