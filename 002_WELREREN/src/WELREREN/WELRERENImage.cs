/*
 * Makes a UI Image follow the current theme: when useTheme is set at Awake it registers
 * OnThemedSetup with WELRERENThemeEngine. The engine calls it at once and on later refreshes to
 * copy the palette colour into color, and OnDestroy unregisters it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RectTransform = UnityEngine.RectTransform;
using Object = UnityEngine.Object;

namespace WELREREN
{
    public class WELRERENImage : UnityEngine.UI.Image, IPSUIThemedElement
    {
        [SerializeField] public bool useTheme;
        [SerializeField] public bool loadFromBundle;
        [SerializeField] public string assetNameInBundle;
        [SerializeField] public WELRERENColorInPalette themedColor;

        protected override void Awake()
        {
            base.Awake();
            if (useTheme)
            {
                WELRERENThemeEngine.AddElementToThemeEngine(OnThemedSetup);
            }
        }

        /// <summary>
        /// Writes Graphic's serialized m_Material field directly instead of going through the
        /// material property.
        /// </summary>
        public void SetSerializedMaterial(Material material)
        {
            m_Material = material;
        }
        
        public bool HasSerializedMaterial()
        {
            // Looks only at the stored field, not at any default material the material property
            // could fall back to.
            return m_Material != null;
        }


        public void OnThemedSetup()
        {
            if (useTheme)
            {
                this.color = themedColor.color;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Runs whether or not useTheme was set; removing a callback that was never registered
            // leaves the list unchanged.
            WELRERENThemeEngine.RemoveElementFromThemeEngine(OnThemedSetup);
        }
    }
}
