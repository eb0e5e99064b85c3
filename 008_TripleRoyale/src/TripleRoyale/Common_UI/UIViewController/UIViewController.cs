/*
 * Applies one style index to every serialized style controller under a view, so a single call can
 * switch colours, gradients, sprites, text materials, shadows and text colours together. Each list
 * is walked in order, and every entry receives the same index, which must be valid for that
 * entry's own array.
 */
#region Namespaces

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace TripleRoyale.Common_UI.UIViewController {
    /// <summary>
    /// ViewController class to be used for changing between multiple styles. Should be used as a parent of all
    /// components. Has methods to toggle between different styles of all it's child components.
    /// </summary>
    public class UIViewController : UnityEngine.MonoBehaviour {
        #region Inspector serialised fields
        [SerializeField]
        List<ImageColorController> _colorControllers;

        [SerializeField]
        List<GradientColorController> _gradientControllers;

        [SerializeField]
        List<ImageSpriteController> _spriteControllers;

        [SerializeField]
        List<TextMaterialController> _textMaterialControllers;

        [SerializeField]
        List<ShadowColorController> _shadowControllers;
        
        [SerializeField]
        List<TextColorController> _textColorControllers;

        #endregion

        #region Updation methods

        /// <summary>
        /// All six controller kinds share the index, so every array must hold at least levelTag + 1
        /// entries; for levelTag 2, each needs three styles. An out-of-range index throws partway
        /// through, and kinds updated before that keep the new style.
        /// </summary>
        public void UpdateUIView(int levelTag)
        {
            UpdateColorController(levelTag);
            UpdateGradientColor(levelTag);
            UpdateImageSpriteController(levelTag);
            UpdateTextMaterialController(levelTag);
            UpdateShadowController(levelTag);
            UpdateTextColorController(levelTag);
        }

        /// <summary>
        /// Each Update method can also be called alone to change one kind of style, and an empty
        /// list does nothing.
        /// </summary>
        public void UpdateColorController(int levelTag)
        {
            foreach (var controller in _colorControllers)
            {
                controller.UpdateColor(levelTag);
            }
        }
        public void UpdateTextColorController(int levelTag)
        {
            foreach (var controller in _textColorControllers)
            {
                controller.UpdateTextColor(levelTag);
            }
        }
        public void UpdateImageSpriteController(int levelTag)
        {
            foreach (var controller in _spriteControllers)
            {
                controller.UpdateSprite(levelTag);
            }
        }

        /// <summary>
        /// Gradient entries replace their Gradient2 effect gradient with the array element at this
        /// index.
        /// </summary>
        public void UpdateGradientColor(int levelTag)
        {
            foreach (var controller in _gradientControllers)
            {
                controller.UpdateGradientColor(levelTag);
            }
        }
 
        public void UpdateTextMaterialController(int levelTag)
        {
            foreach (var controller in _textMaterialControllers)
            {
                controller.UpdateTextMaterial(levelTag);
            }
        }

        public void UpdateShadowController(int levelTag)
        {
            foreach (var controller in _shadowControllers)
            {
                controller.UpdateShadowColor(levelTag);
            }
        }

        #endregion
    }
}
