/*
 * Shows a scrolling leaderboard list built on OSA, plus a separate overlay row for the client
 * player. The overlay is pinned to the top or bottom of the view whenever the client's own row is
 * off screen or at the view's edge. Initialise runs the steps in order: it works out the client's
 * rank, starts the adapter, turns the player data into row models ranked by list position, and
 * only then creates the overlay. On a first view every score is shown as 0 and the client is
 * placed at the last rank. After initialisation, FixedUpdate repositions or hides the overlay at
 * each physics step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.Popup.LeaderBoard;
using TripleRoyale.Reward;
using UnityEngine;

namespace TripleRoyale.Leaderboard
{
    public class PlayerInfoScrollAdapter : OSA<BaseParamsWithPrefab, MyListItemViewsHolder>
    {
        public SimpleDataHelper<MyListItemModel> Data { get; private set; }

        [SerializeField]
        private Transform topPosition;

        [SerializeField]
        private Transform bottomPosition;

        private const int DEFAULT_SCORE = 0;

        private MyListItemViewsHolder
            _overlayItemHolder;

        private int _clientPlayerRank;
        
        private bool _isInitialised;
        
        private List<List<GameReward>> _gameRewards;

        private int _totalPlayers;

        private bool _firstView;

        private LeaderboardPopup _leaderboardPopup;
        
        public void Initialise(List<LeaderboardPlayerData> leaderboardPlayerInfos, LeaderboardPlayerData clientPlayerData,
            List<List<GameReward>> gameRewards, bool firstView, LeaderboardPopup leaderboardPopup)
        {
            _firstView = firstView;
            _totalPlayers = leaderboardPlayerInfos.Count;
            _gameRewards = gameRewards;
            _leaderboardPopup = leaderboardPopup;
            
            // The data helper must exist before base.Start and before rows are inserted, because
            // UpdateViewsHolder reads rows from it.
            Data = new SimpleDataHelper<MyListItemModel>(this, true);
            
            CalculateClientPlayerRank(leaderboardPlayerInfos, clientPlayerData);

            base.Start();

            RetrieveDataAndUpdate(leaderboardPlayerInfos);

            // Create widget for client player
            CreateOverlayViewHandler(clientPlayerData);
            // Set last so that FixedUpdate leaves the overlay alone until it has been created.
            _isInitialised = true;
        }

        /// <summary>
        /// Calculates the rank of client player
        /// </summary>
        /// <param name="leaderboardPlayerInfos"></param>
        /// <param name="clientPlayerData"></param>
        private void CalculateClientPlayerRank(List<LeaderboardPlayerData> leaderboardPlayerInfos,
            LeaderboardPlayerData clientPlayerData)
        {
            if (_firstView)
            {
                _clientPlayerRank = leaderboardPlayerInfos.Count; // To put client at the end
                return;
            }

            // Rank is the 1-based position of the client's id in the list; example: [A, B, C] with
            // client B gives 2, and a client missing from the list gets the count plus one.
            _clientPlayerRank = 1;
            foreach (var playerInfo in leaderboardPlayerInfos)
            {
                if (playerInfo.PlayerId.Equals(clientPlayerData.PlayerId))
                {
                    break;
                }
                _clientPlayerRank++;
            }
        }

        /// <summary>
        /// Sets client player data in overlay view handler
        /// </summary>
        /// <param name="clientPlayerData"></param>
        private void CreateOverlayViewHandler(LeaderboardPlayerData clientPlayerData)
        {
            _overlayItemHolder = InstantiateOverlayViewHandler();
            // Reward tiers are looked up by rank; example: with 3 tiers, rank 2 gets index 1 and
            // rank 4 gets none.
            var rewards = _clientPlayerRank <= _gameRewards.Count ? _gameRewards[_clientPlayerRank - 1] : null;
            _overlayItemHolder.root.gameObject.GetComponent<LeaderboardPlayerInfo>().
                Initialise(_clientPlayerRank, clientPlayerData.PlayerName, _firstView ? DEFAULT_SCORE : clientPlayerData.PlayerScore, true, rewards, _leaderboardPopup);
            AdjustOverlayViewHandler();
        }

        /// <summary>
        /// Instantiate overlay view holder
        /// </summary>
        /// <returns></returns>
        private MyListItemViewsHolder InstantiateOverlayViewHandler()
        {
            var itemViewsHolder = new MyListItemViewsHolder();
            // Parented to the viewport instead of the content, with item index -1, so the overlay
            // stays in place while the content scrolls.
            itemViewsHolder.Init(_Params.ItemPrefab, _Params.Viewport, -1, true, true);
            return itemViewsHolder;
        }
        
        protected override MyListItemViewsHolder CreateViewsHolder(int itemIndex)
        {
            var instance = new MyListItemViewsHolder();
            instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex, true, true);

            return instance;
        }
        
        void FixedUpdate()
        {
            if (_isInitialised)
            {
                AdjustOverlayViewHandler();
            }
        }

        /// <summary>
        /// Adjust the client position on overlay
        /// </summary>
        private void AdjustOverlayViewHandler()
        {
            // Neighbour checks use list indices: index + 1 is the row after the client and index -
            // 1 is the row before.
            var overlayHolderIndex = _clientPlayerRank - 1;
            var isClientPlayerInVisibleArea = GetItemViewsHolderIfVisible(overlayHolderIndex) != null;
            var isPlayerAboveVisible = GetItemViewsHolderIfVisible(overlayHolderIndex + 1) != null;
            var isPlayerBelowVisible = GetItemViewsHolderIfVisible(overlayHolderIndex - 1) != null;
            
            if (isClientPlayerInVisibleArea)
            {
                // The first and last rows never need the overlay while they are visible.
                if (overlayHolderIndex <= 0 || overlayHolderIndex >= _totalPlayers - 1)
                {
                    _overlayItemHolder.root.gameObject.SetActive(false);
                }

                else if (!isPlayerAboveVisible && isPlayerBelowVisible || isPlayerAboveVisible && !isPlayerBelowVisible)
                {
                    // Exactly one visible neighbour means the client's row sits at the viewport
                    // edge, so the overlay is pinned at that end; when both neighbours are visible
                    // the row is fully inside and the overlay is hidden.
                    SetOverlayPosition();
                }
                else
                {
                    _overlayItemHolder.root.gameObject.SetActive(false);
                }
            }

            else
            {
                // The client's row is scrolled out of view, so the overlay is always shown.
                SetOverlayPosition();
            }
            
        }
        
        /// <summary>
        /// Set overlay position at lower/upper end of leaderboard scrollview
        /// </summary>
        private void SetOverlayPosition()
        {
            var lowerIndexVisible = false;
            var upperIndexVisible = false;
            var overlayHolderIndex = _clientPlayerRank - 1;
            // Scans every row: a visible row before the client means the client lies further down,
            // so the overlay goes to the bottom; otherwise a visible row after the client puts it
            // at the top; if neither is visible, the last position is kept. Example: client rank
            // 10 with rows 0 to 5 on screen puts the overlay at the bottom.
            for (var index = 0; index < Data.Count; index++)
            {
                if (index < overlayHolderIndex)
                {
                    if (GetItemViewsHolderIfVisible(index) != null)
                    {
                        lowerIndexVisible = true;
                    }
                }
                else if (index > overlayHolderIndex)
                {
                    if (GetItemViewsHolderIfVisible(index) != null)
                    {
                        upperIndexVisible = true;
                    }
                }
            }

            if (lowerIndexVisible)
            {
                _overlayItemHolder.root.gameObject.transform.localPosition = bottomPosition.localPosition;
            }
            else if(upperIndexVisible)
            {
                _overlayItemHolder.root.gameObject.transform.localPosition = topPosition.localPosition;
            }
            
            _overlayItemHolder.root.gameObject.SetActive(true);
        }

        protected override void UpdateViewsHolder(MyListItemViewsHolder newOrRecycled)
        {
            var model = Data[newOrRecycled.ItemIndex];
            var gameManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            // Uses the same reward lookup as the overlay, but with the row's stored rank.
            var rewards = model.PlayerRank <= _gameRewards.Count ? _gameRewards[(int)model.PlayerRank - 1] : null;
            
            // The row is marked as the client's when its id matches the game state manager's
            // player id.
            newOrRecycled.root.gameObject.GetComponent<LeaderboardPlayerInfo>().
                Initialise(model.PlayerRank, model.PlayerName, _firstView ? DEFAULT_SCORE : model.PlayerScore, model.PlayerId.Equals(gameManager.GetPlayerId()), rewards, _leaderboardPopup);
        }

        public void AddItemsAt(int index, IList<MyListItemModel> items)
        {
            Data.InsertItems(index, items, false);
        }

        public void RemoveItemsFrom(int index, int count)
        {
            Data.RemoveItems(index, count, false);
        }

        public void SetItems(IList<MyListItemModel> items)
        {
            Data.ResetItems(items, false);
        }
        
        private void RetrieveDataAndUpdate(List<LeaderboardPlayerData> leaderboardPlayerInfos)
        {
            FetchMoreItemsFromDataSourceAndUpdate(leaderboardPlayerInfos);
        }

        /// <summary>
        /// Builds the list item models from the leaderboard player data and appends them to the list
        /// </summary>
        private void FetchMoreItemsFromDataSourceAndUpdate(IReadOnlyList<LeaderboardPlayerData> leaderboardPlayerInfos)
        {
            var itemCount = leaderboardPlayerInfos.Count;
            var newItems = new MyListItemModel[itemCount];
            
            // Rank is assigned from list position as i + 1, so the input list must already be in
            // rank order.
            for (var i = 0; i < itemCount; i++)
            {
                var leaderboardPlayerData = leaderboardPlayerInfos[i];
                var playerItemModel = new MyListItemModel
                {
                    PlayerName = leaderboardPlayerData.PlayerName,
                    PlayerRank = (i + 1),
                    PlayerScore = _firstView ? DEFAULT_SCORE : leaderboardPlayerData.PlayerScore,
                    PlayerId = leaderboardPlayerData.PlayerId
                };

                newItems[i] = playerItemModel;
            }
            
            OnDataRetrieved(newItems);
        }

        /// <summary>
        /// Call this with the results
        /// </summary>
        private void OnDataRetrieved(MyListItemModel[] newItems)
        {
            // Appends after any rows already present; Initialise calls this once, while the list
            // is still empty.
            Data.InsertItemsAtEnd(newItems, false);
        }
    }
}
