/// <summary>
/// Holds string constants that act as keys for the game's content. Some are full project paths that
/// start with Assets/ and end in an extension that shows the file type: .ttf, .spriteatlas, .png,
/// .asset, .mat or .prefab. The rest are bare names with no folder or extension. The class declares
/// only constants, with no fields, methods or state, so nothing here depends on call order. Code
/// elsewhere reads these strings, and only the string value, not the constant's name, is what that
/// code compares or looks up.
/// </summary>
public class AssetIDs
{
    /// <summary>
    /// The three fa_ entries are full paths ending in .ttf under Assets/Art/Fonts, so the key
    /// records both the folder and the file name. Renaming or moving a font file means editing the
    /// string to match. Because these are const, C# copies each value into every call site at
    /// compile time, so code built against an older value keeps the old string until it is rebuilt.
    /// </summary>
    public const string fa_AsapSemiBold = "Assets/Art/Fonts/fa_AsapSemiBold.ttf";
    public const string fa_AsapBold = "Assets/Art/Fonts/fa_AsapBold.ttf";
    public const string fa_AsapMedium = "Assets/Art/Fonts/fa_AsapMedium.ttf";
    /// <summary>
    /// This atlas is given as a full path ending in .spriteatlas, while the sp_ entries after it
    /// are bare names with no folder or extension. The two kinds of key therefore reach any loader
    /// in different forms, and nothing in this class ties an sp_ name to this atlas or to any
    /// other.
    /// </summary>
    public const string sa_UIAtlas = "Assets/Art/Spritesheets/sa_UIAtlas.spriteatlas";
    /// <summary>
    /// For most sp_ entries the value is the same text as the constant name, so searching the
    /// project for either finds the other. A few entries further down break that match, so read the
    /// string itself before relying on the name.
    /// </summary>
    public const string sp_Ico_Star = "sp_Ico_Star";
    public const string sp_Btn_Blue = "sp_Btn_Blue";
    public const string sp_Ico_FB = "sp_Ico_FB";
    public const string sp_Btn_DarkBlue = "sp_Btn_DarkBlue";
    /// <summary>
    /// Several sp_Btn_ entries come in a plain form and a Clicked form. Examples are
    /// sp_Btn_Facebook further down and this sp_Btn_FacebookClicked, and the Blue, DarkBlue, Grey,
    /// Green and Outline sets. The two halves of a set are not declared side by side, so when one
    /// half is renamed, search the whole class for the other.
    /// </summary>
    public const string sp_Btn_FacebookClicked = "sp_Btn_FacebookClicked";
    public const string sp_Ico_Cross = "sp_Ico_Cross";
    /// <summary>
    /// sp_Bnr_Normal_V2 here and sp_Bnr_Normal further down are two separate strings. Each is its
    /// own key, so editing one has no effect on lookups made with the other.
    /// </summary>
    public const string sp_Bnr_Normal_V2 = "sp_Bnr_Normal_V2";
    public const string sp_Bnr_Curved = "sp_Bnr_Curved";
    public const string sp_Btn_OutlineClicked = "sp_Btn_OutlineClicked";
    public const string sp_Ico_Arrow = "sp_Ico_Arrow";
    public const string sp_Ico_Tag = "sp_Ico_Tag";
    public const string sp_Ico_HomeScreen = "sp_Ico_HomeScreen";
    public const string sp_PurpleGiftBoxBase = "sp_PurpleGiftBoxBase";
    public const string sp_Btn_GreyClicked = "sp_Btn_GreyClicked";
    /// <summary>
    /// sp_Circle256 and sp_Circle64 differ only in their numeric suffix and are two distinct keys.
    /// Keep the digits exactly as written, because nothing here turns the suffix into a size.
    /// </summary>
    public const string sp_Circle256 = "sp_Circle256";
    public const string sp_Ico_lock = "sp_Ico_lock";
    public const string sp_Btn_BrownOutline = "sp_Btn_BrownOutline";
    public const string sp_Btn_Outline = "sp_Btn_Outline";
    public const string sp_Circle64 = "sp_Circle64";
    public const string sp_CircleOutlineThin = "sp_CircleOutlineThin";
    public const string sp_Square = "sp_Square";
    public const string sp_Btn_BlueClicked = "sp_Btn_BlueClicked";
    /// <summary>
    /// This value contains a space before the 1. A C# identifier cannot hold a space, so the
    /// constant name uses an underscore there instead. Any lookup sees the text with the space, so
    /// a key rebuilt from the constant's name would not equal this value. It is also separate from
    /// sp_Ico_Arrow a few lines up.
    /// </summary>
    public const string sp_Ico_Arrow_1 = "sp_Ico_Arrow 1";
    public const string sp_Bnr_Petal2 = "sp_Bnr_Petal2";
    public const string sp_Btn_DarkBlueClicked = "sp_Btn_DarkBlueClicked";
    public const string sp_CircleShadow = "sp_CircleShadow";
    public const string sp_RedGiftBoxLid = "sp_RedGiftBoxLid";
    public const string sp_PurpleGiftBoxLid = "sp_PurpleGiftBoxLid";
    public const string sp_Btn_Grey = "sp_Btn_Grey";
    public const string sp_Ico_Nointernet = "sp_Ico_Nointernet";
    public const string sp_Bnr_Petal1 = "sp_Bnr_Petal1";
    public const string sp_Ico_Tick = "sp_Ico_Tick";
    public const string sp_Ico_Music = "sp_Ico_Music";
    public const string sp_GiftBoxIconRed = "sp_GiftBoxIconRed";
    public const string sp_CircleOutlineThick = "sp_CircleOutlineThick";
    public const string sp_Ico_DLR_White = "sp_Ico_DLR_White";
    public const string sp_Ico_WatchAd = "sp_Ico_WatchAd";
    public const string sp_Btn_Facebook = "sp_Btn_Facebook";
    /// <summary>
    /// This value starts with a lowercase h after sp_, where most neighbours use a capital. The
    /// case is kept exactly as written. Whether a lookup ignores case depends on the code that
    /// reads the key, so copy the string as it stands.
    /// </summary>
    public const string sp_halfStadium_128 = "sp_halfStadium_128";
    public const string sp_Vignette = "sp_Vignette";
    public const string sp_Ico_ButtonAdBanner = "sp_Ico_ButtonAdBanner";
    public const string sp_Ico_Loading = "sp_Ico_Loading";
    public const string sp_Ico_Play = "sp_Ico_Play";
    public const string sp_Ico_Sound = "sp_Ico_Sound";
    public const string sp_Ico_Settings = "sp_Ico_Settings";
    public const string sp_Btn_GreenClicked = "sp_Btn_GreenClicked";
    public const string sp_Ico_Outropin = "sp_Ico_Outropin";
    public const string sp_CircleFaded = "sp_CircleFaded";
    /// <summary>
    /// sp_Ico_Nointernet_Coloured and sp_Ico_Nointernet earlier are two separate keys. The extra
    /// suffix makes a different string, so swapping one constant for the other changes what is
    /// looked up.
    /// </summary>
    public const string sp_Ico_Nointernet_Coloured = "sp_Ico_Nointernet_Coloured";
    public const string sp_Ico_WhiteLine = "sp_Ico_WhiteLine";
    public const string sp_Bnr_tree = "sp_Bnr_tree";
    public const string sp_Bnr_Normal = "sp_Bnr_Normal";
    public const string sp_RedGiftboxBase = "sp_RedGiftboxBase";
    public const string sp_Btn_Green = "sp_Btn_Green";
    public const string sp_Ico_Vibrate = "sp_Ico_Vibrate";
    /// <summary>
    /// The TMP_SpriteAsset folder has two kinds of entry. The two sp_SA_ constants point at .png
    /// files, and CommonSpriteAsset and FTUESpriteAsset on the following lines point at .asset
    /// files. The names differ only by the sp_SA_ prefix, so the extension in the value is the
    /// reliable way to tell which file a constant names.
    /// </summary>
    public const string sp_SA_FTUESpriteAsset = "Assets/Art/TMP_SpriteAsset/sp_SA_FTUESpriteAsset.png";
    public const string sp_SA_CommonSpriteAsset = "Assets/Art/TMP_SpriteAsset/sp_SA_CommonSpriteAsset.png";
    public const string CommonSpriteAsset = "Assets/Art/TMP_SpriteAsset/CommonSpriteAsset.asset";
    public const string FTUESpriteAsset = "Assets/Art/TMP_SpriteAsset/FTUESpriteAsset.asset";
    /// <summary>
    /// DefaultUI and Overlay are full .mat paths under Assets/Materials/UI, and Overlay sits one
    /// folder deeper, in Overlay/Overlay.mat. Moving either material means editing this string,
    /// because the folder path is part of the key.
    /// </summary>
    public const string DefaultUI = "Assets/Materials/UI/DefaultUI.mat";
    public const string Overlay = "Assets/Materials/UI/Overlay/Overlay.mat";
    /// <summary>
    /// These .mat paths run through a folder whose name contains spaces, and those spaces are part
    /// of every key that starts with it. The suffixes _ADD and _AB are kept exactly as written. If
    /// that folder is renamed or moved, every value with the same prefix must be edited together,
    /// including the W1 to W8 particle entries much further down.
    /// </summary>
    public const string Star_ADD = "Assets/Epic Toon FX/Materials/Basics/Star_ADD.mat";
    public const string glow2_ADD = "Assets/Epic Toon FX/Materials/Basics/glow2_ADD.mat";
    public const string circle_AB = "Assets/Epic Toon FX/Materials/Basics/circle_AB.mat";
    public const string glow1_ADD = "Assets/Epic Toon FX/Materials/Basics/glow1_ADD.mat";
    public const string lightray1_ADD = "Assets/Epic Toon FX/Materials/Basics/lightray1_ADD.mat";
    public const string wave3_ADD = "Assets/Epic Toon FX/Materials/Basics/wave3_ADD.mat";
    public const string sparkle2_ADD = "Assets/Epic Toon FX/Materials/Basics/sparkle2_ADD.mat";
    /// <summary>
    /// JewelNotifPrefab is a full .prefab path under Assets/Prefab/Common, while AdBanner further
    /// down sits directly under Assets/Prefab. Both differ from the pf_ entries, which are bare
    /// names with no folder or extension.
    /// </summary>
    public const string JewelNotifPrefab = "Assets/Prefab/Common/JewelNotifPrefab.prefab";
    public const string LeafPetals = "Assets/Epic Toon FX/Materials/Misc/LeafPetals.mat";
    /// <summary>
    /// LeafSprite points at a .png under a Textures folder, while LeafPetals just above points at a
    /// .mat under Materials/Misc. They are different files of different types, even though they
    /// share the leaf theme in their names.
    /// </summary>
    public const string LeafSprite = "Assets/Epic Toon FX/Textures/LeafSprite.png";
    public const string magic_orb2_ADD = "Assets/Epic Toon FX/Materials/Misc/Magic/magic_orb2_ADD.mat";
    /// <summary>
    /// magic_orb2 and magic_orb2_ADD differ only by a suffix, but they point at different files.
    /// This one is a .png under Textures, and the one above is a .mat under Materials/Misc/Magic.
    /// Mixing them up gives a key for the wrong file type.
    /// </summary>
    public const string magic_orb2 = "Assets/Epic Toon FX/Textures/magic_orb2.png";
    /// <summary>
    /// From here most entries are bare names with no Assets/ prefix and no extension. Full paths
    /// come back only for sa_TransitionAtlas, sa_DailyChallengeAtlas, OutlineMaterial, the W1 to W8
    /// particle materials and AdBanner, so check each value rather than assuming one form for a
    /// whole block.
    /// </summary>
    public const string screenManagerDictionary = "screenManagerDictionary";
    public const string UISystem = "UISystem";
    public const string GameplayScreen = "GameplayScreen";
    public const string Game = "Game";
    /// <summary>
    /// The pf_ entries from here on are bare names. JewelNotifPrefab and AdBanner, whose values end
    /// in .prefab, are the only ones that carry a file path.
    /// </summary>
    public const string pf_Tile = "pf_Tile";
    public const string PowerupGlow = "PowerupGlow";
    /// <summary>
    /// The sa_ entries are not uniform. sa_UIAtlas, sa_TransitionAtlas and sa_DailyChallengeAtlas
    /// hold full .spriteatlas paths, while this one and the Sagamap, Reward, HomeScreen and
    /// Leaderboard atlas entries hold bare names. The two groups reach a reader of these keys in
    /// different forms.
    /// </summary>
    public const string sa_GameplayAtlas = "sa_GameplayAtlas";
    public const string sp_GP_PowerupDisabled = "sp_GP_PowerupDisabled";
    public const string sp_GP_EventTile_1 = "sp_GP_EventTile_1";
    public const string sp_ZG_Lotus = "sp_ZG_Lotus";
    public const string sp_Obs_HiddenSymbol = "sp_Obs_HiddenSymbol";
    public const string sp_GP_PowerupEnabled = "sp_GP_PowerupEnabled";
    /// <summary>
    /// sp_GP_Tile_0 and sp_GP_Tile_1 pair up the same way as sp_GP_TileRack_0/1 and
    /// sp_GP_TileRackShiny_0/1. Each half of a pair is declared in a different place, so a change
    /// to one means finding its partner by search.
    /// </summary>
    public const string sp_GP_Tile_0 = "sp_GP_Tile_0";
    public const string sp_ZG_Petal = "sp_ZG_Petal";
    public const string sp_GP_HandFinger = "sp_GP_HandFinger";
    public const string sp_GP_HandMain = "sp_GP_HandMain";
    public const string sp_GP_TileRack_1 = "sp_GP_TileRack_1";
    /// <summary>
    /// Checked entry by entry, the variant0 tile symbol values cover every index from 0 through 18,
    /// and the variant1 block further down covers the same 0 through 18. Neither block is in
    /// numeric order. For example, variant0_15 is first and variant0_9 is last. To add index 19 or
    /// to confirm a given index exists, search for it rather than reading the last line.
    /// </summary>
    public const string sp_Tile_symbols_variant0_15 = "sp_Tile_symbols_variant0_15";
    public const string sp_Tile_symbols_variant0_14 = "sp_Tile_symbols_variant0_14";
    public const string sp_Tile_symbols_variant0_17 = "sp_Tile_symbols_variant0_17";
    public const string sp_Tile_symbols_variant0_16 = "sp_Tile_symbols_variant0_16";
    public const string sp_Tile_symbols_variant0_11 = "sp_Tile_symbols_variant0_11";
    public const string sp_Tile_symbols_variant0_10 = "sp_Tile_symbols_variant0_10";
    public const string sp_Tile_symbols_variant0_13 = "sp_Tile_symbols_variant0_13";
    public const string sp_Tile_symbols_variant0_12 = "sp_Tile_symbols_variant0_12";
    public const string sp_Tile_symbols_variant0_18 = "sp_Tile_symbols_variant0_18";
    public const string sp_Tile_symbols_variant0_6 = "sp_Tile_symbols_variant0_6";
    public const string sp_Tile_symbols_variant0_7 = "sp_Tile_symbols_variant0_7";
    public const string sp_Tile_symbols_variant0_4 = "sp_Tile_symbols_variant0_4";
    public const string sp_Tile_symbols_variant0_5 = "sp_Tile_symbols_variant0_5";
    public const string sp_Tile_symbols_variant0_2 = "sp_Tile_symbols_variant0_2";
    public const string sp_Tile_symbols_variant0_3 = "sp_Tile_symbols_variant0_3";
    public const string sp_Tile_symbols_variant0_0 = "sp_Tile_symbols_variant0_0";
    public const string sp_Tile_symbols_variant0_1 = "sp_Tile_symbols_variant0_1";
    public const string sp_Tile_symbols_variant0_8 = "sp_Tile_symbols_variant0_8";
    public const string sp_Tile_symbols_variant0_9 = "sp_Tile_symbols_variant0_9";
    public const string sp_GP_Tile_1 = "sp_GP_Tile_1";
    public const string sp_GP_TileRackShiny_1 = "sp_GP_TileRackShiny_1";
    /// <summary>
    /// The variant1 symbols are declared from 18 down to 0 but not strictly in sequence. Each value
    /// repeats its constant name, so sp_Tile_symbols_variant1_7 holds exactly that text.
    /// </summary>
    public const string sp_Tile_symbols_variant1_18 = "sp_Tile_symbols_variant1_18";
    public const string sp_Tile_symbols_variant1_12 = "sp_Tile_symbols_variant1_12";
    public const string sp_Tile_symbols_variant1_13 = "sp_Tile_symbols_variant1_13";
    public const string sp_Tile_symbols_variant1_10 = "sp_Tile_symbols_variant1_10";
    public const string sp_Tile_symbols_variant1_11 = "sp_Tile_symbols_variant1_11";
    public const string sp_Tile_symbols_variant1_16 = "sp_Tile_symbols_variant1_16";
    public const string sp_Tile_symbols_variant1_17 = "sp_Tile_symbols_variant1_17";
    public const string sp_Tile_symbols_variant1_14 = "sp_Tile_symbols_variant1_14";
    public const string sp_Tile_symbols_variant1_15 = "sp_Tile_symbols_variant1_15";
    public const string sp_Tile_symbols_variant1_9 = "sp_Tile_symbols_variant1_9";
    public const string sp_Tile_symbols_variant1_8 = "sp_Tile_symbols_variant1_8";
    public const string sp_Tile_symbols_variant1_7 = "sp_Tile_symbols_variant1_7";
    public const string sp_Tile_symbols_variant1_6 = "sp_Tile_symbols_variant1_6";
    public const string sp_Tile_symbols_variant1_5 = "sp_Tile_symbols_variant1_5";
    public const string sp_Tile_symbols_variant1_4 = "sp_Tile_symbols_variant1_4";
    public const string sp_Tile_symbols_variant1_3 = "sp_Tile_symbols_variant1_3";
    public const string sp_Tile_symbols_variant1_2 = "sp_Tile_symbols_variant1_2";
    public const string sp_Tile_symbols_variant1_1 = "sp_Tile_symbols_variant1_1";
    public const string sp_Tile_symbols_variant1_0 = "sp_Tile_symbols_variant1_0";
    public const string sp_GP_TileRack_0 = "sp_GP_TileRack_0";
    public const string sp_GP_TileRackShiny_0 = "sp_GP_TileRackShiny_0";
    public const string sp_GP_TutorialBg = "sp_GP_TutorialBg";
    /// <summary>
    /// game_lose through tile_match use lowercase snake_case values, and later entries such as
    /// reward_grant, game_start, bg_music and button_click follow the same style. game_lose and
    /// game_lose_retry are two distinct keys, even though one is a prefix of the other.
    /// </summary>
    public const string game_lose = "game_lose";
    public const string game_lose_retry = "game_lose_retry";
    public const string game_win = "game_win";
    public const string magic_powerup = "magic_powerup";
    public const string shuffle_powerup = "shuffle_powerup";
    public const string tile_settle = "tile_settle";
    public const string tile_tap = "tile_tap";
    public const string undo_powerup = "undo_powerup";
    public const string tile_match = "tile_match";
    /// <summary>
    /// TileMatch and tile_match a line above differ in case and in the underscore. They are two
    /// separate strings and are not interchangeable.
    /// </summary>
    public const string TileMatch = "TileMatch";
    public const string StreakViewController = "StreakViewController";
    public const string ZenPointHolder = "ZenPointHolder";
    public const string ZenPoint = "ZenPoint";
    public const string ZenPointCount = "ZenPointCount";
    public const string PowerUpToster = "PowerUpToster";
    public const string PowerUpUnlock = "PowerUpUnlock";
    public const string pf_HiddenSymbol = "pf_HiddenSymbol";
    public const string pf_PowerUpIcon = "pf_PowerUpIcon";
    /// <summary>
    /// The constant name ends in _0 but its value has no suffix. sp_GP_EventTile_1 does keep its _1
    /// in the value. Only the string here reaches a lookup, so renaming this constant leaves the
    /// key unchanged, and editing the value changes what is looked up.
    /// </summary>
    public const string sp_GP_EventTile_0 = "sp_GP_EventTile";
    public const string TileTap_FX = "TileTap_FX";
    /// <summary>
    /// Checked across this block and sp_GB_GameBg0 much further down, the plain GameBg values cover
    /// 0 through 32, plus sp_GB_GameBgDC. They are declared out of order, with 18 first and 31
    /// after 32, so confirm a number by search before adding a new one.
    /// </summary>
    public const string sp_GB_GameBg18 = "sp_GB_GameBg18";
    public const string sp_GB_GameBg1 = "sp_GB_GameBg1";
    public const string sp_GB_GameBg17 = "sp_GB_GameBg17";
    public const string sp_GB_GameBg16 = "sp_GB_GameBg16";
    public const string sp_GB_GameBg15 = "sp_GB_GameBg15";
    public const string sp_GB_GameBg14 = "sp_GB_GameBg14";
    public const string sp_GB_GameBg13 = "sp_GB_GameBg13";
    public const string sp_GB_GameBg12 = "sp_GB_GameBg12";
    public const string sp_GB_GameBg11 = "sp_GB_GameBg11";
    public const string sp_GB_GameBg10 = "sp_GB_GameBg10";
    public const string sp_GB_GameBg9 = "sp_GB_GameBg9";
    public const string sp_GB_GameBg8 = "sp_GB_GameBg8";
    public const string sp_GB_GameBg7 = "sp_GB_GameBg7";
    public const string sp_GB_GameBg6 = "sp_GB_GameBg6";
    public const string sp_GB_GameBg5 = "sp_GB_GameBg5";
    public const string sp_GB_GameBg4 = "sp_GB_GameBg4";
    public const string sp_GB_GameBg3 = "sp_GB_GameBg3";
    public const string sp_GB_GameBg2 = "sp_GB_GameBg2";
    public const string sp_GB_GameBg20 = "sp_GB_GameBg20";
    public const string sp_GB_GameBg19 = "sp_GB_GameBg19";
    /// <summary>
    /// sp_GB_GameBgDC uses the letters DC in place of a number. Any code that builds GameBg keys
    /// from an integer cannot produce this one, so it has to be referenced through this constant or
    /// its literal text.
    /// </summary>
    public const string sp_GB_GameBgDC = "sp_GB_GameBgDC";
    public const string sp_GB_GameBg21 = "sp_GB_GameBg21";
    public const string sp_GB_GameBg22 = "sp_GB_GameBg22";
    public const string sp_GB_GameBg24 = "sp_GB_GameBg24";
    public const string sp_GB_GameBg23 = "sp_GB_GameBg23";
    public const string sp_GB_GameBg25 = "sp_GB_GameBg25";
    public const string sp_GB_GameBg26 = "sp_GB_GameBg26";
    public const string sp_GB_GameBg27 = "sp_GB_GameBg27";
    public const string sp_GB_GameBg28 = "sp_GB_GameBg28";
    public const string sp_GB_GameBg29 = "sp_GB_GameBg29";
    public const string sp_GB_GameBg30 = "sp_GB_GameBg30";
    public const string sp_GB_GameBg32 = "sp_GB_GameBg32";
    public const string sp_GB_GameBg31 = "sp_GB_GameBg31";
    /// <summary>
    /// The _Variant2 backgrounds cover 1 through 32, each as a separate key from its plain
    /// counterpart. For example, sp_GB_GameBg14 and sp_GB_GameBg14_Variant2 are two distinct
    /// strings. The order is scattered, so search before adding one.
    /// </summary>
    public const string sp_GB_GameBg14_Variant2 = "sp_GB_GameBg14_Variant2";
    public const string sp_GB_GameBg11_Variant2 = "sp_GB_GameBg11_Variant2";
    public const string sp_GB_GameBg2_Variant2 = "sp_GB_GameBg2_Variant2";
    public const string sp_GB_GameBg8_Variant2 = "sp_GB_GameBg8_Variant2";
    public const string sp_GB_GameBg12_Variant2 = "sp_GB_GameBg12_Variant2";
    public const string sp_GB_GameBg7_Variant2 = "sp_GB_GameBg7_Variant2";
    public const string sp_GB_GameBg13_Variant2 = "sp_GB_GameBg13_Variant2";
    public const string sp_GB_GameBg1_Variant2 = "sp_GB_GameBg1_Variant2";
    public const string sp_GB_GameBg15_Variant2 = "sp_GB_GameBg15_Variant2";
    public const string sp_GB_GameBg6_Variant2 = "sp_GB_GameBg6_Variant2";
    public const string sp_GB_GameBg9_Variant2 = "sp_GB_GameBg9_Variant2";
    public const string sp_GB_GameBg5_Variant2 = "sp_GB_GameBg5_Variant2";
    public const string sp_GB_GameBg4_Variant2 = "sp_GB_GameBg4_Variant2";
    public const string sp_GB_GameBg10_Variant2 = "sp_GB_GameBg10_Variant2";
    public const string sp_GB_GameBg3_Variant2 = "sp_GB_GameBg3_Variant2";
    public const string sp_GB_GameBg21_Variant2 = "sp_GB_GameBg21_Variant2";
    public const string sp_GB_GameBg18_Variant2 = "sp_GB_GameBg18_Variant2";
    public const string sp_GB_GameBg16_Variant2 = "sp_GB_GameBg16_Variant2";
    public const string sp_GB_GameBg20_Variant2 = "sp_GB_GameBg20_Variant2";
    public const string sp_GB_GameBg22_Variant2 = "sp_GB_GameBg22_Variant2";
    public const string sp_GB_GameBg17_Variant2 = "sp_GB_GameBg17_Variant2";
    public const string sp_GB_GameBg19_Variant2 = "sp_GB_GameBg19_Variant2";
    public const string sp_GB_GameBg23_Variant2 = "sp_GB_GameBg23_Variant2";
    public const string sp_GB_GameBg25_Variant2 = "sp_GB_GameBg25_Variant2";
    public const string sp_GB_GameBg31_Variant2 = "sp_GB_GameBg31_Variant2";
    public const string sp_GB_GameBg24_Variant2 = "sp_GB_GameBg24_Variant2";
    public const string sp_GB_GameBg30_Variant2 = "sp_GB_GameBg30_Variant2";
    public const string sp_GB_GameBg28_Variant2 = "sp_GB_GameBg28_Variant2";
    public const string sp_GB_GameBg29_Variant2 = "sp_GB_GameBg29_Variant2";
    public const string sp_GB_GameBg32_Variant2 = "sp_GB_GameBg32_Variant2";
    public const string sp_GB_GameBg26_Variant2 = "sp_GB_GameBg26_Variant2";
    public const string sp_GB_GameBg27_Variant2 = "sp_GB_GameBg27_Variant2";
    /// <summary>
    /// Chapter config keys follow the form ContentId{n}Chapter{m}ConfigData. Checked line by line,
    /// each of ContentId0, ContentId1 and ContentId2 has chapters 1 through 32. For example,
    /// content id 2 and chapter 7 give ContentId2Chapter7ConfigData. Adding chapter 33 for all
    /// three ids takes three new constants, and the interleaved order means the new lines can go
    /// anywhere in the block.
    /// </summary>
    public const string ContentId1Chapter18ConfigData = "ContentId1Chapter18ConfigData";
    public const string ContentId1Chapter10ConfigData = "ContentId1Chapter10ConfigData";
    public const string ContentId1Chapter17ConfigData = "ContentId1Chapter17ConfigData";
    public const string ContentId2Chapter3ConfigData = "ContentId2Chapter3ConfigData";
    public const string ContentId2Chapter7ConfigData = "ContentId2Chapter7ConfigData";
    public const string ContentId2Chapter6ConfigData = "ContentId2Chapter6ConfigData";
    public const string ContentId1Chapter14ConfigData = "ContentId1Chapter14ConfigData";
    public const string ContentId1Chapter4ConfigData = "ContentId1Chapter4ConfigData";
    public const string ContentId1Chapter6ConfigData = "ContentId1Chapter6ConfigData";
    public const string ContentId1Chapter2ConfigData = "ContentId1Chapter2ConfigData";
    public const string ContentId1Chapter7ConfigData = "ContentId1Chapter7ConfigData";
    public const string ContentId1Chapter3ConfigData = "ContentId1Chapter3ConfigData";
    public const string ContentId1Chapter16ConfigData = "ContentId1Chapter16ConfigData";
    public const string ContentId1Chapter15ConfigData = "ContentId1Chapter15ConfigData";
    public const string ContentId1Chapter5ConfigData = "ContentId1Chapter5ConfigData";
    public const string ContentId0Chapter17ConfigData = "ContentId0Chapter17ConfigData";
    public const string ContentId2Chapter5ConfigData = "ContentId2Chapter5ConfigData";
    public const string ContentId2Chapter15ConfigData = "ContentId2Chapter15ConfigData";
    public const string ContentId2Chapter10ConfigData = "ContentId2Chapter10ConfigData";
    public const string ContentId1Chapter12ConfigData = "ContentId1Chapter12ConfigData";
    /// <summary>
    /// Variant1Level1DesignData and Variant0Level1DesignData sit inside the chapter block but use a
    /// different pattern. They name level design data per variant, not per content id and chapter.
    /// </summary>
    public const string Variant1Level1DesignData = "Variant1Level1DesignData";
    public const string Variant0Level1DesignData = "Variant0Level1DesignData";
    public const string ContentId2Chapter16ConfigData = "ContentId2Chapter16ConfigData";
    public const string ContentId1Chapter13ConfigData = "ContentId1Chapter13ConfigData";
    public const string ContentId2Chapter14ConfigData = "ContentId2Chapter14ConfigData";
    public const string ContentId0Chapter18ConfigData = "ContentId0Chapter18ConfigData";
    public const string ContentId1Chapter1ConfigData = "ContentId1Chapter1ConfigData";
    public const string ContentId1Chapter11ConfigData = "ContentId1Chapter11ConfigData";
    public const string ContentId2Chapter9ConfigData = "ContentId2Chapter9ConfigData";
    public const string ContentId2Chapter11ConfigData = "ContentId2Chapter11ConfigData";
    public const string ContentId2Chapter12ConfigData = "ContentId2Chapter12ConfigData";
    public const string ContentId1Chapter8ConfigData = "ContentId1Chapter8ConfigData";
    public const string ContentId1Chapter9ConfigData = "ContentId1Chapter9ConfigData";
    public const string ContentId2Chapter8ConfigData = "ContentId2Chapter8ConfigData";
    public const string ContentId0Chapter10ConfigData = "ContentId0Chapter10ConfigData";
    public const string ContentId0Chapter2ConfigData = "ContentId0Chapter2ConfigData";
    public const string ContentId0Chapter1ConfigData = "ContentId0Chapter1ConfigData";
    public const string ContentId0Chapter3ConfigData = "ContentId0Chapter3ConfigData";
    public const string ContentId0Chapter14ConfigData = "ContentId0Chapter14ConfigData";
    public const string ContentId0Chapter9ConfigData = "ContentId0Chapter9ConfigData";
    public const string ContentId0Chapter12ConfigData = "ContentId0Chapter12ConfigData";
    public const string ContentId0Chapter11ConfigData = "ContentId0Chapter11ConfigData";
    public const string ContentId0Chapter5ConfigData = "ContentId0Chapter5ConfigData";
    public const string ContentId0Chapter8ConfigData = "ContentId0Chapter8ConfigData";
    public const string ContentId0Chapter7ConfigData = "ContentId0Chapter7ConfigData";
    public const string ContentId0Chapter13ConfigData = "ContentId0Chapter13ConfigData";
    public const string ContentId0Chapter15ConfigData = "ContentId0Chapter15ConfigData";
    public const string ContentId0Chapter16ConfigData = "ContentId0Chapter16ConfigData";
    public const string ContentId0Chapter6ConfigData = "ContentId0Chapter6ConfigData";
    public const string ContentId0Chapter4ConfigData = "ContentId0Chapter4ConfigData";
    public const string ContentId2Chapter4ConfigData = "ContentId2Chapter4ConfigData";
    public const string ContentId2Chapter1ConfigData = "ContentId2Chapter1ConfigData";
    public const string ContentId2Chapter13ConfigData = "ContentId2Chapter13ConfigData";
    public const string ContentId2Chapter2ConfigData = "ContentId2Chapter2ConfigData";
    public const string ContentId2Chapter17ConfigData = "ContentId2Chapter17ConfigData";
    public const string ContentId2Chapter18ConfigData = "ContentId2Chapter18ConfigData";
    public const string ContentId2Chapter20ConfigData = "ContentId2Chapter20ConfigData";
    public const string ContentId2Chapter19ConfigData = "ContentId2Chapter19ConfigData";
    public const string ContentId1Chapter20ConfigData = "ContentId1Chapter20ConfigData";
    public const string ContentId1Chapter19ConfigData = "ContentId1Chapter19ConfigData";
    /// <summary>
    /// From chapter 19 onward the entries come in groups, with all three content ids for one or two
    /// chapters declared together, in id order 2, 1, 0. The values still follow the same
    /// ContentId{n}Chapter{m}ConfigData form as the scattered entries above.
    /// </summary>
    public const string ContentId0Chapter20ConfigData = "ContentId0Chapter20ConfigData";
    public const string ContentId0Chapter19ConfigData = "ContentId0Chapter19ConfigData";
    public const string ContentId2Chapter22ConfigData = "ContentId2Chapter22ConfigData";
    public const string ContentId2Chapter21ConfigData = "ContentId2Chapter21ConfigData";
    public const string ContentId1Chapter22ConfigData = "ContentId1Chapter22ConfigData";
    public const string ContentId1Chapter21ConfigData = "ContentId1Chapter21ConfigData";
    public const string ContentId0Chapter22ConfigData = "ContentId0Chapter22ConfigData";
    public const string ContentId0Chapter21ConfigData = "ContentId0Chapter21ConfigData";
    public const string ContentId2Chapter24ConfigData = "ContentId2Chapter24ConfigData";
    public const string ContentId2Chapter23ConfigData = "ContentId2Chapter23ConfigData";
    public const string ContentId1Chapter24ConfigData = "ContentId1Chapter24ConfigData";
    public const string ContentId1Chapter23ConfigData = "ContentId1Chapter23ConfigData";
    public const string ContentId0Chapter24ConfigData = "ContentId0Chapter24ConfigData";
    public const string ContentId0Chapter23ConfigData = "ContentId0Chapter23ConfigData";
    public const string ContentId2Chapter25ConfigData = "ContentId2Chapter25ConfigData";
    public const string ContentId1Chapter25ConfigData = "ContentId1Chapter25ConfigData";
    public const string ContentId0Chapter25ConfigData = "ContentId0Chapter25ConfigData";
    public const string ContentId2Chapter26ConfigData = "ContentId2Chapter26ConfigData";
    public const string ContentId1Chapter26ConfigData = "ContentId1Chapter26ConfigData";
    public const string ContentId0Chapter26ConfigData = "ContentId0Chapter26ConfigData";
    public const string ContentId2Chapter27ConfigData = "ContentId2Chapter27ConfigData";
    public const string ContentId1Chapter27ConfigData = "ContentId1Chapter27ConfigData";
    public const string ContentId0Chapter27ConfigData = "ContentId0Chapter27ConfigData";
    public const string ContentId2Chapter28ConfigData = "ContentId2Chapter28ConfigData";
    public const string ContentId1Chapter28ConfigData = "ContentId1Chapter28ConfigData";
    public const string ContentId0Chapter28ConfigData = "ContentId0Chapter28ConfigData";
    public const string ContentId2Chapter29ConfigData = "ContentId2Chapter29ConfigData";
    public const string ContentId1Chapter29ConfigData = "ContentId1Chapter29ConfigData";
    public const string ContentId0Chapter29ConfigData = "ContentId0Chapter29ConfigData";
    public const string ContentId2Chapter30ConfigData = "ContentId2Chapter30ConfigData";
    public const string ContentId1Chapter30ConfigData = "ContentId1Chapter30ConfigData";
    public const string ContentId0Chapter30ConfigData = "ContentId0Chapter30ConfigData";
    public const string ContentId2Chapter32ConfigData = "ContentId2Chapter32ConfigData";
    public const string ContentId2Chapter31ConfigData = "ContentId2Chapter31ConfigData";
    public const string ContentId1Chapter32ConfigData = "ContentId1Chapter32ConfigData";
    public const string ContentId1Chapter31ConfigData = "ContentId1Chapter31ConfigData";
    public const string ContentId0Chapter32ConfigData = "ContentId0Chapter32ConfigData";
    public const string ContentId0Chapter31ConfigData = "ContentId0Chapter31ConfigData";
    /// <summary>
    /// LoadingScreen and DcLoadingscreen differ in more than the Dc prefix: the second writes
    /// screen with a lowercase s. Keep the casing exactly as written when the value is used
    /// elsewhere.
    /// </summary>
    public const string LoadingScreen = "LoadingScreen";
    public const string DcLoadingscreen = "DcLoadingscreen";
    public const string BonusLevelTransitionScreen = "BonusLevelTransitionScreen";
    /// <summary>
    /// The transition atlas is a full .spriteatlas path, like sa_UIAtlas at the top. The sp_TS_
    /// entries that follow are bare names.
    /// </summary>
    public const string sa_TransitionAtlas = "Assets/Art/Spritesheets/sa_TransitionAtlas.spriteatlas";
    public const string sp_TS_Branch = "sp_TS_Branch";
    public const string sp_TS_Leaf = "sp_TS_Leaf";
    public const string sp_TS_Flower = "sp_TS_Flower";
    /// <summary>
    /// Settings_popup uses an underscore and a lowercase p, unlike the PascalCase popup names after
    /// it. Its value matches its constant name exactly, so the spelling here is the key.
    /// </summary>
    public const string Settings_popup = "Settings_popup";
    public const string WebViewPopup = "WebViewPopup";
    public const string CheatPopup = "CheatPopup";
    public const string LevelCompletePopup = "LevelCompletePopup";
    /// <summary>
    /// toggle_switch and popup_close follow the lowercase snake_case style of the earlier game_ and
    /// tile_ entries, not the PascalCase of the popup names around them.
    /// </summary>
    public const string toggle_switch = "toggle_switch";
    public const string popup_close = "popup_close";
    public const string RateUsPopup = "RateUsPopup";
    public const string StarRatingPopup = "StarRatingPopup";
    public const string HowToPlayPopup = "HowToPlayPopup";
    public const string ExitPopup = "ExitPopup";
    public const string DailyLoginRewardPopup = "DailyLoginRewardPopup";
    public const string ForceUpdatePopup = "ForceUpdatePopup";
    public const string LoginPopup = "LoginPopup";
    /// <summary>
    /// PowerupStorePopupVariant1 and PowerupStorePopupVariant2 are two separate keys.
    /// LevelCompletePopupVariant1 a few lines down is likewise separate from the plain
    /// LevelCompletePopup above, so choosing a variant means choosing a different constant.
    /// </summary>
    public const string PowerupStorePopupVariant1 = "PowerupStorePopupVariant1";
    public const string PowerupStorePopupVariant2 = "PowerupStorePopupVariant2";
    public const string pf_LeaderBoard_HowToPlay = "pf_LeaderBoard_HowToPlay";
    public const string pf_LeaderBoardIntroPopup = "pf_LeaderBoardIntroPopup";
    public const string pf_LeaderBoard_Popup = "pf_LeaderBoard_Popup";
    public const string pf_LeaderBoardNamePopup = "pf_LeaderBoardNamePopup";
    public const string LevelCompletePopupVariant1 = "LevelCompletePopupVariant1";
    /// <summary>
    /// The three AllChaptersConfigData keys end in _v2, _v0 and _v1, declared in that order. The
    /// suffix is part of each string, and nothing here selects one of them.
    /// </summary>
    public const string AllChaptersConfigData_v2 = "AllChaptersConfigData_v2";
    public const string AllChaptersConfigData_v0 = "AllChaptersConfigData_v0";
    public const string AllChaptersConfigData_v1 = "AllChaptersConfigData_v1";
    public const string RandomPlayerNameConfig = "RandomPlayerNameConfig";
    public const string NodeGiftBox = "NodeGiftBox";
    public const string NodePath = "NodePath";
    /// <summary>
    /// The saga map atlas is a bare name, unlike the full-path sa_UIAtlas. The sp_SM_ entries that
    /// follow are also bare names, with paired forms such as sp_SM_CloudBlocker and
    /// sp_SM_CloudBlockerTint.
    /// </summary>
    public const string sa_SagamapSpriteAtlas = "sa_SagamapSpriteAtlas";
    public const string sp_SM_NodeYellow = "sp_SM_NodeYellow";
    public const string sp_SM_CurvePath = "sp_SM_CurvePath";
    public const string sp_SM_CloudBlocker = "sp_SM_CloudBlocker";
    public const string sp_SM_NodeGreen = "sp_SM_NodeGreen";
    public const string sp_SM_NodeWhite = "sp_SM_NodeWhite";
    public const string sp_SM_NodeCompleted = "sp_SM_NodeCompleted";
    public const string sp_SM_CloudBlockerTint = "sp_SM_CloudBlockerTint";
    public const string LLPScene = "LLPScene";
    public const string SagamapScreen = "SagamapScreen";
    public const string CloudSeparator = "CloudSeparator";
    public const string CollectablesPopup = "CollectablesPopup";
    public const string Hand = "Hand";
    public const string OverlayStyleTutorial = "OverlayStyleTutorial";
    public const string TutorialInfo = "TutorialInfo";
    public const string TutorialCamera = "TutorialCamera";
    /// <summary>
    /// The reward atlas is a bare name, and the three entries after it reuse the sp_GP_ prefix of
    /// the gameplay group. Sharing a prefix does not tie them to sa_GameplayAtlas, since nothing in
    /// this class links an sp_ key to an atlas.
    /// </summary>
    public const string sa_RewardAtlas = "sa_RewardAtlas";
    public const string sp_GP_Undo = "sp_GP_Undo";
    public const string sp_GP_Wand = "sp_GP_Wand";
    public const string sp_GP_Shuffle = "sp_GP_Shuffle";
    public const string reward_grant = "reward_grant";
    public const string RewardIcon = "RewardIcon";
    public const string LeafFall = "LeafFall";
    public const string LeafBlastLeft = "LeafBlastLeft";
    public const string FireFlies = "FireFlies";
    public const string LeafBlastRight = "LeafBlastRight";
    public const string game_start = "game_start";
    public const string bg_music = "bg_music";
    public const string button_click = "button_click";
    /// <summary>
    /// Master, like LevelDifficultyConfigManager and AllDailyChallengeConfigData after it, is a
    /// bare name whose value equals its constant name.
    /// </summary>
    public const string Master = "Master";
    public const string LevelDifficultyConfigManager = "LevelDifficultyConfigManager";
    public const string AllDailyChallengeConfigData = "AllDailyChallengeConfigData";
    public const string DailyChallenge = "DailyChallenge";
    public const string DailyChallengeScreen = "DailyChallengeScreen";
    public const string DailyChallengeHowToPlayPopup = "DailyChallengeHowToPlayPopup";
    public const string DailychallengeIntroPopup = "DailychallengeIntroPopup";
    public const string IntroBackground = "IntroBackground";
    public const string SparkleTrail = "SparkleTrail";
    public const string MagicDust = "MagicDust";
    public const string StickerUnlockBackground = "StickerUnlockBackground";
    /// <summary>
    /// The daily challenge atlas is a full .spriteatlas path, unlike most later sa_ entries, while
    /// the sp_DC_ names that follow are bare.
    /// </summary>
    public const string sa_DailyChallengeAtlas = "Assets/Art/Spritesheets/sa_DailyChallengeAtlas.spriteatlas";
    public const string sp_DC_Intro = "sp_DC_Intro";
    public const string sp_DC_TimerClock = "sp_DC_TimerClock";
    public const string sp_DC_HowToPlay = "sp_DC_HowToPlay";
    public const string sp_DC_Tutorial1 = "sp_DC_Tutorial1";
    public const string sp_DC_Tutorial2 = "sp_DC_Tutorial2";
    public const string sp_DC_LockIco = "sp_DC_LockIco";
    public const string sp_DC_Tutorial3 = "sp_DC_Tutorial3";
    public const string sp_DC_TimerHand = "sp_DC_TimerHand";
    public const string sp_DC_IntroPattern = "sp_DC_IntroPattern";
    public const string LockedPage = "LockedPage";
    /// <summary>
    /// OutlineMaterial is a full .mat path under Assets/Materials/ShaderGraph, a different folder
    /// from the UI materials near the top, so moving it means editing this string.
    /// </summary>
    public const string OutlineMaterial = "Assets/Materials/ShaderGraph/OutlineMaterial.mat";
    public const string DownloadingPage = "DownloadingPage";
    /// <summary>
    /// Checked across the whole class, the WeekNStickerPage, WeekNConfigData and WNPatternParticles
    /// keys each cover weeks 1 through 16. The WN_PatternHolder keys cover weeks 1 through 8. Week
    /// numbers in these values have no leading zero, so week 4 is Week4StickerPage and week 12 is
    /// Week12StickerPage.
    /// </summary>
    public const string Week4StickerPage = "Week4StickerPage";
    public const string Week5StickerPage = "Week5StickerPage";
    public const string Week7StickerPage = "Week7StickerPage";
    public const string Week6StickerPage = "Week6StickerPage";
    public const string Week8StickerPage = "Week8StickerPage";
    public const string Week6ConfigData = "Week6ConfigData";
    /// <summary>
    /// W5_PatternHolder has an underscore after the week number, but W5PatternParticles does not.
    /// The two spellings are part of their keys, so building one name from the other by swapping
    /// the suffix would not match.
    /// </summary>
    public const string W5_PatternHolder = "W5_PatternHolder";
    public const string W8PatternParticles = "W8PatternParticles";
    public const string Week5ConfigData = "Week5ConfigData";
    public const string W4PatternParticles = "W4PatternParticles";
    public const string W7_PatternHolder = "W7_PatternHolder";
    public const string W4_PatternHolder = "W4_PatternHolder";
    public const string W6PatternParticles = "W6PatternParticles";
    public const string W5PatternParticles = "W5PatternParticles";
    public const string W8_PatternHolder = "W8_PatternHolder";
    public const string Week8ConfigData = "Week8ConfigData";
    public const string W7PatternParticles = "W7PatternParticles";
    public const string W6_PatternHolder = "W6_PatternHolder";
    public const string Week7ConfigData = "Week7ConfigData";
    public const string Week4ConfigData = "Week4ConfigData";
    /// <summary>
    /// The W4 to W8 particle materials, like W1 to W3 further down, are full .mat paths under the
    /// same folder as the other effect materials. W9 to W12 later on are bare names instead.
    /// </summary>
    public const string W4Particle = "Assets/Epic Toon FX/Materials/Misc/W4Particle.mat";
    public const string W5Particle = "Assets/Epic Toon FX/Materials/Misc/W5Particle.mat";
    public const string W6Particle = "Assets/Epic Toon FX/Materials/Misc/W6Particle.mat";
    public const string W7Particle = "Assets/Epic Toon FX/Materials/Misc/W7Particle.mat";
    public const string W8Particle = "Assets/Epic Toon FX/Materials/Misc/W8Particle.mat";
    /// <summary>
    /// Checked week by week, each of weeks 1 through 16 has sticker keys numbered 1 through 7, in
    /// the form sp_DC_W{week}Sticker{n}. For example, week 4 sticker 3 is sp_DC_W4Sticker3. Several
    /// weeks are declared in descending or mixed order, as in the W8 run just below.
    /// </summary>
    public const string sp_DC_W4Sticker1 = "sp_DC_W4Sticker1";
    public const string sp_DC_W4Sticker2 = "sp_DC_W4Sticker2";
    public const string sp_DC_W4Sticker3 = "sp_DC_W4Sticker3";
    public const string sp_DC_W4Sticker4 = "sp_DC_W4Sticker4";
    public const string sp_DC_W4Sticker5 = "sp_DC_W4Sticker5";
    public const string sp_DC_W4Sticker6 = "sp_DC_W4Sticker6";
    public const string sp_DC_W4Sticker7 = "sp_DC_W4Sticker7";
    public const string sp_DC_W8Sticker7 = "sp_DC_W8Sticker7";
    public const string sp_DC_W8Sticker6 = "sp_DC_W8Sticker6";
    public const string sp_DC_W8Sticker5 = "sp_DC_W8Sticker5";
    public const string sp_DC_W8Sticker4 = "sp_DC_W8Sticker4";
    public const string sp_DC_W8Sticker3 = "sp_DC_W8Sticker3";
    public const string sp_DC_W8Sticker2 = "sp_DC_W8Sticker2";
    public const string sp_DC_W8Sticker1 = "sp_DC_W8Sticker1";
    public const string sp_DC_W7Sticker7 = "sp_DC_W7Sticker7";
    public const string sp_DC_W7Sticker6 = "sp_DC_W7Sticker6";
    public const string sp_DC_W7Sticker5 = "sp_DC_W7Sticker5";
    public const string sp_DC_W7Sticker4 = "sp_DC_W7Sticker4";
    public const string sp_DC_W7Sticker3 = "sp_DC_W7Sticker3";
    public const string sp_DC_W7Sticker2 = "sp_DC_W7Sticker2";
    public const string sp_DC_W7Sticker1 = "sp_DC_W7Sticker1";
    public const string sp_DC_W5Sticker7 = "sp_DC_W5Sticker7";
    public const string sp_DC_W5Sticker6 = "sp_DC_W5Sticker6";
    public const string sp_DC_W5Sticker5 = "sp_DC_W5Sticker5";
    public const string sp_DC_W5Sticker4 = "sp_DC_W5Sticker4";
    public const string sp_DC_W5Sticker3 = "sp_DC_W5Sticker3";
    public const string sp_DC_W5Sticker2 = "sp_DC_W5Sticker2";
    public const string sp_DC_W5Sticker1 = "sp_DC_W5Sticker1";
    public const string sp_DC_W6Sticker4 = "sp_DC_W6Sticker4";
    public const string sp_DC_W6Sticker2 = "sp_DC_W6Sticker2";
    public const string sp_DC_W6Sticker5 = "sp_DC_W6Sticker5";
    public const string sp_DC_W6Sticker7 = "sp_DC_W6Sticker7";
    public const string sp_DC_W6Sticker6 = "sp_DC_W6Sticker6";
    public const string sp_DC_W6Sticker1 = "sp_DC_W6Sticker1";
    public const string sp_DC_W6Sticker3 = "sp_DC_W6Sticker3";
    public const string Week9ConfigData = "Week9ConfigData";
    public const string Week10ConfigData = "Week10ConfigData";
    public const string Week11ConfigData = "Week11ConfigData";
    public const string Week12ConfigData = "Week12ConfigData";
    public const string W9PatternParticles = "W9PatternParticles";
    public const string W10PatternParticles = "W10PatternParticles";
    public const string W11PatternParticles = "W11PatternParticles";
    public const string W12PatternParticles = "W12PatternParticles";
    public const string Week9StickerPage = "Week9StickerPage";
    public const string Week10StickerPage = "Week10StickerPage";
    public const string Week11StickerPage = "Week11StickerPage";
    public const string Week12StickerPage = "Week12StickerPage";
    /// <summary>
    /// Unlike W1Particle through W8Particle, which hold .mat paths, W9Particle through W12Particle
    /// hold bare names equal to their constant names. Code that reads particle keys by week
    /// therefore receives both forms.
    /// </summary>
    public const string W9Particle = "W9Particle";
    public const string W10Particle = "W10Particle";
    public const string W11Particle = "W11Particle";
    public const string W12Particle = "W12Particle";
    /// <summary>
    /// The W9 to W12 sticker keys are declared in ascending order, 1 through 7 for each week. The
    /// W13 to W16 blocks after them are shuffled.
    /// </summary>
    public const string sp_DC_W9Sticker1 = "sp_DC_W9Sticker1";
    public const string sp_DC_W9Sticker2 = "sp_DC_W9Sticker2";
    public const string sp_DC_W9Sticker3 = "sp_DC_W9Sticker3";
    public const string sp_DC_W9Sticker4 = "sp_DC_W9Sticker4";
    public const string sp_DC_W9Sticker5 = "sp_DC_W9Sticker5";
    public const string sp_DC_W9Sticker6 = "sp_DC_W9Sticker6";
    public const string sp_DC_W9Sticker7 = "sp_DC_W9Sticker7";
    public const string sp_DC_W10Sticker1 = "sp_DC_W10Sticker1";
    public const string sp_DC_W10Sticker2 = "sp_DC_W10Sticker2";
    public const string sp_DC_W10Sticker3 = "sp_DC_W10Sticker3";
    public const string sp_DC_W10Sticker4 = "sp_DC_W10Sticker4";
    public const string sp_DC_W10Sticker5 = "sp_DC_W10Sticker5";
    public const string sp_DC_W10Sticker6 = "sp_DC_W10Sticker6";
    public const string sp_DC_W10Sticker7 = "sp_DC_W10Sticker7";
    public const string sp_DC_W11Sticker1 = "sp_DC_W11Sticker1";
    public const string sp_DC_W11Sticker2 = "sp_DC_W11Sticker2";
    public const string sp_DC_W11Sticker3 = "sp_DC_W11Sticker3";
    public const string sp_DC_W11Sticker4 = "sp_DC_W11Sticker4";
    public const string sp_DC_W11Sticker5 = "sp_DC_W11Sticker5";
    public const string sp_DC_W11Sticker6 = "sp_DC_W11Sticker6";
    public const string sp_DC_W11Sticker7 = "sp_DC_W11Sticker7";
    public const string sp_DC_W12Sticker1 = "sp_DC_W12Sticker1";
    public const string sp_DC_W12Sticker2 = "sp_DC_W12Sticker2";
    public const string sp_DC_W12Sticker3 = "sp_DC_W12Sticker3";
    public const string sp_DC_W12Sticker4 = "sp_DC_W12Sticker4";
    public const string sp_DC_W12Sticker5 = "sp_DC_W12Sticker5";
    public const string sp_DC_W12Sticker6 = "sp_DC_W12Sticker6";
    public const string sp_DC_W12Sticker7 = "sp_DC_W12Sticker7";
    /// <summary>
    /// The W13 to W16 sticker runs are out of order. For example, W13 starts at Sticker2 and W14 at
    /// Sticker3. Each week still has all seven numbers, so search by name before adding an eighth.
    /// </summary>
    public const string sp_DC_W13Sticker2 = "sp_DC_W13Sticker2";
    public const string sp_DC_W13Sticker1 = "sp_DC_W13Sticker1";
    public const string sp_DC_W13Sticker3 = "sp_DC_W13Sticker3";
    public const string sp_DC_W13Sticker6 = "sp_DC_W13Sticker6";
    public const string sp_DC_W13Sticker4 = "sp_DC_W13Sticker4";
    public const string sp_DC_W13Sticker5 = "sp_DC_W13Sticker5";
    public const string sp_DC_W13Sticker7 = "sp_DC_W13Sticker7";
    public const string sp_DC_W14Sticker3 = "sp_DC_W14Sticker3";
    public const string sp_DC_W14Sticker5 = "sp_DC_W14Sticker5";
    public const string sp_DC_W14Sticker1 = "sp_DC_W14Sticker1";
    public const string sp_DC_W14Sticker4 = "sp_DC_W14Sticker4";
    public const string sp_DC_W14Sticker2 = "sp_DC_W14Sticker2";
    public const string sp_DC_W14Sticker7 = "sp_DC_W14Sticker7";
    public const string sp_DC_W14Sticker6 = "sp_DC_W14Sticker6";
    public const string sp_DC_W15Sticker4 = "sp_DC_W15Sticker4";
    public const string sp_DC_W15Sticker7 = "sp_DC_W15Sticker7";
    public const string sp_DC_W15Sticker1 = "sp_DC_W15Sticker1";
    public const string sp_DC_W15Sticker2 = "sp_DC_W15Sticker2";
    public const string sp_DC_W15Sticker6 = "sp_DC_W15Sticker6";
    public const string sp_DC_W15Sticker3 = "sp_DC_W15Sticker3";
    public const string sp_DC_W15Sticker5 = "sp_DC_W15Sticker5";
    public const string sp_DC_W16Sticker1 = "sp_DC_W16Sticker1";
    public const string sp_DC_W16Sticker5 = "sp_DC_W16Sticker5";
    public const string sp_DC_W16Sticker4 = "sp_DC_W16Sticker4";
    public const string sp_DC_W16Sticker6 = "sp_DC_W16Sticker6";
    public const string sp_DC_W16Sticker7 = "sp_DC_W16Sticker7";
    public const string sp_DC_W16Sticker2 = "sp_DC_W16Sticker2";
    public const string sp_DC_W16Sticker3 = "sp_DC_W16Sticker3";
    /// <summary>
    /// The Week13 to Week16 sticker pages, pattern particles and config data are declared in
    /// descending week order. They follow the same key forms as weeks 4 to 12.
    /// </summary>
    public const string Week15StickerPage = "Week15StickerPage";
    public const string Week14StickerPage = "Week14StickerPage";
    public const string Week13StickerPage = "Week13StickerPage";
    public const string Week16StickerPage = "Week16StickerPage";
    public const string W16PatternParticles = "W16PatternParticles";
    public const string W15PatternParticles = "W15PatternParticles";
    public const string W14PatternParticles = "W14PatternParticles";
    public const string W13PatternParticles = "W13PatternParticles";
    public const string Week16ConfigData = "Week16ConfigData";
    public const string Week15ConfigData = "Week15ConfigData";
    public const string Week14ConfigData = "Week14ConfigData";
    public const string Week13ConfigData = "Week13ConfigData";
    /// <summary>
    /// The week 1 to 3 sticker, pattern and config keys are declared here, after week 16. They use
    /// the same forms as the other weeks, with particle materials as full .mat paths like weeks 4
    /// to 8.
    /// </summary>
    public const string Week1StickerPage = "Week1StickerPage";
    public const string Week3StickerPage = "Week3StickerPage";
    public const string Week2StickerPage = "Week2StickerPage";
    public const string W1PatternParticles = "W1PatternParticles";
    public const string W3PatternParticles = "W3PatternParticles";
    public const string W2PatternParticles = "W2PatternParticles";
    public const string W1_PatternHolder = "W1_PatternHolder";
    public const string W2_PatternHolder = "W2_PatternHolder";
    public const string W3_PatternHolder = "W3_PatternHolder";
    public const string Week1ConfigData = "Week1ConfigData";
    public const string Week3ConfigData = "Week3ConfigData";
    public const string Week2ConfigData = "Week2ConfigData";
    public const string W1Particle = "Assets/Epic Toon FX/Materials/Misc/W1Particle.mat";
    public const string W2Particle = "Assets/Epic Toon FX/Materials/Misc/W2Particle.mat";
    public const string W3Particle = "Assets/Epic Toon FX/Materials/Misc/W3Particle.mat";
    public const string sp_DC_W1Sticker2 = "sp_DC_W1Sticker2";
    public const string sp_DC_W1Sticker4 = "sp_DC_W1Sticker4";
    public const string sp_DC_W1Sticker6 = "sp_DC_W1Sticker6";
    public const string sp_DC_W1Sticker7 = "sp_DC_W1Sticker7";
    public const string sp_DC_W1Sticker5 = "sp_DC_W1Sticker5";
    public const string sp_DC_W1Sticker3 = "sp_DC_W1Sticker3";
    public const string sp_DC_W1Sticker1 = "sp_DC_W1Sticker1";
    public const string sp_DC_W3Sticker1 = "sp_DC_W3Sticker1";
    public const string sp_DC_W3Sticker2 = "sp_DC_W3Sticker2";
    public const string sp_DC_W3Sticker3 = "sp_DC_W3Sticker3";
    public const string sp_DC_W3Sticker4 = "sp_DC_W3Sticker4";
    public const string sp_DC_W3Sticker5 = "sp_DC_W3Sticker5";
    public const string sp_DC_W3Sticker6 = "sp_DC_W3Sticker6";
    public const string sp_DC_W3Sticker7 = "sp_DC_W3Sticker7";
    public const string sp_DC_W2Sticker1 = "sp_DC_W2Sticker1";
    public const string sp_DC_W2Sticker2 = "sp_DC_W2Sticker2";
    public const string sp_DC_W2Sticker3 = "sp_DC_W2Sticker3";
    public const string sp_DC_W2Sticker5 = "sp_DC_W2Sticker5";
    public const string sp_DC_W2Sticker6 = "sp_DC_W2Sticker6";
    public const string sp_DC_W2Sticker7 = "sp_DC_W2Sticker7";
    public const string sp_DC_W2Sticker4 = "sp_DC_W2Sticker4";
    /// <summary>
    /// PrivacyPolicy and PrivacyPolicyScreen are two separate keys, in the same way as LevelEditor
    /// and LevelEditorScreen just below. The shorter name is not a prefix that expands into the
    /// longer one.
    /// </summary>
    public const string PrivacyPolicy = "PrivacyPolicy";
    public const string PrivacyPolicyScreen = "PrivacyPolicyScreen";
    /// <summary>
    /// AdBanner is a full .prefab path directly under Assets/Prefab, so it is a file-path key, like
    /// JewelNotifPrefab near the top and unlike the pf_ names.
    /// </summary>
    public const string AdBanner = "Assets/Prefab/AdBanner.prefab";
    public const string LevelEditor = "LevelEditor";
    public const string LevelEditorScreen = "LevelEditorScreen";
    public const string Homescreen = "Homescreen";
    /// <summary>
    /// sp_GB_GameBg0 sits here, far from the GameBg1 to GameBg32 block. It has no _Variant2
    /// counterpart among the background keys.
    /// </summary>
    public const string sp_GB_GameBg0 = "sp_GB_GameBg0";
    public const string pf_Hamster = "pf_Hamster";
    public const string pf_Trunk = "pf_Trunk";
    /// <summary>
    /// The home screen atlas is a bare name. Its sp_MH_ entries number the butterfly keys from 0 to
    /// 3 but the leaf keys from 1 to 4, so the starting index differs between the two runs.
    /// </summary>
    public const string sa_HomeScreenSpriteAtlas = "sa_HomeScreenSpriteAtlas";
    public const string sp_MH_Branch = "sp_MH_Branch";
    public const string sp_MH_Leaf_2 = "sp_MH_Leaf_2";
    public const string sp_MH_ButterFly_Sprite_3 = "sp_MH_ButterFly_Sprite_3";
    public const string sp_MH_ButterFly_Sprite_2 = "sp_MH_ButterFly_Sprite_2";
    public const string sp_MH_ButterFly_Sprite_1 = "sp_MH_ButterFly_Sprite_1";
    public const string sp_MH_ButterFly_Sprite_0 = "sp_MH_ButterFly_Sprite_0";
    public const string sp_MH_Leaf_3 = "sp_MH_Leaf_3";
    public const string sp_MH_Leaf_1 = "sp_MH_Leaf_1";
    public const string sp_MH_ProgressHolder = "sp_MH_ProgressHolder";
    public const string sp_MH_Leaf_4 = "sp_MH_Leaf_4";
    public const string IAPInfo = "IAPInfo";
    public const string Events_LB_Particle = "Events_LB_Particle";
    public const string pf_LeaderBoard_HUD = "pf_LeaderBoard_HUD";
    /// <summary>
    /// The constant name has no underscore between Leaderboard and Atlas, but the value does:
    /// sa_Leaderboard_Atlas. Only the value reaches a lookup, so text copied from the constant name
    /// would not match it.
    /// </summary>
    public const string sa_LeaderboardAtlas = "sa_Leaderboard_Atlas";
    /// <summary>
    /// The medal and giftbox keys each run 1 through 3, declared in mixed order alongside the
    /// sp_LB_ entries. sp_LB_ArrowUp and sp_LB_ArrowDown are two separate keys.
    /// </summary>
    public const string sp_Leaderboard_medal_1 = "sp_Leaderboard_medal_1";
    public const string sp_LB_Toaster_Tip = "sp_LB_Toaster_Tip";
    public const string sp_LB_HUD_Homescreen = "sp_LB_HUD_Homescreen";
    public const string sp_LB_Toaster = "sp_LB_Toaster";
    public const string sp_Leaderboard_medal_3 = "sp_Leaderboard_medal_3";
    public const string sp_StarGlow = "sp_StarGlow";
    public const string sp_Leaderboard_giftbox_3 = "sp_Leaderboard_giftbox_3";
    public const string sp_LB_Star = "sp_LB_Star";
    public const string sp_LB_ArrowDown = "sp_LB_ArrowDown";
    public const string sp_Leaderboard_medal_2 = "sp_Leaderboard_medal_2";
    public const string sp_Leaderboard_giftbox_1 = "sp_Leaderboard_giftbox_1";
    public const string sp_Leaderboard_giftbox_2 = "sp_Leaderboard_giftbox_2";
    public const string sp_LB_ArrowUp = "sp_LB_ArrowUp";
    public const string pf_StarIcon = "pf_StarIcon";
    public const string pf_LeaderBoard_PlayerInfo = "pf_LeaderBoard_PlayerInfo";
    public const string pf_LeaderboardScoreHolder = "pf_LeaderboardScoreHolder";
    /// <summary>
    /// Checked across this block, the PolaroidBg keys cover 1 through 32 in a plain form and in a
    /// _Variant2 form, with no 0 and no DC entry. The two forms are interleaved in no numeric
    /// order.
    /// </summary>
    public const string sp_GB_PolaroidBg20_Variant2 = "sp_GB_PolaroidBg20_Variant2";
    public const string sp_GB_PolaroidBg2 = "sp_GB_PolaroidBg2";
    public const string sp_GB_PolaroidBg2_Variant2 = "sp_GB_PolaroidBg2_Variant2";
    public const string sp_GB_PolaroidBg8 = "sp_GB_PolaroidBg8";
    public const string sp_GB_PolaroidBg16_Variant2 = "sp_GB_PolaroidBg16_Variant2";
    public const string sp_GB_PolaroidBg16 = "sp_GB_PolaroidBg16";
    public const string sp_GB_PolaroidBg22 = "sp_GB_PolaroidBg22";
    public const string sp_GB_PolaroidBg9 = "sp_GB_PolaroidBg9";
    public const string sp_GB_PolaroidBg27 = "sp_GB_PolaroidBg27";
    public const string sp_GB_PolaroidBg5 = "sp_GB_PolaroidBg5";
    public const string sp_GB_PolaroidBg11 = "sp_GB_PolaroidBg11";
    public const string sp_GB_PolaroidBg12_Variant2 = "sp_GB_PolaroidBg12_Variant2";
    public const string sp_GB_PolaroidBg32 = "sp_GB_PolaroidBg32";
    public const string sp_GB_PolaroidBg17_Variant2 = "sp_GB_PolaroidBg17_Variant2";
    public const string sp_GB_PolaroidBg29 = "sp_GB_PolaroidBg29";
    public const string sp_GB_PolaroidBg8_Variant2 = "sp_GB_PolaroidBg8_Variant2";
    public const string sp_GB_PolaroidBg14 = "sp_GB_PolaroidBg14";
    public const string sp_GB_PolaroidBg1 = "sp_GB_PolaroidBg1";
    public const string sp_GB_PolaroidBg14_Variant2 = "sp_GB_PolaroidBg14_Variant2";
    public const string sp_GB_PolaroidBg25 = "sp_GB_PolaroidBg25";
    public const string sp_GB_PolaroidBg3_Variant2 = "sp_GB_PolaroidBg3_Variant2";
    public const string sp_GB_PolaroidBg23_Variant2 = "sp_GB_PolaroidBg23_Variant2";
    public const string sp_GB_PolaroidBg5_Variant2 = "sp_GB_PolaroidBg5_Variant2";
    public const string sp_GB_PolaroidBg15_Variant2 = "sp_GB_PolaroidBg15_Variant2";
    public const string sp_GB_PolaroidBg26 = "sp_GB_PolaroidBg26";
    public const string sp_GB_PolaroidBg6_Variant2 = "sp_GB_PolaroidBg6_Variant2";
    public const string sp_GB_PolaroidBg4 = "sp_GB_PolaroidBg4";
    public const string sp_GB_PolaroidBg10 = "sp_GB_PolaroidBg10";
    public const string sp_GB_PolaroidBg12 = "sp_GB_PolaroidBg12";
    public const string sp_GB_PolaroidBg17 = "sp_GB_PolaroidBg17";
    public const string sp_GB_PolaroidBg20 = "sp_GB_PolaroidBg20";
    public const string sp_GB_PolaroidBg13_Variant2 = "sp_GB_PolaroidBg13_Variant2";
    public const string sp_GB_PolaroidBg22_Variant2 = "sp_GB_PolaroidBg22_Variant2";
    public const string sp_GB_PolaroidBg23 = "sp_GB_PolaroidBg23";
    public const string sp_GB_PolaroidBg3 = "sp_GB_PolaroidBg3";
    public const string sp_GB_PolaroidBg28 = "sp_GB_PolaroidBg28";
    public const string sp_GB_PolaroidBg13 = "sp_GB_PolaroidBg13";
    public const string sp_GB_PolaroidBg21_Variant2 = "sp_GB_PolaroidBg21_Variant2";
    public const string sp_GB_PolaroidBg31 = "sp_GB_PolaroidBg31";
    public const string sp_GB_PolaroidBg24 = "sp_GB_PolaroidBg24";
    public const string sp_GB_PolaroidBg1_Variant2 = "sp_GB_PolaroidBg1_Variant2";
    public const string sp_GB_PolaroidBg19 = "sp_GB_PolaroidBg19";
    public const string sp_GB_PolaroidBg15 = "sp_GB_PolaroidBg15";
    public const string sp_GB_PolaroidBg30 = "sp_GB_PolaroidBg30";
    public const string sp_GB_PolaroidBg4_Variant2 = "sp_GB_PolaroidBg4_Variant2";
    public const string sp_GB_PolaroidBg18_Variant2 = "sp_GB_PolaroidBg18_Variant2";
    public const string sp_GB_PolaroidBg19_Variant2 = "sp_GB_PolaroidBg19_Variant2";
    public const string sp_GB_PolaroidBg7 = "sp_GB_PolaroidBg7";
    public const string sp_GB_PolaroidBg21 = "sp_GB_PolaroidBg21";
    public const string sp_GB_PolaroidBg7_Variant2 = "sp_GB_PolaroidBg7_Variant2";
    public const string sp_GB_PolaroidBg18 = "sp_GB_PolaroidBg18";
    public const string sp_GB_PolaroidBg10_Variant2 = "sp_GB_PolaroidBg10_Variant2";
    public const string sp_GB_PolaroidBg9_Variant2 = "sp_GB_PolaroidBg9_Variant2";
    public const string sp_GB_PolaroidBg6 = "sp_GB_PolaroidBg6";
    public const string sp_GB_PolaroidBg11_Variant2 = "sp_GB_PolaroidBg11_Variant2";
    public const string sp_GB_PolaroidBg31_Variant2 = "sp_GB_PolaroidBg31_Variant2";
    public const string sp_GB_PolaroidBg28_Variant2 = "sp_GB_PolaroidBg28_Variant2";
    public const string sp_GB_PolaroidBg30_Variant2 = "sp_GB_PolaroidBg30_Variant2";
    public const string sp_GB_PolaroidBg32_Variant2 = "sp_GB_PolaroidBg32_Variant2";
    public const string sp_GB_PolaroidBg29_Variant2 = "sp_GB_PolaroidBg29_Variant2";
    public const string sp_GB_PolaroidBg26_Variant2 = "sp_GB_PolaroidBg26_Variant2";
    public const string sp_GB_PolaroidBg27_Variant2 = "sp_GB_PolaroidBg27_Variant2";
    public const string sp_GB_PolaroidBg24_Variant2 = "sp_GB_PolaroidBg24_Variant2";
    public const string sp_GB_PolaroidBg25_Variant2 = "sp_GB_PolaroidBg25_Variant2";
    /// <summary>
    /// TimerHolder and the pf_GoldenTile entries after it are bare names whose values equal their
    /// constant names.
    /// </summary>
    public const string TimerHolder = "TimerHolder";
    /// <summary>
    /// The five pf_GoldenTile keys share a prefix but are separate strings. pf_GoldenTile is itself
    /// a prefix of the other four, so code that matches keys by prefix rather than by equality
    /// would select all five.
    /// </summary>
    public const string pf_GoldenTile_States = "pf_GoldenTile_States";
    public const string pf_GoldenTileScoreHolder = "pf_GoldenTileScoreHolder";
    public const string pf_GoldenTileIcon = "pf_GoldenTileIcon";
    public const string pf_GoldenTile = "pf_GoldenTile";
    public const string pf_GoldenTile_Toaster = "pf_GoldenTile_Toaster";
}
