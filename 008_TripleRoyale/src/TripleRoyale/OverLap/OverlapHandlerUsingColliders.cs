/*
 * Implements IOverLapHandler; disposing an instance performs no work.
 */
using TripleRoyale.LevelGenerator;

namespace TripleRoyale.OverLap
{
    public class OverlapHandlerUsingColliders : IOverLapHandler
    {
        public void Dispose()
        {
      
        }
    }
}
