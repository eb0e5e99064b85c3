using Com.TheFallenGames.OSA.Core;
using UnityEngine.UI;

namespace TripleRoyale.Leaderboard
{
    /// <summary>
    /// This class Holds the visual components of the item; put here references to the views you want
    /// to show or modify when the list requests an update for this items
    /// </summary>
    public class MyListItemViewsHolder : BaseItemViewsHolder
    {
        public override void CollectViews()
        {
            base.CollectViews();
        }
    }
}
