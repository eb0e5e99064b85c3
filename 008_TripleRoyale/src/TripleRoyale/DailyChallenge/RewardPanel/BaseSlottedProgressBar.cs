/*
 * An abstract progress bar made of slots. Each slot entry has an index and is either a normal or a
 * reward slot, and the bar fills entries up to a clamped progress value. Initialize clears every
 * fill, then instantly fills the indices from zero through the progress and runs the subclass
 * hooks without animation. Increment and decrement move the count by one and animate that index's
 * slot and connector fills in turn, awaiting the matching subclass hook for each entry. Subclasses
 * supply the four per-slot hooks and a completion hook that runs after each animated step.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using WELREREN;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.RewardPanel
{
    /// <summary>
    /// One visual slot. Several entries can share an index, such as a normal and a reward slot at
    /// the same step, and connectorFill may be null.
    /// </summary>
    [Serializable]
    public class SlotsData
    {
        public int index;
        public SlotType slotType;
        public WELRERENImage slotFill;
        public WELRERENImage connectorFill;
    }
    public abstract class BaseSlottedProgressBar : MonoBehaviour
    {
        [SerializeField] protected int minProgressCount;
        [SerializeField] protected int maxProgressCount = 7;
        [SerializeField] protected List<SlotsData> slotsData;
        /// <summary>
        /// Index of the last filled step. After Initialize it equals the clamped progress.
        /// </summary>
        protected int currentCount;
        
        protected abstract System.Collections.IEnumerator PostRewardSlotFill(int progressCount, bool isAnimated);

        protected abstract System.Collections.IEnumerator PostSlotFill(int progressCount, bool isAnimated);

        protected abstract System.Collections.IEnumerator PostRewardSlotUnFill(int progressCount, bool isAnimated);

        protected abstract System.Collections.IEnumerator PostSlotUnFill(int progressCount, bool isAnimated);

        protected abstract void PostProgressFillComplete();

        /// <summary>
        /// Holds the most recent fill tween so Dispose can kill it. Earlier tweens in the same step
        /// are overwritten here.
        /// </summary>
        private Tween _fillTweens;
        public virtual void Initialize(int progress)
        {
            currentCount = 0;
            // With a minimum of 0 and a maximum of 7, a progress of 10 becomes 7 and −2 becomes 0.
            progress = Mathf.Clamp(progress, minProgressCount, maxProgressCount);
            foreach (var item in slotsData)
            {
                item.slotFill.fillAmount = 0f;
                if (item.connectorFill != null)
                {
                    item.connectorFill.fillAmount = 0f;
                }
            }

            //To fill previous completed progress
            while (currentCount <= progress)
            {
                // The loop is inclusive: a progress of 3 fills indices 0, 1, 2 and 3. The hooks
                // are started as coroutines and not awaited, so entries are filled one after
                // another without waiting.
                var slots = slotsData.FindAll(x => x.index == currentCount);
                foreach (var item in slots)
                {
                    item.slotFill.fillAmount = 1f;
                    if (item.connectorFill != null)
                    {
                        item.connectorFill.fillAmount = 1f;
                    }
                    switch (item.slotType)
                    {
                        case SlotType.NormalSlot:
                            StartCoroutine(PostSlotFill(currentCount, false));
                            break;
                        case SlotType.RewardSlot:
                            StartCoroutine(PostRewardSlotFill(currentCount, false));
                            break;
                    }
                }

                currentCount++;
            }

            // The loop leaves the count at progress + 1, so it is set back to progress here.
            currentCount = progress;
        }

        public Transform GetCurrentSlot()
        {
            // Returns the slot one step past the current count, using the first matching entry in
            // list order.
            return slotsData.FindAll(x => x.index == (currentCount + 1))[0].slotFill.transform;
        }

        public void IncrementProgressValue()
        {
            // At the maximum the clamp returns the current count, so FillProgress logs an error
            // and does nothing. Decrement behaves the same way at the minimum.
            var target = Mathf.Clamp(currentCount + 1, minProgressCount, maxProgressCount);
            StartCoroutine(FillProgress(target));
        }

        public void DecrementProgressValue()
        {
            var target = Mathf.Clamp(currentCount - 1, minProgressCount, maxProgressCount);
            StartCoroutine(FillProgress(target));
        }

        private System.Collections.IEnumerator FillProgress(int value)
        {
            if (value == currentCount)
            {
                Debug.LogError($"The target {value} is same as current value : {currentCount}");
                yield break;
            }

            if (value < currentCount)
            {
                // Unfill order is the reward slot at this index, if present, then the normal slot.
                // Each connector empties before its slot, every fill takes 0.3 s, and each hook is
                // awaited. The count drops only after all of this.
                var slot = slotsData.Find(x => x.index == currentCount && x.slotType == SlotType.NormalSlot);
                var rewardSlot = slotsData.Find(x => x.index == currentCount && x.slotType == SlotType.RewardSlot);
                var list = new List<SlotsData>();
                if (rewardSlot != null && rewardSlot.index == currentCount)
                {
                    list.Add(rewardSlot);
                }
                list.Add(slot);
                foreach (var item in list)
                {
                    if (item.connectorFill != null)
                    {
                        item.connectorFill.DOFillAmount(0f, 0.3f);
                        yield return new WaitForSeconds(.3f);
                    }

                    item.slotFill.DOFillAmount(0f, 0.3f);
                    yield return new WaitForSeconds(0.3f);
                    switch (item.slotType)
                    {
                        case SlotType.NormalSlot:
                            yield return StartCoroutine(PostSlotUnFill(currentCount, true));
                            break;
                        case SlotType.RewardSlot:
                            yield return StartCoroutine(PostRewardSlotUnFill(currentCount, true));
                            break;
                    }
                }

                currentCount--;
            }
            else
            {
                // The count rises before the lookup, so the newly reached index is the one
                // animated. The normal slot fills before its connector, then the reward slot
                // follows.
                currentCount++;
                var slot = slotsData.Find(x => x.index == currentCount && x.slotType == SlotType.NormalSlot);
                var rewardSlot = slotsData.Find(x => x.index == currentCount && x.slotType == SlotType.RewardSlot);
                var list = new List<SlotsData>() { slot };
                if (rewardSlot != null && rewardSlot.index == currentCount)
                {
                    list.Add(rewardSlot);
                }
                foreach (var item in list)
                {
                    _fillTweens = item.slotFill.DOFillAmount(1f, 0.3f);
                    yield return new WaitForSeconds(.3f);
                    if (item.connectorFill != null)
                    {
                        _fillTweens = item.connectorFill.DOFillAmount(1f, 0.3f);
                        yield return new WaitForSeconds(.3f);
                    }
                    switch (item.slotType)
                    {
                        case SlotType.NormalSlot:
                            yield return StartCoroutine(PostSlotFill(currentCount, true));
                            break;
                        case SlotType.RewardSlot:
                            yield return StartCoroutine(PostRewardSlotFill(currentCount, true));
                            break;
                    }
                }
            }
            // Runs after either direction, but not after the early exit when the target equals the
            // current count.
            PostProgressFillComplete();
        }

        public virtual void Dispose()
        {
            // Only the last fill tween assigned during a fill is killed; unfill tweens are never
            // stored.
            _fillTweens?.Kill();
        }
    }
}
