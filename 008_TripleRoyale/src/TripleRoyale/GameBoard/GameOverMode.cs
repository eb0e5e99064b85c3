/*
 * Records how a game ended: none, tile rack filled or timer over.
 */
namespace TripleRoyale.GameBoard
{
    public enum GameOverMode
    {
        None,
        TileRackFill,
        TimerOver
    }
}
