using DataManagers.DataPersistence;
using Data.Persistence.Blob.BlobData.Player;
using UnityEngine;
using TripleRoyale.Tutorial;

namespace Data.Persistence.PersistenceManagers
{
    /// <summary>
    /// Persistence manager class to persist the tutorial status of the player
    /// </summary>
    public class TutorialPersistenceManager : IDataPersistenceManager
    {
        /// <summary>
        /// Prefix used in this class's log messages.
        /// </summary>
        private const string TAG = "[TutorialPersistenceManager]";
        private readonly Game _gameManager;
        private TutorialData _tutorialData;

        public TutorialPersistenceManager(Game game)
        {
            _gameManager = game;
        }

        /// <inheritdoc />
        public bool IsContentLoaded()
        {
            return _tutorialData != null;
        }

        /// <inheritdoc />
        public void SetContent(params object[] arguments)
        {
            _tutorialData = (TutorialData)arguments[0];
        }

        /// <inheritdoc />
        public void ContentUpdate()
        {
            _gameManager.RequestDataSave();
        }

        /// <summary>
        /// Resets the Tutorial Persistence Manager Blob Data.
        /// </summary>
        public void Reset()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            // Clears the recorded counts in place, so every tutorial reads as unseen afterwards.
            _tutorialData.TutorialDetails.Clear();
            ContentUpdate();
        }

        /// <summary>
        /// Mark a tutorial as completed in the player blob data
        /// </summary>
        /// <param name="tutorialId">Id for the tutorial which needs to be marked as completed.</param>
        public void MarkTutorialCompleted(TutorialKey tutorialId)
        {
            // Stores how many times each tutorial was completed, not just a flag. There is no
            // loaded check, so unloaded content throws NullReferenceException.
            if (_tutorialData.TutorialDetails.ContainsKey(tutorialId))
            {
                _tutorialData.TutorialDetails[tutorialId] += 1;
            }
            else
            {
                _tutorialData.TutorialDetails[tutorialId] = 1;
            }

            ContentUpdate();
        }

        /// <summary>
        /// Check if player has seen the tutorial with the id.
        /// </summary>
        /// <param name="tutorialId">Id for the tutorial which needs to be checked.</param>
        public bool CheckIfTutorialSeen(TutorialKey tutorialId)
        {
            // A key stored with a count of 0 or less counts as not seen.
            if (_tutorialData.TutorialDetails.ContainsKey(tutorialId) && _tutorialData.TutorialDetails[tutorialId] > 0)
            {
                return true;
            }
            return false;
        }

        public void Dispose() { }
    }
}
