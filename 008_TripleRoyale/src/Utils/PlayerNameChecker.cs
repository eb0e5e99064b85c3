using System;

namespace Utils
{
    /// <summary>
    /// Checks a leaderboard display name. Checks run in order and the first failure is returned:
    /// length below min, length above max, any character that is not an ASCII letter or digit,
    /// then a blocked word anywhere in the name (ignoring case). Names are stored in
    /// "id_score_name" strings, so the letters-and-digits rule also keeps '_' out.
    /// </summary>
    public static class PlayerNameChecker
    {
        /// <summary>
        /// Matched as parts of the name, since names have no spaces; words that commonly occur
        /// inside harmless words are left out.
        /// </summary>
        private static readonly string[] BlockedWords =
        {
            "fuck", "shit", "cunt", "bitch", "asshole", "bastard", "whore", "slut", "pussy",
            "nigger", "nigga", "faggot", "retard", "porn", "dildo", "wank", "twat"
        };

        /// <summary>
        /// min and max are inclusive character counts; a null name counts as empty.
        /// </summary>
        public static PlayerNameErrorCode IsNameCorrect(string name, int min, int max)
        {
            name ??= string.Empty;

            if (name.Length < min)
            {
                return PlayerNameErrorCode.NameTooShort;
            }

            if (name.Length > max)
            {
                return PlayerNameErrorCode.NameTooLong;
            }

            foreach (var character in name)
            {
                if (!IsAsciiLetterOrDigit(character))
                {
                    return PlayerNameErrorCode.NameSpecialCharacter;
                }
            }

            foreach (var blockedWord in BlockedWords)
            {
                if (name.IndexOf(blockedWord, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return PlayerNameErrorCode.ProfaneName;
                }
            }

            return PlayerNameErrorCode.Success;
        }

        private static bool IsAsciiLetterOrDigit(char character)
        {
            return (character >= 'a' && character <= 'z')
                   || (character >= 'A' && character <= 'Z')
                   || (character >= '0' && character <= '9');
        }
    }
}
