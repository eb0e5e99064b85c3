/*
 * Applies theme styling to a world-space TextMeshPro object. It registers OnThemedSetup with
 * WELRERENThemeEngine in Awake when useTheme is on, and removes it in OnDestroy. On each callback
 * it sets the font asset, the color chosen by textColor, and the size and spacing from the font
 * object for textType. The size can be divided by the object's own world scale so the text keeps
 * its intended size however the object is scaled.
 */
using UnityEngine;
using TMPro;

namespace WELREREN
{
    /// <summary>
    /// Runs in edit mode too; the world-space counterpart of WELRERENText, with no canvas term in
    /// the size.
    /// </summary>
    [ExecuteInEditMode]
    public class WELRERENTextMesh : TextMeshPro, IPSUIThemedElement
    {
        /// <summary>
        /// Checked in Awake to decide on registration and again in every callback. It is not
        /// rechecked when changed later, so turning it on after Awake has no effect.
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
        /// Leaves fontSize as authored while still applying font, color and spacing from the theme.
        /// </summary>
        [SerializeField]
        public bool overrideFontSize;

        protected override void Awake()
        {
            base.Awake();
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
                // When the engine returns null for this text type, the existing font is kept.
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
                    // These two come from static members of WELRERENTheme, not from currentTheme,
                    // so they stay the same across themes.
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
                        // lossyScale already includes every parent's scale. With no canvas factor
                        // here, the whole world scale is offset.
                        Vector3 tempTransformLocalScale = transform.lossyScale;

                        // Example: theme size 24 and lossyScale (0.5, 0.5, 1) give an average of
                        // 0.5, so fontSize = 24 × 2 = 48, which draws at the intended size once
                        // shrunk by the transform. z does not count. A zero average yields an
                        // infinite size rather than an exception.
                        float tempAverageTransformScale = (tempTransformLocalScale.x + tempTransformLocalScale.y) / 2;

                        this.fontSize = tempFontObj.fontSize * (1 / tempAverageTransformScale);
                    }
                    else
                    {
                        this.fontSize = tempFontObj.fontSize;
                    }
                }

                // Character and line spacing always come from the theme, even with
                // overrideFontSize on.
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
