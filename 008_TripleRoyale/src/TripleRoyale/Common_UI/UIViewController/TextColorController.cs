using System;
using WELREREN;

namespace TripleRoyale.Common_UI.UIViewController {
    /// <summary>
    /// Class to relay all the styles related to an Text component. Will be called by <see cref="UIViewController"/>
    /// </summary>
    [Serializable]
    public class TextColorController
    {
        #region Required components
        [UnityEngine.SerializeField]
        private WELRERENText TextComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Color[] _fontColors;

        /// <summary>
        /// The index picks one font colour and must be below the length of _fontColors, or indexing
        /// throws.
        /// </summary>
        public void UpdateTextColor(int index = 0)
        {
            TextComponent.color = _fontColors[index];
        }

        #endregion
    }
}
