/*
 * Declares the callback contract and the enums used to pick font, color and theme entries. The
 * text components pass their OnThemedSetup as the registered callback and use these enum values as
 * dictionary keys and switch cases.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace WELREREN
{
    /// <summary>
    /// Implemented by both text components. Their setup method is what the engine's add and remove
    /// calls receive.
    /// </summary>
    public interface IPSUIThemedElement
    {
        void OnThemedSetup();
    }

    public enum WELRERENIndexInPalette
    {
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        _8,
        _9,
        _10,
        _11,
        _12,
        _13,
        _14,
        _15,
        _16,
        _17,
        _18,
        _19,
        _20,
        _21,
        _22,
        _23,
        _24,
        _25,
        _26,
        _27,
        _28
    }

    public enum WELRERENColorType
    {
        PrimAndSecd,
        Supporting,
        IconsEtc,
        Gradients1,
        Gradients2
    }

    /// <summary>
    /// Used both to look up a font asset and as the key into the theme's font object dictionary.
    /// </summary>
    public enum WELRERENTextType
    {
        Body1,
        Body2,
        Subtitle1,
        Subtitle2,
        Caption,
        Button,
        Overline,
        H1,
        H2,
        H3,
        H4,
        H5,
        H6
    }

    /// <summary>
    /// The text components handle all ten values. Error and Green read statics on WELRERENTheme,
    /// and the rest read currentTheme.
    /// </summary>
    public enum WELRERENTextColors
    {
        Primary,
        Secondary,
        WhiteMax,
        WhiteMed,
        WhiteMin,
        BlackMax,
        BlackMed,
        BlackMin,
        Error,
        Green
    }

    /// <summary>
    /// Used as keys into the theme's white text color dictionary.
    /// </summary>
    public enum WELRERENWhiteTextColorOpacityLevels
    {
        OpacityMax,
        OpacityMed,
        OpacityMin
    }

    public enum WELRERENBlackTextColorOpacityLevels
    {
        OpacityMax,
        OpacityMed,
        OpacityMin
    }

    public enum WELRERENThemes
    {
        ThemeOne,
        ThemeWWCurrent,
        ThemeWOCurrent
    }
}
