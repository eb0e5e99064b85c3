/*
 * Holds one assignment stage: window size, percent chance of an eligible-only tile pick, and the
 * cumulative assignment count that ends the stage.
 */
namespace TripleRoyale.GameBoard.IconAssignment
{
    public struct TileAssignmentParams
    {
        public int MaxWindow;
        public int SameSymbolAffinity;
        public int IterationIndex;
        public TileAssignmentParams(int maxWindow, int sameSymbolAffinity, int iterationIndex)
        {
            MaxWindow = maxWindow;
            SameSymbolAffinity = sameSymbolAffinity;
            IterationIndex = iterationIndex;
        }
    }
}
