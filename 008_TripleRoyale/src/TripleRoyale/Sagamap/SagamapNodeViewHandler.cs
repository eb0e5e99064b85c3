/*
 * Drives one level node on the saga map. Initialize resets the node's look, stores its level index
 * and works out a state from the level manager. The state then sets the background sprite, text
 * colour, scale and button state, and for chapter-end nodes adds a gift box. The gift box is
 * loaded asynchronously through the screen asset provider or reused from the holder's existing
 * child, and it is released again when the node is reused for a locked or active level. A click
 * selects the node's level and opens gameplay, guarded by a static flag that all nodes share and
 * the saga map screen toggles.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.Common_UI;
using Core;
using TripleRoyale.GameBoard;
using TripleRoyale.LLPScene;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace TripleRoyale.Sagamap
{
    public class SagamapNodeViewHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] private WELREREN.WELRERENImage nodeBgImage;
        [SerializeField] private WELREREN.WELRERENText nodeIndexText;
        [SerializeField] private WELRERENButton nodeButton;
        [SerializeField] private Transform giftBoxHolder;
        [SerializeField] private Color otherStateNodeColor;
        [SerializeField] private Color activeNodeColor;
        [SerializeField] private Color milestoneNodeColor;
        
        public int Index => index;
        
        private SagamapNodeGiftBoxHandler _sagaMapNodeGiftBoxHandler = null;
        [SerializeField] private int index;
        private SagamapNodeState _nodeState;
        private LLPScreenAssetProvider _llpScreenAssetProvider;
        private Managers.LevelManager _levelManager;

        private bool _isDummyNode;

        /// <summary>
        /// Shared by every node: the first accepted click clears it, so later clicks on any node
        /// are ignored until the saga map screen sets it back to true.
        /// </summary>
        public static bool NodeInteractable = true;
        /// <summary>
        /// Dummy nodes always resolve to Locked regardless of the level index. The click listener
        /// is removed and re-added on each call, so a reused node keeps a single listener.
        /// </summary>
        public void Initialize(int nodeIndex, bool isDummyNode = false)
        {
            _isDummyNode = isDummyNode;
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _llpScreenAssetProvider = DependencyProvider.GetInstanceAsSingle<LLPScreenAssetProvider>();
            giftBoxHolder.gameObject.SetActive(false);
            
            // Defaults go first because the state setup below only disables the button or enlarges
            // the background, so a reused node would otherwise keep the previous level's settings.
            SetDefaultNodeState();
            // The index must be stored before the state is computed, since GetNodeState and the
            // sprite and colour lookups read the field.
            SetNodeIndex(nodeIndex);
            SetNodeState();
            
            nodeButton.onClick.RemoveListener(OnNodeClicked);
            nodeButton.onClick.AddListener(OnNodeClicked);
        }
        
        private void SetDefaultNodeState()
        {
            nodeButton.interactable = true;
            nodeBgImage.transform.localScale = Vector3.one;
        }
        
        private void SetNodeIndex(int index)
        {
            this.index = index;
            nodeIndexText.text = index.ToString();
        }

        /// <summary>
        /// Because this is async void, Initialize returns before a milestone node's gift box has
        /// loaded, and for milestone nodes the sprite and text colour are applied only after that
        /// await. Completed nodes match none of the cases and keep the defaults.
        /// </summary>
        private async void SetNodeState()
        {
            _nodeState = GetNodeState(index);
            
            switch (_nodeState)
            {
                case SagamapNodeState.MileStone:
                    await SetupMilestoneNode();
                    break;
                
                case SagamapNodeState.Locked:
                    nodeButton.interactable = false;
                    giftBoxHolder.gameObject.SetActive(false);
                    CheckAndReleaseGiftBoxInstance();

                    break;
                
                case SagamapNodeState.Active:
                    nodeBgImage.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    giftBoxHolder.gameObject.SetActive(false);
                    CheckAndReleaseGiftBoxInstance();

                    break;
            }

            nodeBgImage.sprite = _llpScreenAssetProvider.GetSprite(GetSpriteNameForNodeState(_nodeState));
            nodeIndexText.color = GetNodeTextColor(_nodeState);
        }
        
        /// <summary>
        /// Checks run in order and later ones override earlier ones. Dummy levels and levels beyond
        /// the end of content stay Locked. An unlocked level is Active if it is the latest level,
        /// else Completed. A level that ends its chapter becomes MileStone whether or not it is
        /// unlocked. With latest level 10, a chapter ending at 15 and content ending at 100: 8 is
        /// Completed, 10 Active, 12 Locked, 15 MileStone and 101 Locked.
        /// </summary>
        private SagamapNodeState GetNodeState(int indx)
        {
            var state = SagamapNodeState.Locked;
            if (_isDummyNode)
                return state;
            
            if (indx > _levelManager.GetEndOfContentLevel())
                return state;
            
            if (_levelManager.IsLevelUnlocked(indx))
                state = _levelManager.GetLatestLevel() == indx ? SagamapNodeState.Active : SagamapNodeState.Completed;
            
            var chapter = _levelManager.GetChapterForLevel(indx);
            if (indx == _levelManager.GetEndLevelForGroup(chapter))
                state = SagamapNodeState.MileStone;

            return state;
        }
        
        /// <summary>
        /// A locked milestone keeps its gift box but loses its button; a milestone that is the
        /// latest level is scaled to 1.2 rather than the 1.3 used for an active node.
        /// </summary>
        private async Task SetupMilestoneNode()
        {
            if (!DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>().IsLevelUnlocked(index))
            {
                nodeButton.interactable = false;
            }
            
            if (index == _levelManager.GetLatestLevel())
            {
                nodeBgImage.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            }
            
            // An empty holder means no gift box yet, so one is loaded into it; otherwise the first
            // child left by an earlier setup is reused instead of loading a second copy.
            if (giftBoxHolder.childCount == 0)
            {
                giftBoxHolder.gameObject.SetActive(true);
                _sagaMapNodeGiftBoxHandler = await _llpScreenAssetProvider.GetNodeGiftBox("NodeGiftBox", giftBoxHolder);
            }
            else
            {
                giftBoxHolder.gameObject.SetActive(true);
                _sagaMapNodeGiftBoxHandler = giftBoxHolder.GetChild(0).GetComponent<SagamapNodeGiftBoxHandler>();
            }

            // The gift box shows whether the chapter reward was collected, and it bounces only
            // while the reward is still uncollected.
            _sagaMapNodeGiftBoxHandler.Initialize();
            _sagaMapNodeGiftBoxHandler.RefreshGiftBoxState(_levelManager.IsChapterRewardCollected(_levelManager.GetChapterForLevel(index)));
            if (!_levelManager.IsChapterRewardCollected(_levelManager.GetChapterForLevel(index)))
            {
                _sagaMapNodeGiftBoxHandler.PlayBounce();
            }
        }

        /// <summary>
        /// Being the latest level wins over the state, so a milestone that is also the latest level
        /// uses the active colour; states outside the switch also fall back to it.
        /// </summary>
        private Color GetNodeTextColor(SagamapNodeState nodeState)
        {
            if (index == _levelManager.GetLatestLevel())
                return activeNodeColor;

            switch (nodeState)
            {
                case SagamapNodeState.Active:
                    return activeNodeColor;
                
                case SagamapNodeState.MileStone:
                    return milestoneNodeColor;
                
                case SagamapNodeState.Locked:
                case SagamapNodeState.Completed:
                    return otherStateNodeColor;
            }

            return activeNodeColor;
        }
        
        /// <summary>
        /// As with the colour, the latest level always gets the green sprite; an unmatched state
        /// yields an empty sprite name.
        /// </summary>
        private string GetSpriteNameForNodeState(SagamapNodeState nodeState)
        {
            if (index == _levelManager.GetLatestLevel())
                return "sp_SM_NodeGreen";

            switch (nodeState)
            {
                case SagamapNodeState.Locked:
                    return "sp_SM_NodeWhite";
                
                case SagamapNodeState.Completed:
                    return "sp_SM_NodeCompleted";
                
                case SagamapNodeState.Active:
                    return "sp_SM_NodeGreen";
                
                case SagamapNodeState.MileStone:
                    return "sp_SM_NodeYellow";
            }

            return string.Empty;
        }
        
        public void SetNodeActiveStatus(bool isEnabled)
        {
            gameObject.SetActive(isEnabled);
        }

        /// <summary>
        /// The level button on the saga map screen is disabled and the click is tracked before the
        /// shared flag is checked, so both happen even when the click is then ignored.
        /// </summary>
        private void OnNodeClicked()
        {
            if(PSScreenManager.GetTopMostTweenedScreen() is SagamapScreen sagaScreen)
                sagaScreen.SetLevelCtaInteraction(false);
            
            SendNodeClickedTracking();
            
            if(!NodeInteractable)
                return;

            NodeInteractable = false;
            
            DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>().SetSelectedLevelIndex(index);
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("home", GameplayModes.NormalGamePlay);
        }

        /// <summary>
        /// Needs a gift box instance, which exists only once milestone setup has finished;
        /// otherwise an error is logged and the callback is never invoked.
        /// </summary>
        public void FadeOutGiftBox(Action callBack = null)
        {
            if (_sagaMapNodeGiftBoxHandler == null)
            {
                Debug.LogError("Fade gift box called for node without gift box instance");
                return;
            }
            _sagaMapNodeGiftBoxHandler.FadeOutGiftBox(callBack);
        }
        
        public void FadeInGiftBox(Action callBack = null)
        {
            if (_sagaMapNodeGiftBoxHandler == null)
            {
                Debug.LogError("Fade gift box called for node without gift box instance");
                return;
            }
            _sagaMapNodeGiftBoxHandler.FadeInGiftBox(callBack);
        }

        private void SendNodeClickedTracking()
        {
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "node", _nodeState.ToString(), index.ToString());
        }

        /// <summary>
        /// Disposes the gift box handler but neither releases the instance nor clears the field.
        /// </summary>
        public void Dispose()
        {
            if(_sagaMapNodeGiftBoxHandler != null)
                _sagaMapNodeGiftBoxHandler.Dispose();
        }

        /// <summary>
        /// The order matters: ReleaseGiftBoxInstance returns early on a null handler, so the field
        /// is cleared only after the instance has gone back to the asset provider.
        /// </summary>
        private void CheckAndReleaseGiftBoxInstance()
        {
            if (_sagaMapNodeGiftBoxHandler != null)
            {
                _sagaMapNodeGiftBoxHandler.Dispose();
                giftBoxHolder.gameObject.SetActive(false);
                ReleaseGiftBoxInstance();
                _sagaMapNodeGiftBoxHandler = null;
            }
        }
        private void ReleaseGiftBoxInstance()
        {
            if (_sagaMapNodeGiftBoxHandler == null)
                return;
            
            _llpScreenAssetProvider.ReleaseAssetInstance(_sagaMapNodeGiftBoxHandler.gameObject);
        }
        
        public void RefreshGiftBoxState(bool isChapterRewardCollected)
        {
            if (_sagaMapNodeGiftBoxHandler == null)
            {
                Debug.LogError("Fade gift box called for node without gift box instance");
                return;
            }
            _sagaMapNodeGiftBoxHandler.RefreshGiftBoxState(isChapterRewardCollected);
        }
    }
}
