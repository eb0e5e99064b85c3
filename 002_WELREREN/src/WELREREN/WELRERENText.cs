/*
 * Applies the current theme's font, color, size and spacing to a canvas text element. When
 * useTheme is on during Awake, the component registers its OnThemedSetup callback with
 * WELRERENThemeEngine, and OnDestroy removes it. The callback uses textType to pick the font asset
 * and the font settings object, and textColor to pick a color. If adjustFontSizeToGameObjectScale
 * is set, the size is rescaled to offset the element's world scale relative to its canvas.
 * ExecuteInEditMode makes this register and style text in the editor as well as in play mode.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


namespace WELREREN
{

    [ExecuteInEditMode]
    public class WELRERENText : TextMeshProUGUI, IPSUIThemedElement
    {

        /// <summary>
        /// Read twice: once in Awake to decide whether to register, and again in each callback.
        /// Turning it on after Awake does not register the element. Turning it off later leaves the
        /// callback registered, but the callback then does nothing.
        /// </summary>
        [SerializeField]
        public bool useTheme;
        [SerializeField]
        public WELRERENTextColors textColor;
        [SerializeField]
        public WELRERENTextType textType;
        [SerializeField]
        public bool adjustFontSizeToGameObjectScale;
        /// <summary>
        /// When true, fontSize stays as set on the component, but the font, color, character
        /// spacing and line spacing are still taken from the theme.
        /// </summary>
        [SerializeField]
        public bool overrideFontSize;

        protected override void Awake()
        {
            base.Awake();
            // Awake is the only place the callback is added, so the element follows theme changes
            // only if useTheme was true when it woke.
            if (useTheme)
            {
                //Add the element to the theme engine
                WELRERENThemeEngine.AddElementToThemeEngine(this.OnThemedSetup);
            }
        }

        public void OnThemedSetup()
        {
            if (useTheme)
            {
                //Try and set the font asset
                TMP_FontAsset tempFontAsset = WELRERENThemeEngine.GetFontAssetForTextType(textType);
                // A null lookup keeps whatever font the component already has.
                if (tempFontAsset != null)
                {
                    this.font = tempFontAsset;
                }

                //Try and set the text color
                Color32 tempColor = this.color;
                switch (textColor)
                {
                    case WELRERENTextColors.Primary:
                        tempColor = WELRERENThemeEngine.currentTheme.GetBasePrimaryColor;
                        break;
                    case WELRERENTextColors.Secondary:
                        tempColor = WELRERENThemeEngine.currentTheme.GetBaseSecondaryColor;
                        break;
                    case WELRERENTextColors.BlackMax:
                        tempColor = WELRERENThemeEngine.currentTheme.BlackTextColorsDictionary[WELRERENBlackTextColorOpacityLevels.OpacityMax];
                        break;
                    case WELRERENTextColors.BlackMed:
                        tempColor = WELRERENThemeEngine.currentTheme.BlackTextColorsDictionary[WELRERENBlackTextColorOpacityLevels.OpacityMed];
                        break;
                    case WELRERENTextColors.BlackMin:
                        tempColor = WELRERENThemeEngine.currentTheme.BlackTextColorsDictionary[WELRERENBlackTextColorOpacityLevels.OpacityMin];
                        break;
                    case WELRERENTextColors.WhiteMax:
                        tempColor = WELRERENThemeEngine.currentTheme.WhiteTextColorsDictionary[WELRERENWhiteTextColorOpacityLevels.OpacityMax];
                        break;
                    case WELRERENTextColors.WhiteMed:
                        tempColor = WELRERENThemeEngine.currentTheme.WhiteTextColorsDictionary[WELRERENWhiteTextColorOpacityLevels.OpacityMed];
                        break;
                    case WELRERENTextColors.WhiteMin:
                        tempColor = WELRERENThemeEngine.currentTheme.WhiteTextColorsDictionary[WELRERENWhiteTextColorOpacityLevels.OpacityMin];
                        break;
                    // Error and Green are read from WELRERENTheme by type name rather than from
                    // currentTheme, so switching themes does not change them.
                    case WELRERENTextColors.Error:
                        tempColor = WELRERENTheme.ErrorTextColor;
                        break;
                    case WELRERENTextColors.Green:
                        tempColor = WELRERENTheme.GreenTextColor;
                        break;
                }

                this.color = tempColor;

                //Look for the Font Object for this type of text in the current theme
                WELRERENFontObj tempFontObj = WELRERENThemeEngine.currentTheme.WELRERENFontObjDictionary[textType];

                if (!overrideFontSize)
                {
                    if (adjustFontSizeToGameObjectScale)
                    {
                        Vector3 tempTransformLocalScale = transform.lossyScale;
                        Vector3 tempCanvasLocalScale = Vector3.one;

                        // With no canvas, the canvas scale counts as 1, so only the element's own
                        // scale divides the size.
                        if (canvas != null)
                        {
                            tempCanvasLocalScale = canvas.transform.lossyScale;
                        }

                        // Only x and y are averaged; z is ignored. Example: theme size 24, canvas
                        // lossyScale 0.5 and element lossyScale 1.0 (local scale 2 under that
                        // canvas) give 24 × (1/1) × 0.5 = 12. Times the local scale of 2, that
                        // draws as 24 canvas units. An average of 0 makes 1/0 infinite in float
                        // math rather than throwing.
                        float tempAverageTransformScale = (tempTransformLocalScale.x + tempTransformLocalScale.y) / 2;
                        float tempAverageCanvasScale = (tempCanvasLocalScale.x + tempCanvasLocalScale.y) / 2;

                        this.fontSize = tempFontObj.fontSize * (1 / tempAverageTransformScale) * tempAverageCanvasScale;
                    }
                    else
                    {
                        this.fontSize = tempFontObj.fontSize;
                    }
                }

                // Spacing is applied whether or not overrideFontSize is set.
                this.characterSpacing = tempFontObj.characterSpacing;
                this.lineSpacing = tempFontObj.lineHeight;
            }
        }

        protected override void OnDestroy()
        {
            //Remove the element from the theme engine before we destroy it.
            WELRERENThemeEngine.RemoveElementFromThemeEngine(this.OnThemedSetup);
            base.OnDestroy();
        }

        protected void LateUpdate()
        {

        }

    }
}
