
/*
 * Outcomes of player-name validation; Success is 0, the default.
 */
namespace Utils
{
    public enum PlayerNameErrorCode
    {
        Success,
        NameTooShort,
        NameTooLong,
        NameSpecialCharacter,
        ProfaneName,
    }
}
