/*
 * Applies the current theme's palette colour to the SpriteRenderer on the same object, registering
 * OnThemedSetup with WELRERENThemeEngine in Awake when useTheme is set and removing it on destroy.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace WELREREN
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class WELRERENSpriteRenderer : MonoBehaviour,IPSUIThemedElement
    {
        private SpriteRenderer renderer;

        [SerializeField] public bool useTheme;
        [SerializeField] public WELRERENColorInPalette themedColor;
        protected void Awake()
        {
            if (useTheme)
            {
                WELRERENThemeEngine.AddElementToThemeEngine(OnThemedSetup);
            }
        }

        /// <summary>
        /// Fetched lazily and cached, so OnThemedSetup works even when it runs during Awake
        /// registration; RequireComponent keeps GetComponent from returning null.
        /// </summary>
        public SpriteRenderer Renderer
        {
            get
            {
                if (renderer == null)
                    renderer = GetComponent<SpriteRenderer>();
                return renderer;
            }
        }

        public Color32 Color
        {
            get { return Renderer.color; }
            set { Renderer.color = value; }
        }
        
        public void OnThemedSetup()
        {
            // Checked again so that clearing useTheme after registration stops further
            // recolouring.
            if (useTheme)
            {
                Color = themedColor.color;
            }
        }

        protected void OnDestroy()
        {
            WELRERENThemeEngine.RemoveElementFromThemeEngine(OnThemedSetup);
        }
    }
}
