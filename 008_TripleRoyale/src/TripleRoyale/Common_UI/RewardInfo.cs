/*
 * Shows one game reward as an icon and a quantity label, and keeps the reward so other code can
 * read it back later.
 */
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.Reward;
using UnityEngine;

namespace TripleRoyale.Common_UI
{
    public class RewardInfo : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        WELRERENImage rewardIcon;

        [SerializeField]
        WELRERENText rewardQuantity;

        #endregion Serialized Fields
        
        #region Variables

        GameReward _gameReward;
        
        #endregion
        
        #region Public methods

        public void Initialise(GameReward gameReward)
        {
            _gameReward = gameReward;
            // The icon sprite comes from the singleton GameRewardsManager, looked up through the
            // dependency provider and keyed by reward type.
            var rewardManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();

            rewardIcon.sprite = rewardManager.GetSpriteForReward(gameReward.RewardType);
            // Quantity is shown as its plain ToString text, with no prefix.
            rewardQuantity.text = gameReward.Quantity.ToString();
        }

        public GameReward GetGameReward()
        {
            return _gameReward;
        }
        
        #endregion Public methods
    }
}
