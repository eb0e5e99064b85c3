/*
 * Truncate cuts a string to its first maxLength characters; null, empty and shorter strings come
 * back unchanged.
 */
namespace Extensions {
    public static class StringExtensions {
        public static string Truncate(this string value, int maxLength) {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
