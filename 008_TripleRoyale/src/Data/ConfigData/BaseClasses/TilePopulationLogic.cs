/*
 * Names the strategies for filling board tiles with symbols.
 */
namespace Data.ConfigData.BaseClasses
{
    public enum TilePopulationLogic
    {
        TopDown,
        BottomUp,
        RackBasedSymbolAllocation,
        RackBasedSymbolAllocationWithMatchPlusPlus
    }
}
