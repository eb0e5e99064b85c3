/*
 * Number parsing with the invariant culture that never throws. Each helper calls TryParse and
 * returns the parsed value, or 0 when the text is null, malformed or out of range, so a failed
 * parse looks the same as a real zero.
 */
using System.Globalization;

public static class MediationParsingExtensions
{
    /// <summary>
    /// NumberStyles.Any allows separators and symbols, so "1,234.5" parses to 1234.5 whatever the
    /// device locale.
    /// </summary>
    public static float ParseToFloat(string s, NumberStyles numberStyle = NumberStyles.Any)
    {
        float.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out var f);
        return f;
    }

    /// <summary>
    /// This is the only helper declared with "this", so it is the only one callable as an extension
    /// on a string.
    /// </summary>
    public static double ParseToDouble(this string s, NumberStyles numberStyle = NumberStyles.Any)
    {
        double.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out var f);
        return f;
    }

    public static int TryParseToInt(string s, NumberStyles numberStyle = NumberStyles.Any)
    {
        int.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out int f);
        return f;
    }

    public static long TryParseToLong(string s, NumberStyles numberStyle = NumberStyles.Any)
    {
        long.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out long f);
        return f;
    }
}
