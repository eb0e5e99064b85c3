using DataManagers.DataPersistence;
using UnityEngine;
using Data.Persistence.Blob.BlobData.Progression;
using Data.Persistence.Blob.BlobData;

namespace Data.Persistence.PersistenceManagers
{
    /// <summary>
    /// Holds per-chapter and per-level progression, keyed as "c&lt;index&gt;" and "l&lt;index&gt;",
    /// and a session win counter that is not saved.
    /// </summary>
    public class ProgressionBlobManager : IDataPersistenceManager
    {
        private const string TAG = "[ProgressionBlobManager]";
        private readonly Game _gameManager;
        private ProgressionBlobData _progressionBlobData;
        /// <summary>
        /// Memory only: it resets to 0 with each new manager and is never written to the blob.
        /// </summary>
        private int _levelsWonInCurrentSession;

        public ProgressionBlobManager(Game game)
        {
            _gameManager = game;
            _levelsWonInCurrentSession = 0;
        }

        public void Dispose() { }

        /// <inheritdoc />
        public void SetContent(params object[] arguments)
        {
            _progressionBlobData = (ProgressionBlobData)arguments[0];
        }

        /// <inheritdoc />
        public bool IsContentLoaded()
        {
            return _progressionBlobData != null;
        }

        /// <inheritdoc />
        public void ContentUpdate()
        {
            _gameManager.RequestDataSave();
        }

        /// <summary>
        /// Makes a new chapter data object if chapter key is not present in the map
        /// else returns the chapter data object for key chapterId was there previously
        /// </summary>
        public ChapterData TryCreateChapterData(int chapterIndex)
        {
            string chapterKey = GetChapterKeyByIndex(chapterIndex);
            if (!_progressionBlobData.ChapterDetails.ContainsKey(chapterKey))
            {
                // Requests a save even when the chapter already exists, so a read through
                // GetGroupRewardCollected can trigger a save.
                _progressionBlobData.ChapterDetails.Add(chapterKey, new ChapterData());
            }
            ContentUpdate();
            return _progressionBlobData.ChapterDetails[chapterKey];
        }

        private string GetChapterKeyByIndex(int chapterIndex)
        {
            return $"c{chapterIndex}";
        }

        /// <summary>
        /// Returns the chapter world reward collected status for the chapter with the index provided.
        /// </summary>
        /// <param name="chapterIndex"> Index of the chapter for which the state needs to be returned.</param>
        /// <returns> returns true if the chapter group reward has been collected else false.</returns>
        public bool GetGroupRewardCollected(int chapterIndex)
        {
            // Only logs; execution continues, so unloaded content throws NullReferenceException on
            // the next line.
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
            }

            string chapterKey = GetChapterKeyByIndex(chapterIndex);
            if (!_progressionBlobData.ChapterDetails.ContainsKey(chapterKey))
            {
                TryCreateChapterData(chapterIndex);
            }
            return _progressionBlobData.ChapterDetails[chapterKey].WorldRewardCollected;
        }

        /// <summary>
        /// Updates the value of chapter reward collected status as true.
        /// </summary>
        /// <param name="chapterIndex"> Index of the chpater for which the reward is being collected.</param>
        public void UpdateGroupRewardCollected(int chapterIndex)
        {
            // Only logs and carries on, as in GetGroupRewardCollected.
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
            }

