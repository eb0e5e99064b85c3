/*
 * Shows move hints after the player has been idle long enough during gameplay. Update compares
 * idle time against a per-level wait and, at most once per interaction time, highlights either the
 * single next tile or a best matching tile set from the optimal move finder. Hinted tiles get a
 * click callback that stops the hint and counts the tap, which lengthens later waits.
 * OnLastInteractionTimeReset clears the highlight and unregisters those callbacks. Wait times come
 * from a runtime config value that is reloaded on each runtime refresh.
 */
using System;
using System.Collections.Generic;
using Core;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.OptimalMoveFinder;
using TripleRoyale.Tile;
using TripleRoyale.Tutorial;
using UnityEngine;

namespace TripleRoyale.IdleGameBehaviour.IdleGameBehaviourImplementations
{
    public class GameplayHintSystem : IIdleGameBehaviour
    {
        #region Runtime Constants

        /// <summary>
        /// Fallback used when the runtime key has no value of its own.
        /// </summary>
        private const string RUNTIME_DEFAULT_VALUE = "5-5-5-6-6:0:12";
        private const string RUNTIME_KEY = "hint_system_default";

        #endregion

        private readonly Dictionary<int, int> _defaultIdleTimeDictionary = new Dictionary<int, int>
        {
            { 1, 4 },
            { 2, 4 },
            { 3, 6 },
            { 4, 8 },
            { 5, 10 }
        }; //config will return an array containing the waiting time for first 'n' numberOfLevelSetForNoStackHints

        /// <summary>
        /// Levels 1 to this value take their wait from the per-level dictionary, and SyncRuntime
        /// expects one value for each such level.
        /// </summary>
        private const int OLD_HINT_END_LEVEL = 5;
        /// <summary>
        /// Above this level, modes other than normal gameplay get no hint.
        /// </summary>
        private const int NEW_HINT_END_LEVEL = 10;
        private const int START_LEVEL = 1; //inclusive
        /// <summary>
        /// Extra wait added per tap on a hinted tile, on every level except level 1.
        /// </summary>
        private int _idleTimeDelta = 2;
        /// <summary>
        /// Upper bound on any computed wait. It is also the late-level wait when the runtime list
        /// has only two entries.
        /// </summary>
        private const int IDLE_TIME_MAX_CAP = 12;
        /// <summary>
        /// Starts at -1 so it cannot match a first interaction time of 0 or more.
        /// </summary>
        private int _highlightedTime = -1; //time of last interaction when highlight was called.
        /// <summary>
        /// Base wait for levels that have no dictionary entry.
        /// </summary>
        private int _newHintTimeDelayValue = 12;


        private IOptimalMoveFinder _optimalMoveFinder;
        private Managers.GameModeManager _gameModeManager;
        private int _currentLevel;
        private int _clicksOnHintedTile;
        private GameplayModes _gameplayModes;
        private List<Tile.Tile> _tilesToHighlightList;
        private TileMarker _tileMarker;
        private TutorialManager _tutorialManager;


        #region IdleGameBehaviour

        public void Initialise()
        {
            _tilesToHighlightList = new List<Tile.Tile>();

            _tileMarker =
                DependencyProvider.GetInstanceAsSingle<TileMarker>();
            _optimalMoveFinder =
                DependencyProvider.GetInstanceAsSingle<IOptimalMoveFinder>();
            var levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<Managers.GameModeManager>();
            _tutorialManager = DependencyProvider.GetInstanceAsSingle<TutorialManager>();

            _gameplayModes = _gameModeManager.GetGameMode();
            // Registered before the first sync, so later runtime changes also update the waits.
            RuntimeWrapper.RegisterForRuntimeRefresh(SyncRuntime);
            SyncRuntime();
            _currentLevel = levelManager.GetCurrentLevel();
            _clicksOnHintedTile = 0;
        }

