/*
 * Applies one of a serialized set of colours to a UIShadow's effect colour, chosen by index from
 * UIViewController; an index outside the array throws.
 */
using System;
using Coffee.UIEffects;
using UnityEngine;

namespace TripleRoyale.Common_UI.UIViewController {
    [Serializable]
    public class ShadowColorController {
        #region Required components
        [UnityEngine.SerializeField]
        private UIShadow ShadowComponent;
        #endregion

        #region Different styles
        [UnityEngine.SerializeField]
        private UnityEngine.Color[] _shadowColors;

        public void UpdateShadowColor(int index = 0) {
            ShadowComponent.effectColor = _shadowColors[index];
        }
        #endregion
    }
}