            string chapterKey = GetChapterKeyByIndex(chapterIndex);
            if (!_progressionBlobData.ChapterDetails.ContainsKey(chapterKey))
            {
                TryCreateChapterData(chapterIndex);
            }
            _progressionBlobData.ChapterDetails[chapterKey].WorldRewardCollected = true;
            ContentUpdate();
        }

        /// <summary>
        /// Makes a new level data object if level key is not present in the map
        /// </summary>
        public void TryCreateLevelData(int currentLevel)
        {
            // Level keys start at 1; for zero or negative levels no entry is created, so later
            // indexing by that key in the callers throws KeyNotFoundException.
            if (currentLevel <= 0)
            {
                Debug.LogError($"Cannot create level data for level {currentLevel}");
                return;
            }

            string levelKey = GetLevelKeyByIndex(currentLevel);
            if (!_progressionBlobData.LevelDetails.ContainsKey(levelKey))
            {
                _progressionBlobData.LevelDetails.Add(levelKey, new LevelData());
            }
            // Requests a save even if the entry already existed, so plain getters below can cause
            // a save.
            ContentUpdate();
        }
        private string GetLevelKeyByIndex(int levelIndex)
        {
            return $"l{levelIndex}";
        }

        /// <summary>
        /// Returns last selected level from the LevelDetails map
        /// </summary>
        public int GetLastSelectedLevel()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return 0;
            }
            return _progressionBlobData.LastSelectedLevel;
        }

        /// <summary>
        /// Update the last selected level in the blob data
        /// </summary>

        public void SetLastSelectedLevel(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return;
            }
            _progressionBlobData.LastSelectedLevel = level;
            ContentUpdate();
        }

        /// <summary>
        /// Check whether the level was won or not
        /// </summary>
        public bool IsLevelWon(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return false;
            }

            string levelkey = GetLevelKeyByIndex(level);
            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                // A level counts as won once its attempts-to-first-win has been set to a non-zero
                // value.
                return _progressionBlobData.LevelDetails[levelkey].LevelAttemptsToFirstWin != 0;
            }
            return false;
        }

        /// <summary>
        /// Increases the level play count in the blob data
        /// </summary>

        public void IncreaseLevelPlayCount(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return;
            }
            string levelkey = GetLevelKeyByIndex(level);

            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                _progressionBlobData.LevelDetails[levelkey].LevelPlayCount = _progressionBlobData.LevelDetails[levelkey].LevelPlayCount + 1;
                ContentUpdate();
            }
        }

        /// <summary>
        /// Increases the level total fail count in the blob data
        /// </summary>

        public void IncreaseTotalCountFail(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return;
            }
            string levelkey = GetLevelKeyByIndex(level);
            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                _progressionBlobData.LevelDetails[levelkey].TotalCountFail = _progressionBlobData.LevelDetails[levelkey].TotalCountFail + 1;
                ContentUpdate();
            }
        }

        /// <summary>
        /// Sets the LevelAttemptToFirstWin in the blob data
        /// </summary>

        public void SetLevelAttemptsToFirstWin(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return;
            }
            string levelkey = GetLevelKeyByIndex(level);
            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                // Set only the first time, so later wins do not overwrite it. If the play count is
                // still 0 when this runs, the value stays 0 and the level still reads as not won.
                if (_progressionBlobData.LevelDetails[levelkey].LevelAttemptsToFirstWin == 0)
                {
                    // Copies the current play count, so IncreaseLevelPlayCount must run before
                    // this for the win attempt to be counted. For example, after 3 plays the value
                    // becomes 3.
                    _progressionBlobData.LevelDetails[levelkey].LevelAttemptsToFirstWin = _progressionBlobData.LevelDetails[levelkey].LevelPlayCount;

                }
                ContentUpdate();
            }
        }

        /// <summary>
        /// Returns the LevelPlayCount from blob data
        /// </summary>
        public int GetLevelAttempts(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return 0;
            }
            string levelkey = GetLevelKeyByIndex(level);

            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                return _progressionBlobData.LevelDetails[levelkey].LevelPlayCount;
            }
            return 0;
        }

        /// <summary>
        /// Returns the LevelAttemptsToFirstWin from blob data
        /// </summary>
        public int GetLevelAttemptsToFirstWin(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return 0;
            }
            string levelkey = GetLevelKeyByIndex(level);
            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                return _progressionBlobData.LevelDetails[levelkey].LevelAttemptsToFirstWin;
            }
            return 0;

        }

        /// <summary>
        /// Returns the level clears from the blob data
        /// </summary>
        public int GetLevelClears(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[ProgressionBlobManager] content is not loaded");
                return 0;
            }
            string levelkey = GetLevelKeyByIndex(level);
            if (_progressionBlobData.LevelDetails != null)
            {
                if (!_progressionBlobData.LevelDetails.ContainsKey(levelkey))
                {
                    TryCreateLevelData(level);
                }

                // Clears are plays minus fails. For example, 5 plays and 3 fails give 2.
                return _progressionBlobData.LevelDetails[levelkey].LevelPlayCount - _progressionBlobData.LevelDetails[levelkey].TotalCountFail;
            }
            return 0;
        }

        /// <summary>
        /// Method to return total count of levels cleared
        /// until now by the player
        /// </summary>
        public int GetTotalLevelsCleared()
        {
            // Assumes levels are entered in order from 1 with no gaps, so the count equals the
            // highest level key. For example, 4 entries where level 4 is not won give 3. Content
            // is not checked here, so unloaded data throws.
            int totalLevels = _progressionBlobData.LevelDetails.Count;
            // Calls IsLevelWon, which can create level data and request a save.
            if (totalLevels == 0 || IsLevelWon(totalLevels))
            {
                return totalLevels;
            }

            return totalLevels - 1;
        }

        /// <summary>
        /// Method to increment the number of level successes in the ongoing gameplay session.
        /// </summary>
        public void IncrementLevelsWonInCurrentSession()
        {
            _levelsWonInCurrentSession++;
        }


        /// <summary>
        /// Method to get the number of level successes in the ongoing gameplay session.
        /// </summary>
        public int GetLevelsWonInCurrentSession()
        {
            return _levelsWonInCurrentSession;
        }

        /// <summary>
        /// Method to return the total chapters cleared till now
        /// </summary>
        public int GetTotalChaptersCleared()
        {
            // An empty map gives -1.
            return _progressionBlobData.ChapterDetails.Count - 1;
        }
    }

}