        private void SyncRuntime()
        {
            var hintSystemString = RuntimeWrapper.GetRuntimeAsList<string>(RUNTIME_KEY, RUNTIME_DEFAULT_VALUE);
            try
            {
                // An empty list leaves the current values in place.
                if (hintSystemString.Count == 0)
                    return;
                var defaultHintValue = hintSystemString[0].Split('-');
                // Indexing entry 1 throws when the list has only one entry; the catch logs it and
                // the earlier values remain.
                var idleTimeDelta = int.Parse(hintSystemString[1]);
                _newHintTimeDelayValue = hintSystemString.Count <= 2 ? IDLE_TIME_MAX_CAP : int.Parse(hintSystemString[2]);
                // The dictionary is cleared before refilling. If the first entry has fewer than
                // five parts, the catch leaves only the levels parsed before the failure and keeps
                // the old delta. For example, the entry "4-4-6-8-10" maps levels 1 to 5 to 4, 4,
                // 6, 8 and 10.
                _defaultIdleTimeDictionary.Clear();

                for (var i = 1; i <= OLD_HINT_END_LEVEL; i++)
                {
                    _defaultIdleTimeDictionary.Add(i, int.Parse(defaultHintValue[i - 1]));
                }

                _idleTimeDelta = idleTimeDelta;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                FirebaseCrashlyticsManager.LogException(e);
            }
        }

        public void Update(int lastInteractionTime, int currentTime)
        {
            // Three checks apply: hints are allowed, the player has been idle long enough for this
            // level, and no highlight has yet been shown for this interaction time.
            if (IsLevelEligible() &&
                (currentTime - lastInteractionTime) >= GetTimeSpanForHighlight() &&
                _highlightedTime != lastInteractionTime //checks if this instance has already called highlight against this lastInteractionTime
               )
            {
                _highlightedTime = lastInteractionTime; //making sure highlight is called only once between 2 consecutive tile clicks.
                PlayTileHighlight();
            }
        }

        private void PlayTileHighlight()
        {
            // Bonus levels never show hints.
            if (_gameplayModes == GameplayModes.BonusLevel)
            {
                return;
            }

            // Level 1 and normal gameplay get a single tile. Other non-bonus modes get a full set
            // up to level 10, and nothing above that.
            if (_currentLevel == START_LEVEL || _gameplayModes == GameplayModes.NormalGamePlay)
            {
                HighlightBestTileToBeMatched();
            }
            else if (_currentLevel <= NEW_HINT_END_LEVEL)
            {
                HighlightBestTileSetToBeMatched();
            }
        }

        private void HighlightBestTileSetToBeMatched()
        {
            _tilesToHighlightList?.Clear();
            // The field now holds the finder's list; a null result leaves it null and shows
            // nothing.
            _tilesToHighlightList = _optimalMoveFinder.GetBestMatchTileSet();
            if (_tilesToHighlightList == null)
            {
                return;
            }

            if (_tilesToHighlightList is {Count: > 0})
            {
                foreach (var tiles in _tilesToHighlightList)
                {
                    tiles.RegisterForTileClick(OnHintedTileClick);
                    if (_currentLevel == START_LEVEL)
                    {
                        _tileMarker.AddHandMarker(tiles, MarkerPosition.BottomRight, LayerIds.Tile);
                    }
                    else
                    {
                        tiles.PlayHintAnimation();
                    }
                }

                // Tracking uses the first tile's type and the size of the set.
                if (_tilesToHighlightList[0] != null)
                {
                    SendHintShownTracking(_tilesToHighlightList[0].GetTileType(), _tilesToHighlightList.Count);
                }
            }
        }

        private void HighlightBestTileToBeMatched()
        {
            _tilesToHighlightList.Clear();
            // A null result leaves the list empty, so nothing is shown or tracked.
            var tile = _optimalMoveFinder.GetNextTileToMove();
            if (tile != null)
            {
                _tilesToHighlightList.Add(tile);
            }

            if (_tilesToHighlightList.Count > 0)
            {
                foreach (var tiles in _tilesToHighlightList)
                {
                    if (tiles != null)
                    {
                        tiles.RegisterForTileClick(OnHintedTileClick);
                        if (_currentLevel == START_LEVEL || _gameplayModes == GameplayModes.NormalGamePlay)
                        {
                            _tileMarker.AddHandMarker(tiles, MarkerPosition.BottomRight, LayerIds.Tile);
                        }
                        else
                        {
                            tiles.PlayHintAnimation();
                        }
                    }
                }

                if (_tilesToHighlightList[0] != null)
                {
                    SendHintShownTracking(_tilesToHighlightList[0].GetTileType(), _tilesToHighlightList.Count);
                }
            }
        }

