/// <summary>
/// Holds asset group names as compile-time string constants, so callers can name a group without
/// typing a string literal. Each value is the same as its member name. The daily challenge groups
/// run from DCWeek1 to DCWeek16, and their declaration order has no effect because each one is read
/// by name. Const values are copied into the code that uses them when it is compiled, so changing a
/// value means rebuilding that code too.
/// </summary>
public class AssetGroupIDs
{
    public const string common_clip = "common_clip";
    public const string LoadingScreen = "LoadingScreen";
    public const string background_image = "background_image";
    public const string Sagamap = "Sagamap";
    public const string common_particle = "common_particle";
    public const string sagamapAudio = "sagamapAudio";
    public const string game_start = "game_start";
    public const string settings_popup = "settings_popup";
    public const string gameplay_audio = "gameplay_audio";
    public const string game_rewards = "game_rewards";
    public const string game_effect = "game_effect";
    public const string daily_challenge_how_to_play = "daily_challenge_how_to_play";
    public const string common_prefabs = "common_prefabs";
    public const string game_streaks = "game_streaks";
    public const string DCWeek1 = "DCWeek1";
    public const string DCWeek3 = "DCWeek3";
    public const string DCWeek2 = "DCWeek2";
    public const string DCWeek4 = "DCWeek4";
    public const string DCWeek5 = "DCWeek5";
    public const string DCWeek7 = "DCWeek7";
    public const string DCWeek6 = "DCWeek6";
    public const string DCWeek8 = "DCWeek8";
    public const string DCWeek9 = "DCWeek9";
    public const string DCWeek10 = "DCWeek10";
    public const string DCWeek11 = "DCWeek11";
    public const string DCWeek12 = "DCWeek12";
    public const string DCWeek13 = "DCWeek13";
    public const string DCWeek14 = "DCWeek14";
    public const string DCWeek15 = "DCWeek15";
    public const string DCWeek16 = "DCWeek16";
}
