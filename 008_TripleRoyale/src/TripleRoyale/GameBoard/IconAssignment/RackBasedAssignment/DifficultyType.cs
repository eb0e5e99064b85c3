/*
 * Difficulty bands for rack based symbol assignment, starting from super easy.
 */
namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    public enum DifficultyType
    {
        None,
        SuperEasyRange,
        EasyRange,
        MediumRange,
        HardRange,
        SuperHardRange,
        BakaRange
    }
}