        private void OnHintedTileClick()
        {
            // Every hinted tile shares this callback, so a tap on any of them reports the first
            // tile's type and the list size.
            SendHintedTileClickedTracking(_tilesToHighlightList[0].GetTileType(), _tilesToHighlightList.Count);
            _clicksOnHintedTile++;
            // The click callbacks stay registered here; they are removed in
            // OnLastInteractionTimeReset.
            foreach (var tile in _tilesToHighlightList)
            {
                tile.StopHintAnimation();
            }

            if (_tileMarker != null)
            {
                _tileMarker.DestroyHandMarker();
            }
        }

        public void OnLastInteractionTimeReset()
        {
            // The pattern also covers a null list left by the tile set finder.
            if (_tilesToHighlightList is {Count: > 0})
            {
                if (_currentLevel == START_LEVEL || _gameplayModes == GameplayModes.NormalGamePlay)
                {
                    if (_tileMarker != null)
                    {
                        _tileMarker.DestroyHandMarker();
                    }
                }
                else
                {
                    foreach (var tiles in _tilesToHighlightList)
                    {
                        tiles.StopHintAnimation();
                    }
                }

                // Each tile is unregistered before leaving the list, so no hinted-tile callback
                // outlives the hint.
                while (_tilesToHighlightList.Count > 0)
                {
                    _tilesToHighlightList[0].UnregisterForTileClick(OnHintedTileClick);
                    _tilesToHighlightList.RemoveAt(0);
                }
            }
        }

        #endregion

        private bool IsLevelEligible()
        {
            // Daily challenges never get hints, and the tutorial manager can also withhold them.
            return _gameplayModes != GameplayModes.DailyChallenge && _tutorialManager.IsHintEligible();
        }

        private int GetTimeSpanForHighlight()
        {
            int timeSpan;

            // Levels without a dictionary entry use the late-level wait.
            timeSpan = _defaultIdleTimeDictionary.ContainsKey(_currentLevel)
                ? _defaultIdleTimeDictionary[_currentLevel]
                : _newHintTimeDelayValue;

            // Level 1 keeps a fixed wait that taps do not lengthen.
            if (_currentLevel != START_LEVEL)
            {
                timeSpan += _clicksOnHintedTile * _idleTimeDelta;
            }

            // For example, level 3 with base 6, delta 2 and two taps gives 6 + 4 = 10; with five
            // taps, 16 is capped at 12.
            timeSpan = Math.Min(timeSpan, IDLE_TIME_MAX_CAP);
            return timeSpan;
        }

        private void SendHintShownTracking(Tiletype tileType, int hintCount)
        {
            SendTracking(Constants.TRACK_HINT_VIEW, tileType, hintCount);
        }

        private void SendHintedTileClickedTracking(Tiletype tileType, int hintCount)
        {
            SendTracking(Constants.TRACK_HINT_TAP, tileType, hintCount);
        }

        private void SendTracking(string trackO, Tiletype tileType, int hintCount)
        {
            // The value field joins the tile type, the count of that type in the rack and the hint
            // count with underscores. The current wait is sent as well.
            Track.TrackCounter(
                Core.TrackingUtils.GetPuzzleKingdomTracking(),
                Core.TrackingUtils.GetPackPuzzleId(),
                Core.TrackingUtils.GetSeedIdAttemptNumber(),
                trackO,
                tileType + "_" + Core.TrackingUtils.GetNumberOfTilesInTileRackOfType(tileType) + "_" + hintCount,
                Core.TrackingUtils.GetNumberOfTileLeftInLevel(),
                GetTimeSpanForHighlight().ToString(), "", "", ""
            );
        }


        public void Dispose()
        {
            // Clears any visible hint and its click callbacks before the runtime refresh is
            // unregistered.
            OnLastInteractionTimeReset();
            RuntimeWrapper.UnregisterForRuntimeRefresh(SyncRuntime);
        }
    }
}
