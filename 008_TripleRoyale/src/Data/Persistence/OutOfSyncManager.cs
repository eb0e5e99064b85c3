namespace Data.Persistence
{
    using System.Collections.Generic;

    using Data.Persistence.Blob.BlobData;

    using UnityEngine;

    /// <summary>
    /// Chooses between the local and server saves when they disagree, then tells the game which set
    /// to use. The result is kept so callers can ask later which side won.
    /// </summary>
    public class OutOfSyncManager : System.IDisposable
    {
        public enum ResolutionState
        {
            Server,
            Local,
            /// <summary>
            /// Means neither rule picked a side. It still ends up on local data, but
            /// GetResolutionState reports it as UnDecided.
            /// </summary>
            UnDecided,
        }
        
        private ResolutionState _resolutionState = ResolutionState.UnDecided;
        private readonly Game _gameManager;

        public OutOfSyncManager(Game gameManager)
        {
            _gameManager = gameManager;
        }

        /// <summary>
        /// Entry point to handle if local and server blob are not in sync.
        /// Detail resolution is as follows
        ///     - PROGRESSION latest level reached
        ///         - if   Local latest level higher, auto forward to local data
        ///         - elif Server latest level higher, auto forward to server data
        ///         - elif only Local progression data available, auto forward to local data
        ///         - elif only Server progression data available, auto forward to server data
        /// 
        ///     - PLAY total of Magic + Shuffle + Undo inventory
        ///         - if   Local total higher, auto forward to local data
        ///         - elif Server total higher, auto forward to server data
        ///         - elif only Local play data available, auto forward to local data
        ///         - elif only Server play data available, auto forward to server data
        ///         - else continue with local data
        /// </summary>
        public void HandleOutOfSyncRequest(Dictionary<Game.BlobType, IBlobManager> localBlobs,
            Dictionary<Game.BlobType, IBlobManager> serverBlobs)
        {
            // Progression is checked first so that level reached always beats booster count. The
            // play data is consulted only on a tie or when neither side has usable progression.
            ResolutionState resolutionResult = ResolutionUsingProgressionBlob(localBlobs, serverBlobs);

            if (resolutionResult == ResolutionState.UnDecided)
            {
                resolutionResult = ResolutionUsingPlayBlob(localBlobs, serverBlobs);
            }

            // Stored before UpdateData runs so the state already reflects this decision if the
            // game queries it during the switch.
            _resolutionState = resolutionResult;
            
            UpdateData(resolutionResult);
        }
        
        public ResolutionState GetResolutionState()
        {
            return _resolutionState;
        }

        private ResolutionState ResolutionUsingPlayBlob(Dictionary<Game.BlobType, IBlobManager> localBlobs,
            Dictionary<Game.BlobType, IBlobManager> serverBlobs)
        {
            // Both dictionaries must hold a PLAY entry. If either lacks the key, this returns
            // UnDecided even if the other side has play data.
            if (localBlobs.ContainsKey(Game.BlobType.PLAY) && serverBlobs.ContainsKey(Game.BlobType.PLAY))
            {
                // The cast yields null when the entry is not a BlobManager<PlayerBlobData>, and
                // that is treated like a missing blob.
                PlayerBlobData localBlob = (localBlobs[Game.BlobType.PLAY] as BlobManager<PlayerBlobData>)?.Blob;
                PlayerBlobData serverBlob = (serverBlobs[Game.BlobType.PLAY] as BlobManager<PlayerBlobData>)?.Blob;

                if (localBlob != null && serverBlob != null)
                {
                    // Booster totals are summed as ints, so very large stocks could overflow
                    // before the comparison. Each count is clamped at zero or above when set.
                    int localBackup = localBlob.AttributesData.MagicInventory 
                                      + localBlob.AttributesData.ShuffleInventory 
                                      + localBlob.AttributesData.UndoInventory;
                    
                    int serverBackUp = serverBlob.AttributesData.MagicInventory 
                                       + serverBlob.AttributesData.ShuffleInventory 
                                       + serverBlob.AttributesData.UndoInventory;
                    
                    // Equal totals fall through to UnDecided. For example, local 3+2+1=6 against
                    // server 6 picks neither side.
                    if (localBackup > serverBackUp) return ResolutionState.Local;

                    if (serverBackUp > localBackup) return ResolutionState.Server;
                }
                else
                {
                    if (localBlob != null) return ResolutionState.Local;

                    if (serverBlob != null) return ResolutionState.Server;
                }
            }

            return ResolutionState.UnDecided;
        }

        private ResolutionState ResolutionUsingProgressionBlob(Dictionary<Game.BlobType, IBlobManager> localBlobs,
            Dictionary<Game.BlobType, IBlobManager> serverBlobs)
        {
            // Same shape as the play rule. Both sides need a PROG key, and a null blob on one side
            // hands the win to the other.
            if (localBlobs.ContainsKey(Game.BlobType.PROG) && serverBlobs.ContainsKey(Game.BlobType.PROG))
            {
                ProgressionBlobData localBlob =
                    (localBlobs[Game.BlobType.PROG] as BlobManager<ProgressionBlobData>)?.Blob;
                ProgressionBlobData serverBlob =
                    (serverBlobs[Game.BlobType.PROG] as BlobManager<ProgressionBlobData>)?.Blob;

                if (localBlob != null && serverBlob != null)
                {
                    int localLevelIndex = GetLatestLevel(localBlob);
                    int serverLevelIndex = GetLatestLevel(serverBlob);
                    
                    // Equal levels leave the choice to the booster comparison.
                    if (localLevelIndex > serverLevelIndex) return ResolutionState.Local;

                    if (serverLevelIndex > localLevelIndex) return ResolutionState.Server;
                }
                else
                {
                    if (localBlob != null) return ResolutionState.Local;

                    if (serverBlob != null) return ResolutionState.Server;
                }
            }

            return ResolutionState.UnDecided;
        }
        
        private void UpdateData(ResolutionState resolutionState)
        {
            switch (resolutionState)
            {
                case ResolutionState.Server:
                    _gameManager.UpdateToUseServerBlob();
                    break;
                
                case ResolutionState.Local:
                    _gameManager.UpdateToUseLocalBlob();
                    break;
                
                // UnDecided loads local data like the Local case. Only the recorded state differs.
                case ResolutionState.UnDecided:
                    _gameManager.UpdateToUseLocalBlob();
                    return;
            }
        }
        
        private string GetLevelKeyByIndex(int levelIndex)
        {
            // Level keys in progression data look like "l0", "l1", and so on. GetLatestLevel
            // depends on this format.
            return "l" + levelIndex;
        }
        
        /// <summary>
        /// Treats the count of level entries as the next level index, assuming keys run without
        /// gaps from "l0". For example, 5 entries gives "l5". If "l5" exists with a first win
        /// recorded, the result is 5, otherwise 4.
        /// </summary>
        private int GetLatestLevel(ProgressionBlobData progressionBlobData)
        {
            int nextLevelIndex = progressionBlobData.LevelDetails.Count;
            string nextLevelKey = GetLevelKeyByIndex(nextLevelIndex);

            if (progressionBlobData.LevelDetails.ContainsKey(nextLevelKey))
            {
                // Index 0 counts as reached even without a win, so an empty dictionary gives 0
                // rather than -1.
                if (progressionBlobData.LevelDetails[nextLevelKey].LevelAttemptsToFirstWin != 0 || nextLevelIndex == 0)
                {
                    return nextLevelIndex;
                }
            }
            
            // With no entries this returns -1, which is lower than any real level on the other
            // side.
            return nextLevelIndex - 1;
        }

        public void Dispose()
        {
            // do nothing
        }
    }
}
