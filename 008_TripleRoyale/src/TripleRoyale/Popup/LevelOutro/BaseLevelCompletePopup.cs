/*
 * Base class for the level-complete popup. Every hook here returns a default: no leaderboard icon
 * manager, level not won, not eligible for a bonus level, and transitions and tracking that do
 * nothing. LevelCompleteAutoPopupManager reads HasLevelWon and IsLevelEligibleToSurfaceBonusLevel
 * and reports back through RaiseLevelOutroStateMachineTransition, so subclasses must override
 * these to take part in the outro.
 */
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using TripleRoyale.Leaderboard;

namespace TripleRoyale.Popup.LevelOutro
{
    public class BaseLevelCompletePopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        public override void SetViewTracking()
        {
           
        }

        public override void SetCloseTracking()
        {
            
        }

        public virtual LeaderboardIconManager GetLeaderboardIconManager()
        {
            return null;
        }

        public virtual bool HasLevelWon()
        {
            return false;
        }

        public virtual void RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions autoPopupSurfacingComplete)
        {
            
        }

        public virtual bool IsLevelEligibleToSurfaceBonusLevel()
        {
            return false;
        }
    }
}
