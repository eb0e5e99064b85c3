/*
 * Flies a batch of reward items to their destinations on a popup. Initialize takes a list of
 * CollectableRewardData and an optional completion Action, then starts a coroutine. The coroutine
 * moves each item under the popup with a staggered pop-in, then tweens each item's position,
 * rotation and scale toward its own end transform. When an item's scale tween ends, its arrival
 * callback fires and its GameObject is destroyed. After the longest flight, the completion Action
 * runs and the popup hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WellaLor;
using DG.Tweening;
using UnityEngine;

namespace TripleRoyale.Popup
{
    /// <summary>
    /// Describes one item's flight: the transform that moves, where it lands, how long it takes,
    /// the scale it ends at and what runs when it arrives.
    /// </summary>
    public class CollectableRewardData
    {
        public Transform Collectable;
        public Transform EndTransform;
        public float Duration;
        public Vector3 Scale;
        public Action PostCollectableReached;

        public CollectableRewardData(Transform collectable, Transform endTransform, float duration,
            Vector3 scale, Action postCollectableReached)
        {
            Collectable = collectable;
            EndTransform = endTransform;
            Duration = duration;
            Scale = scale;
            PostCollectableReached = postCollectableReached;
        }
    }
    
    public class CollectablesPopup: common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        private List<CollectableRewardData> _rewardsData = null;
        private List<Transform> _spawnedRewardItem;
        private Action _onRewardGrantAnimationComplete = null;
        
        public override BaseScreen Initialize(params object[] parameters)
        {
            _spawnedRewardItem = new List<Transform>();
            // parameters[0] must be the List<CollectableRewardData>, because the 'as' cast yields
            // null for any other type.
            _rewardsData = parameters[0] as List<CollectableRewardData>;
            
            if (parameters.Length > 1)
            {
                _onRewardGrantAnimationComplete = (Action) parameters[1];
            }
            StartCoroutine(MoveCollectableToDestination());
            return base.Initialize(parameters);
        }
        
        private IEnumerator MoveCollectableToDestination()
        {
            foreach (var rewardItems in _rewardsData)
            {
                _spawnedRewardItem.Add(rewardItems.Collectable);
                rewardItems.Collectable.SetParent(transform);
                rewardItems.Collectable.DOScale(Vector3.one * 1.1f, 0.3f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForEndOfFrame();

            // This equals the number of reward entries, since the first loop added one transform
            // per entry, so index i refers to the same item in both lists.
            int count = _spawnedRewardItem.Count;
            float longestFlight = 1f;
            for (int i = 0; i < count; i++)
            {
                var item = _rewardsData[i];
                // These are per-iteration copies, because a lambda that captured the for variable
                // i would see its final value by the time the tween completes.
                int index = i;
                longestFlight = Mathf.Max(longestFlight, _rewardsData[i].Duration);
                _spawnedRewardItem[i].DOMove(_rewardsData[i].EndTransform.position,
                    _rewardsData[i].Duration).SetEase(Ease.InBack);

                _spawnedRewardItem[i].DORotate(_rewardsData[i].EndTransform.eulerAngles,
                    _rewardsData[i].Duration, RotateMode.Fast).SetEase(Ease.InSine);
                
                // Only the scale tween carries OnComplete, and it runs for the same Duration as
                // the move, so the item is destroyed once it has reached its end position.
                _spawnedRewardItem[i].DOScale(_rewardsData[i].Scale,
                    _rewardsData[i].Duration).SetEase(Ease.InBack).OnComplete(() =>
                {
                    _rewardsData[index].PostCollectableReached?.Invoke();
                    Destroy(item.Collectable.gameObject);
                });
                
                yield return new WaitForSeconds(0.1f);
            }

            // Waits at least 1 s, or the longest flight Duration, so every item has landed
            // before the popup hides.
            yield return new WaitForSeconds(longestFlight);
            _onRewardGrantAnimationComplete?.Invoke();
            CheckHide();
        }

        public override void SetViewTracking()
        {
        }

        public override void SetCloseTracking()
        {
        }

        /// <summary>
        /// Left empty so the hardware back button does nothing while this popup is showing.
        /// </summary>
        public override void HardwareBackButtonPressed() {}
    }
}
