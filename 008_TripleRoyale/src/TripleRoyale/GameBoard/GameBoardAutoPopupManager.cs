/*
 * Decides whether to show a popup automatically on entering the board. If the leaderboard intro
 * popup is eligible, it is shown and given the continuation; otherwise the continuation runs at
 * once.
 */
using System;
using ObsaRio.DependencyManagement;
using TripleRoyale.Leaderboard;
using TripleRoyale.Popup.LeaderBoard;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public class GameBoardAutoPopupManager : IDisposable
    {
        public void TriggerAutoPopup(Action postAutoPopupComplete)
        {
            if (!TrySurfaceLeaderBoardEventIntroPopup(postAutoPopupComplete))
            {
                postAutoPopupComplete?.Invoke();
            }
        }

        /// <summary>
        /// The return value tells the caller whether the continuation was handed to the popup.
        /// </summary>
        bool TrySurfaceLeaderBoardEventIntroPopup(Action postAutoPopupComplete)
        {
            var isShowingLeaderboardIntroPopup =
                DependencyProvider.GetInstanceAsSingle<LeaderboardManager>()
                    .IsLeaderBoardIntroPopupEligible();
            if (isShowingLeaderboardIntroPopup)
            {
                PSScreenManager.ShowPopup<LeaderboardIntroPopup>(postAutoPopupComplete);
            }

            return isShowingLeaderboardIntroPopup;
        }

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
