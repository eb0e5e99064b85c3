/*
 * Defines the theme data. WELRERENColorInPalette names a colour by palette and index and resolves
 * it against WELRERENThemeEngine.currentTheme, while WELRERENTheme holds the palettes, typography
 * constants and per-style font asset names. Themes come from the ThemeOne and ThemeWWCurrent
 * getters, which build a fresh instance on each read and fill the palettes that the bare
 * constructor leaves null. Lookups do not throw on bad input: a missing palette or index gives
 * opaque black, and a missing current theme gives white. WELRERENFontObj carries size, spacing and
 * line height, built from the constants by static getters into each theme's dictionary.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WELREREN
{
    /// <summary>
    /// Serializable so Unity stores the selector with components such as WELRERENImage; it holds a
    /// palette slot rather than a colour, so the resolved colour follows whichever theme is
    /// current.
    /// </summary>
    [Serializable]
    public class WELRERENColorInPalette
    {
        [SerializeField] public WELRERENColorType colorTyping;
        [SerializeField] public WELRERENIndexInPalette colorIndex;
        /// <summary>
        /// A percentage from 0 to 100, read only when overrideAlphaValue is true, where it replaces
        /// the palette entry's own alpha.
        /// </summary>
        [SerializeField] public int alphaPercent;
        [SerializeField] public bool overrideAlphaValue;

        /// <summary>
        /// Resolved on every read rather than cached, so the result changes as soon as currentTheme
        /// is swapped.
        /// </summary>
        public Color color
        {
            get
            {
                // With no current theme the fallback is white, and the alpha override is not
                // applied.
                if (WELRERENThemeEngine.currentTheme == null)
                    return Color.white;
                Color32 colorInPalette = WELRERENThemeEngine.currentTheme.GetSpecificColor(colorTyping, colorIndex);
                if (overrideAlphaValue)
                    colorInPalette.a = (byte) (alphaPercent * 255f / 100f);
                // The Color32 is widened to a float Color on return.
                return colorInPalette;
            }
        }

        /// <summary>
        /// Leaves overrideAlphaValue false, so the palette entry's alpha is kept.
        /// </summary>
        public WELRERENColorInPalette(WELRERENColorType colorType, WELRERENIndexInPalette colorIndexInPalette)
        {
            this.colorTyping = colorType;
            this.colorIndex = colorIndexInPalette;
        }
        /// <summary>
        /// Sets overrideAlphaValue, so the given percentage always replaces the palette alpha.
        /// </summary>
        public WELRERENColorInPalette(WELRERENColorType colorType, WELRERENIndexInPalette colorIndexInPalette, int alphaPercent)
        {
            this.colorTyping = colorType;
            this.colorIndex = colorIndexInPalette;
            this.overrideAlphaValue = true;
            this.alphaPercent = alphaPercent;
        }

        /// <summary>
        /// Resolves through the color property, so the result depends on currentTheme and is
        /// "#FFFFFF" when there is none.
        /// </summary>
        public static string GetHexForColor(WELRERENColorType pallete, WELRERENIndexInPalette color)
        {
            WELRERENColorInPalette cip = new WELRERENColorInPalette(pallete, color);
            Color32 c = cip.color;
            // Two uppercase hex digits per channel and no alpha; for example a colour of (41, 14,
            // 154) becomes "#290E9A".
            return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }

    /// <summary>
    /// Holds one theme's colours and type settings; only the static factory getters fill in the
    /// palettes, base indices and font asset names.
    /// </summary>
    public class WELRERENTheme
    {
        /// <summary>
        /// Static and shared by every theme, not read from the palettes, so they stay the same when
        /// the theme changes.
        /// </summary>
        public static Color32 ErrorTextColor = new Color32(255, 0, 0, 255);
        public static Color32 GreenTextColor = new Color32(9, 178, 97, 255);
        
        //constants
        public const float Body1FontSize = 48f;
        /// <summary>
        /// Body1 and Subtitle1 share size 48 and differ only in spacing, 1.5 against 0.45; the zero
        /// line heights reach WELRERENFontObj as 0.
        /// </summary>
        public const float Body1CharacterSpacing = 1.5f;
        public const float Body1LineHeight = 0f;
        
        public const float Body2FontSize = 42f;
        public const float Body2CharacterSpacing = 0.75f;
        public const float Body2LineHeight = 30f;
        
        public const float Subtitle1FontSize = 48f;
        public const float Subtitle1CharacterSpacing = 0.45f;
        public const float Subtitle1LineHeight = 0f;
        
        public const float Subtitle2FontSize = 42f;
        public const float Subtitle2CharacterSpacing = 0.3f;
        public const float Subtitle2LineHeight = 0f;
        
        public const float CaptionFontSize = 36f;
        public const float CaptionCharacterSpacing = 1.2f;
        public const float CaptionLineHeight = 0f;
        
        public const float ButtonFontSize = 42f;
        public const float ButtonCharacterSpacing = 0.3f;
        public const float ButtonLineHeight = 0f;
        
        public const float OverlineFontSize = 38f;
        public const float OverlineCharacterSpacing = 6f;
        public const float OverlineLineHeight = 0f;

        /// <summary>
        /// The heading styles define fewer constants: H1 to H5 have no line-height constant and H3
        /// and H5 have no spacing, so the getters below leave those fields at 0.
        /// </summary>
        public const float H1FontSize = 325f;
        public const float H1CharacterSpacing = -4.5f;

        public const float H2FontSize = 180f;
        public const float H2CharacterSpacing = -1.5f;
     
        public const float H3FontSize = 153f;

        public const float H4FontSize = 115f;
        public const float H4CharacterSpacing = 0.75f;
    
        public const float H5FontSize = 32f;

        public const float H6FontSize = 64f;
        public const float H6LineHeight = 0f;
        public const float H6CharacterSpacing = 0.75f;
        
        /// <summary>
        /// Filled by the constructor with one WELRERENFontObj per text type; the field is readonly,
        /// but the dictionary and its objects can still change, and each theme gets its own objects
        /// because the getters build new ones on every call.
        /// </summary>
        public readonly Dictionary<WELRERENTextType, WELRERENFontObj> WELRERENFontObjDictionary;
        
        /// <summary>
        /// Outer index is WELRERENColorType and inner index is WELRERENIndexInPalette, each cast to
        /// int; palettes can differ in length.
        /// </summary>
        List<Color32[]> _colorPalettes;
        /// <summary>
        /// Indices into the PrimAndSecd palette, read by GetBasePrimaryColor and
        /// GetBaseSecondaryColor.
        /// </summary>
        private WELRERENIndexInPalette _basePrimaryColor;
        private WELRERENIndexInPalette _baseSecondaryColor;
        
        /// <summary>
        /// Built by the constructor with three opacity levels each, so unlike the palettes they
        /// exist on every theme, including one made with the bare constructor.
        /// </summary>
        public readonly Dictionary<WELRERENBlackTextColorOpacityLevels, Color32>  BlackTextColorsDictionary;
        public readonly Dictionary<WELRERENWhiteTextColorOpacityLevels, Color32>  WhiteTextColorsDictionary;
        
        /// <summary>
        /// Formatted with the current culture, but every size constant is a whole number, so no
        /// decimal separator appears; H1 gives "325".
        /// </summary>
        public static string GetFontSizeOfType(WELRERENTextType textType)
        {
            switch (textType)
            {
                case WELRERENTextType.Body1:
                    return Body1FontSize.ToString();
                case WELRERENTextType.Body2:
                    return Body2FontSize.ToString();
                case WELRERENTextType.Button:
                    return ButtonFontSize.ToString();
                case WELRERENTextType.Caption:
                    return CaptionFontSize.ToString();
                case WELRERENTextType.H1:
                    return H1FontSize.ToString();
                case WELRERENTextType.H2:
                    return H2FontSize.ToString();
                case WELRERENTextType.H3:
                    return H3FontSize.ToString();
                case WELRERENTextType.H4:
                    return H4FontSize.ToString();
                case WELRERENTextType.H5:
                    return H5FontSize.ToString();
                case WELRERENTextType.H6:
                    return H6FontSize.ToString();
                case WELRERENTextType.Overline:
                    return OverlineFontSize.ToString();
                case WELRERENTextType.Subtitle1:
                    return Subtitle1FontSize.ToString();
                case WELRERENTextType.Subtitle2:
                    return Subtitle2FontSize.ToString();
            }
            // Reached for any type the switch does not list, so unknown types get Body1's size,
            // "48".
            return Body1FontSize.ToString();
        }
        
        /// <summary>
        /// Used as keys by WELRERENThemeEngine's font lookup; set only by the factory getters, so
        /// they are null on a theme made with the bare constructor.
        /// </summary>
        public string Body1FontAssetName { get; private set; }

        public string Body2FontAssetName { get; private set; }

        public string Subtitle1FontAssetName { get; private set; }

        public string Subtitle2FontAssetName { get; private set; }

        public string CaptionFontAssetName { get; private set; }

        public string ButtonFontAssetName { get; private set; }

        public string OverlineFontAssetName { get; private set; }

        public string H1FontAssetName { get; private set; }

        public string H2FontAssetName { get; private set; }

        public string H3FontAssetName { get; private set; }

        public string H4FontAssetName { get; private set; }

        public string H5FontAssetName { get; private set; }

        public string H6FontAssetName { get; private set; }
        
        /// <summary>
        /// Each static FontObj getter builds a new object on every read, so changing a returned
        /// instance never alters the constants or another caller's copy.
        /// </summary>
        public static  WELRERENFontObj H1FontObj
        {
            get
            {
               return new WELRERENFontObj() {fontSize = H1FontSize, characterSpacing = H1CharacterSpacing};
            }
        }
        
        public static  WELRERENFontObj H2FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = H2FontSize, characterSpacing = H2CharacterSpacing};
            }
        }
        
        public static  WELRERENFontObj H3FontObj
        {
            get
            {
                // Only the size is set; spacing and line height stay 0.
                return new WELRERENFontObj() {fontSize = H3FontSize};
            }
        }
        
        public static  WELRERENFontObj H4FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = H4FontSize, characterSpacing = H4CharacterSpacing};
            }
        }
       
        public static  WELRERENFontObj H5FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = H5FontSize};
            }
        }
        
        public static  WELRERENFontObj H6FontObj
        {
            get
            {
                // H6 is the only heading whose object sets all three fields, though its line
                // height is 0.
                return new WELRERENFontObj() {fontSize = H6FontSize, characterSpacing = H6CharacterSpacing, lineHeight = H6LineHeight};
            }
        }

        public static WELRERENFontObj Body1FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = Body1FontSize, characterSpacing = Body1CharacterSpacing, lineHeight = Body1LineHeight};
            }
        }
        
        public static WELRERENFontObj Body2FontObj
        {
            get
            {
                // Sets size and spacing only, so this object's lineHeight is 0.
                return new WELRERENFontObj() {fontSize = Body2FontSize, characterSpacing = Body2CharacterSpacing};
            }
        }
        
        public static WELRERENFontObj Subtitle1FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = Subtitle1FontSize, characterSpacing = Subtitle1CharacterSpacing, lineHeight = Subtitle1LineHeight};
            }
        }
        
        public static WELRERENFontObj Subtitle2FontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = Subtitle2FontSize, characterSpacing = Subtitle2CharacterSpacing, lineHeight = Subtitle2LineHeight};
            }
        }
        
        public static WELRERENFontObj CaptionFontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = CaptionFontSize, characterSpacing = CaptionCharacterSpacing, lineHeight = CaptionLineHeight};
            }
        }
        
        public static WELRERENFontObj ButtonFontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = ButtonFontSize, characterSpacing = ButtonCharacterSpacing, lineHeight = ButtonLineHeight};
            }
        }

        public static WELRERENFontObj OverlineFontObj
        {
            get
            {
                return new WELRERENFontObj() {fontSize = OverlineFontSize, characterSpacing = OverlineCharacterSpacing, lineHeight = OverlineLineHeight};
            }
        }
        
        /// <summary>
        /// Parses an HTML-style colour string such as "#FF0000" with Unity's ColorUtility and
        /// narrows the result to Color32.
        /// </summary>
        public static Color32 GetColor(string hexColorStr)
        {
           ColorUtility.TryParseHtmlString(hexColorStr, out Color color);
           return color;
        }

        /// <summary>
        /// Both read the PrimAndSecd palette at the stored base indices, so they pass the same
        /// bounds check as any other lookup and can yield the opaque-black fallback.
        /// </summary>
        public Color32 GetBasePrimaryColor => GetSpecificColor(WELRERENColorType.PrimAndSecd,_basePrimaryColor);
        public Color32 GetBaseSecondaryColor => GetSpecificColor(WELRERENColorType.PrimAndSecd,_baseSecondaryColor);
        
        
        /// <summary>
        /// Uses the same bounds test as GetSpecificColor; the &amp;&amp; short-circuits, so an
        /// absent palette is never indexed. For a palette of 20 entries Length - 1 is 19, so index
        /// 19 passes and 20 fails.
        /// </summary>
        public bool IsIndexInPalette(WELRERENColorType colorType, WELRERENIndexInPalette indexInPalette)
        {
            return _colorPalettes.Count >( int)colorType &&!(_colorPalettes[(int)colorType].Length-1 < (int)indexInPalette) ;
        }
        
        /// <summary>
        /// An out-of-range type or index returns opaque black instead of throwing; _colorPalettes
        /// must be non-null, which holds only for themes from the factory getters.
        /// </summary>
        public Color32 GetSpecificColor(WELRERENColorType colorType, WELRERENIndexInPalette indexInPalette)
        {
            // The opaque-black fallback differs from the white that WELRERENColorInPalette.color
            // returns when no theme is set.
            Color32 colorToReturn = new Color32(0,0,0,255);
            int colorTypingInt = (int) colorType;
            int colorIndexInt = (int) indexInPalette;
            // Example with ThemeWWCurrent: the palette at list position 3 has 19 entries, so index
            // 18 returns its last colour and index 19 falls back to black.
            if (_colorPalettes.Count >colorTypingInt && _colorPalettes[colorTypingInt].Length-1 >= colorIndexInt)
            {
                // Color32 is a struct, so the caller gets a copy and cannot change the palette
                // through it.
                colorToReturn = _colorPalettes[colorTypingInt][colorIndexInt];
            }
            return colorToReturn;
        }
        
        /// <summary>
        /// Identifies which factory built the theme; both factory getters set it.
        /// </summary>
        public WELRERENThemes Theme { get; set; }

        /// <summary>
        /// Builds a new theme with new palette arrays on each read, so two reads never return the
        /// same instance.
        /// </summary>
        public static WELRERENTheme ThemeOne
        {
            get
            {
                WELRERENTheme theme = new WELRERENTheme();
                theme.Theme = WELRERENThemes.ThemeOne;

                // Two palettes of three identical entries: colour types whose int value is 2 or
                // more, or indices above 2, get the opaque-black fallback from GetSpecificColor.
                theme._colorPalettes = new List<Color32[]>()
                {
                    new[] //should never be used - 0
                    {
                        new Color32(2, 130, 147, 255),
                        new Color32(2, 130, 147, 255),
                        new Color32(2, 130, 147, 255),
                        //Teal
                    },
                    new[] //should never be used  - 1
                    {
                        new Color32(2, 130, 147,255),
                        new Color32(2, 130, 147,255),
                        new Color32(2, 130, 147,255)
                    },
                };

                theme._basePrimaryColor = WELRERENIndexInPalette._4;
                theme._baseSecondaryColor = WELRERENIndexInPalette._1;

                // All styles but H2 share one font asset name; the names only act as keys for the
                // engine's font cache.
                theme.Body1FontAssetName = "Gotham Medium SDF";
                theme.Body2FontAssetName = "Gotham Medium SDF";
                theme.Subtitle1FontAssetName = "Gotham Medium SDF";
                theme.Subtitle2FontAssetName = "Gotham Medium SDF";
                theme.CaptionFontAssetName = "Gotham Medium SDF";
                theme.ButtonFontAssetName = "Gotham Medium SDF";
                theme.OverlineFontAssetName = "Gotham Medium SDF";
                theme.H1FontAssetName = "Gotham Medium SDF";
                theme.H2FontAssetName = "Montserrat-Medium SDF";
                theme.H3FontAssetName = "Gotham Medium SDF";
                theme.H4FontAssetName = "Gotham Medium SDF";
                theme.H5FontAssetName = "Gotham Medium SDF";
                theme.H6FontAssetName = "Gotham Medium SDF";

                return theme;
            }
        }


        /// <summary>
        /// Like ThemeOne, builds a new instance on every read.
        /// </summary>
        public static WELRERENTheme ThemeWWCurrent
        {
            get
            {
                WELRERENTheme theme = new WELRERENTheme();
                theme.Theme = WELRERENThemes.ThemeWWCurrent;

                // Palettes are indexed by colour type, so their order must match the int values of
                // WELRERENColorType.
                theme._colorPalettes = new List<Color32[]>()
                {
                    new[] //Primary and Secondary /Colors - 0
                    {
                        new Color32(41, 14, 154,255), // Primary
                        new Color32(52, 26, 161, 255), // Primary
                        new Color32(65, 36, 185,255), // Primary
                        new Color32(97, 69, 216,255), // Primary
                        new Color32(108, 79, 227,255), // Primary
                        new Color32(128, 102, 235, 255), // Primary
                        new Color32(148, 125, 243, 255), // Primary
                        new Color32(178, 161, 247,255), // Primary - 8

                        new Color32(208, 197, 251, 255), // Primary light
                        new Color32(238, 233, 255, 255), // Primary lightest

                        new Color32(236, 119, 41, 255), // Gold
                        new Color32(243, 159, 52, 255), // Gold
                        new Color32(247, 182, 58, 255), // Gold
                        new Color32(251, 205, 64, 255), // Gold
                        new Color32(253, 223, 67, 255), // Gold
                        new Color32(255, 228, 93,  255), // Gold
                        new Color32(255, 232, 120, 255), // Gold
                        new Color32(255, 239, 157,255), // Gold
                        new Color32(255, 245, 196,255), // Gold
                        new Color32(255, 251, 231,255), // Gold

                    },
                    new[] //Accent Colors - 1
                    {
                        new Color32(94, 42, 214, 255), // Primary variant
                        new Color32(110, 51, 223,255), // Primary variant
                        new Color32(121, 56, 230, 255), // Primary variant

                        new Color32(0, 192, 204,255), // Secondary
                        new Color32(32, 201, 209, 255), // Secondary variant
                        new Color32(76, 211, 216, 255), // Secondary
                        new Color32(128, 224, 226, 255), // Secondary

                        new Color32(32, 201, 209, 255), // Secondary

                        new Color32(0, 225, 240, 255), // Secondary

                        new Color32(255, 250, 175, 255), // Gold
                        new Color32(253, 250, 205, 255), // Gold
                        new Color32(255, 254, 235, 255), // Gold

                        new Color32(255, 75, 97, 255), // Error
                        new Color32(255, 115,130, 255), // Error
                        new Color32(255, 156, 166, 255), // Error
                        new Color32(255, 207, 218, 255), // Error

                        new Color32(153, 67, 255, 255), // Wonder drop color
                        
                    },

                    new[] //Shades Colors - 2
                    {
                        new Color32(255, 255, 255, 255), // Background

                        new Color32(239, 239, 246, 255), // Alt Background

                        new Color32(0, 0, 0, 222), // GrayScale Black 1
                        new Color32(0, 0, 0, 97), // GrayScale Black 2
                        new Color32(0, 0, 0, 138), // GrayScale Black 3

                        new Color32(255, 67, 67, 255), // Error

                        new Color32(102, 0, 187, 255), // Wonder dropColor


                        new Color32(255, 255, 255, 255),  // GrayScale White 1
                        new Color32(255, 255, 255, 97),  // GrayScale White 2
                        new Color32(255, 255, 255, 138),  // GrayScale White 3

                        new Color32(41, 14, 98, 209),  // Scrim Color

                        new Color32(224, 224, 224, 255), // Divider 1
                        new Color32(190, 190, 190, 255), // Divider 2
                        new Color32(151, 151, 151, 255), // Divider 3

                        new Color32(41, 14, 98, 209),  // Scrim Color

                        new Color32(0, 192, 204, 255), // Secondary Iterable Two TextColor
                        new Color32(84, 223, 173, 255), // Secondary Iterable One TextColor


                        new Color32(0, 205, 135, 255), // Correct answer

                        new Color32(34, 31, 32, 255), //Disabled
                        new Color32(230, 69, 69, 255),  //BonusNumberPopupBeforeRoll
                        new Color32(13, 0, 55, 255), //BonusNumberPopupBeforeRoll Gradient Color
                    },
                    new[] //Iterables - 3
                    {
                        new Color32(0, 207,  78, 255), // Spins - 0
                        new Color32(0, 165,  62, 255), // Spins
                        new Color32(87, 65 , 168, 255), // Spins
                        new Color32(99, 72 , 196, 255), // Spins - 3
                        new Color32( 0,  198 , 130, 255), // Coins
                        new Color32( 14,  219 , 145, 255), // Coins
                        new Color32(74,  176 , 253, 255), // Gems
                        new Color32( 107, 114, 255, 255), // Gems
                        new Color32( 150,  235 , 177, 255), // Keyshards - 8
                        new Color32( 87, 231 , 67, 255), // Keyshards
                        new Color32(217, 217, 217, 255), // Gray Scale color tiles
                        new Color32(178, 178, 178, 255), // Gray Scale color tiles

                        new Color32(235, 253, 255, 255), // BoozTextColor
                        new Color32(218, 251, 255, 255), // BizzTextColor
                        new Color32(255, 204, 0, 255), // Error Text Color
                        new Color32(255, 215, 52,  255), // BoozTile
                        new Color32(255, 204, 0, 255), // Word Color
                        new Color32(255, 105, 0, 255), // Word Color

                        new Color32(41, 14, 98, 255), // Spin Color

                    },
                    new[] //Booz and Bizz - 4
                    {
                       new Color32(252, 180,  68, 255), // Boosters
                       new Color32(252,  139 , 98, 255), // Boosters
                       new Color32(253,  115,  156, 255), // Boosters
                       new Color32(240, 82, 115, 255), // Boosters
                       new Color32(61, 211,  236, 255), // Bizz
                       new Color32(0, 181,  222, 255), // Bizz

                       new Color32(255, 107, 107, 255), //Numbers Dropped Text Color
                       new Color32(255, 57, 57, 255), //Gold Numbers Dropped Text Color

                       new Color32(167, 167, 167, 255), // TextColor One
                       new Color32( 126, 126, 126, 255), //TextColor Two
                       new Color32( 235, 253, 255, 255), // BoozTextColor
                       new Color32( 218, 251, 255, 255), // BizzTextColor

                       new Color32(227, 192, 255, 255), // Magic font
                       new Color32(179, 159, 236, 255), // Magic font
                       new Color32(249, 205, 203, 255), // Random font
                       new Color32(247, 156, 133, 255), // Random font
                       new Color32(242, 227 , 153, 255), // Rare font
                       new Color32(255, 186, 109, 255), // Rare font
                       new Color32(255, 130, 130, 255), // Random Color
                       new Color32(255, 119 , 119, 255), // Random Color
                       new Color32(109, 208, 139, 255), // Random word common borderA
                       new Color32(83, 214, 127, 255), // Random word common borderB
                       new Color32(16, 216, 236, 255), // Random word uncommon borderA
                       new Color32(26, 201, 235, 255), // Random word uncommon borderB
                       new Color32(193, 137, 239, 255), // Random word rare borderA
                       new Color32(191, 120, 247, 255), // Random word rare borderB
                       new Color32(26, 209, 200, 255), // Random Keyshard borderA
                       new Color32(6, 206, 190, 255), // Random Keyshard borderB
                       new Color32(108, 226, 246, 255), // Random Diamond borderA
                       new Color32(184, 242, 255, 255), // Random Diamond borderB
                    }
                };

                // The palettes above hold 20, 17, 21, 19 and 30 entries in list order, which
                // bounds the indices GetSpecificColor accepts for each colour type; several shades
                // entries carry alpha below 255, so they draw translucent unless the selector
                // overrides alpha.
                theme._basePrimaryColor = WELRERENIndexInPalette._4;
                theme._baseSecondaryColor = WELRERENIndexInPalette._16;

                // Font asset names differ per style here; GetFontAssetForTextType reads the
                // current theme's name for each text type.
                theme.Body1FontAssetName = "Roboto-Bold SDF";
                theme.Body2FontAssetName = "Roboto-Bold SDF";
                theme.Subtitle1FontAssetName = "Roboto-Bold SDF";
                theme.Subtitle2FontAssetName = "AvenirNext-Medium SDF";
                theme.CaptionFontAssetName = "Roboto-Bold SDF";
                theme.ButtonFontAssetName = "AvenirNext-Medium SDF";
                theme.OverlineFontAssetName = "AvenirNext-Bold SDF";
                theme.H1FontAssetName = "AvenirNext-Regular SDF";
                theme.H2FontAssetName = "ArialRoundedMTBold SDF";
                theme.H3FontAssetName = "AvenirNext-Bold SDF";
                theme.H4FontAssetName = "AvenirNext-Regular SDF";
                theme.H5FontAssetName = "AvenirNext-Medium SDF";
                theme.H6FontAssetName = "AvenirNext-Bold SDF";

                return theme;
            }
        }



        /// <summary>
        /// Sets only the font and text-colour dictionaries; palettes, base indices, font asset
        /// names and Theme are left for the factory getters.
        /// </summary>
        public WELRERENTheme()
        {
            // Holds the same thirteen text types that GetFontSizeOfType handles; indexing it with
            // any other type throws KeyNotFoundException.
            WELRERENFontObjDictionary = new Dictionary<WELRERENTextType, WELRERENFontObj>()
            {
                {WELRERENTextType.H1, H1FontObj},
                {WELRERENTextType.H2, H2FontObj},
                {WELRERENTextType.H3, H3FontObj},
                {WELRERENTextType.H4, H4FontObj},
                {WELRERENTextType.H5, H5FontObj},
                {WELRERENTextType.H6, H6FontObj},
                {WELRERENTextType.Body1, Body1FontObj},
                {WELRERENTextType.Body2, Body2FontObj},
                {WELRERENTextType.Subtitle1, Subtitle1FontObj},
                {WELRERENTextType.Subtitle2, Subtitle2FontObj},
                {WELRERENTextType.Caption, CaptionFontObj},
                {WELRERENTextType.Button, ButtonFontObj},
                {WELRERENTextType.Overline, OverlineFontObj}
            };
            
            // The black entries vary only in alpha, from 222 down to 97.
            BlackTextColorsDictionary  = new Dictionary<WELRERENBlackTextColorOpacityLevels, Color32>()
            {
                {WELRERENBlackTextColorOpacityLevels.OpacityMax, new Color32(0,0,0,222)},
                {WELRERENBlackTextColorOpacityLevels.OpacityMed, new Color32(0,0,0,153)},
                {WELRERENBlackTextColorOpacityLevels.OpacityMin, new Color32(0,0,0,97)},
            };
            
            // The white entries run from fully opaque 255 through 168 down to 97, so both
            // dictionaries share the lowest level.
            WhiteTextColorsDictionary = new Dictionary<WELRERENWhiteTextColorOpacityLevels, Color32>()
            {
                {WELRERENWhiteTextColorOpacityLevels.OpacityMax, new Color32(255,255,255,255)},
                {WELRERENWhiteTextColorOpacityLevels.OpacityMed, new Color32(255,255,255,168)},
                {WELRERENWhiteTextColorOpacityLevels.OpacityMin, new Color32(255,255,255,97)},
            };
        }
    }

    /// <summary>
    /// Plain data holder; the static FontObj getters set only the fields each style has constants
    /// for, so the rest stay 0.
    /// </summary>
    public class WELRERENFontObj
    {
        public float fontSize;
        public float characterSpacing;
        public float lineHeight;
    }
}
