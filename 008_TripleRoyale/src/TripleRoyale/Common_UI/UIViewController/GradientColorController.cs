using System;
using UnityEngine.UI.Extensions;

namespace TripleRoyale.Common_UI.UIViewController {
    /// <summary>
    /// Class to relay all the styles related to a Gradient component. Will be called by <see cref="UIViewController"/>
    /// </summary>
    [Serializable]
    public class GradientColorController
    {
        #region Required components
        [UnityEngine.SerializeField]
        private Gradient2 gradientComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Gradient[] gradientColors;

        /// <summary>
        /// The index picks one configured gradient and must be below the length of gradientColors.
        /// The default style is 0.
        /// </summary>
        public void UpdateGradientColor(int index = 0)
        {
            gradientComponent.EffectGradient = gradientColors[index];
        }

        #endregion
    }
}
