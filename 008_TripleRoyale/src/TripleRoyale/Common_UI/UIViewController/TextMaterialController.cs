using System;
using WELREREN;
using TMPro;

namespace TripleRoyale.Common_UI.UIViewController {
    /// <summary>
    /// Class to relay all the styles related to an Text component. Will be called by <see cref="UIViewController"/>
    /// </summary>
    [Serializable]
    public class TextMaterialController
    {
        #region Required components
        [UnityEngine.SerializeField]
        private WELRERENText TextComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Material[] _fontMaterials;

        /// <summary>
        /// The index picks one font material and must be below the length of _fontMaterials, or
        /// indexing throws.
        /// </summary>
        public void UpdateTextMaterial(int index = 0)
        {
            TextComponent.fontMaterial = _fontMaterials[index];
        }

        #endregion
    }
}
