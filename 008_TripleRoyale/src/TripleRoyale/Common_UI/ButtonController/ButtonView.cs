#region Namespaces

using TMPro;
using UnityEngine;

#endregion

namespace TripleRoyale.Common_UI.ButtonController {
    /// <summary>
    /// Class to relay all the styles related to an Image component.
    /// </summary>
    [System.Serializable]
    public class ImageView {
        /// <summary>
        /// Plain style data with no behaviour. Whatever applies a style reads these fields
        /// directly.
        /// </summary>
        public Sprite baseImage;

        public Color baseColor;
    }

    /// <summary>
    /// Class to relay all the styles related to a Text component.
    /// </summary>
    [System.Serializable]
    public class TextView {
        public string label;
        
        public Color labelColor;
        
        public TMP_FontAsset fontAsset;
        
        /// <summary>
        /// Renaming this field loses values saved in scenes and prefabs unless FormerlySerializedAs
        /// is added.
        /// </summary>
        public TextAlignmentOptions aligment;
    }
}
