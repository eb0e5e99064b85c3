/*
 * Shows a cloud overlay whose placeholder nodes are numbered after a given level, and fades the
 * overlay out on request, running an optional callback when the fade ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace TripleRoyale.Sagamap
{
    public class SagamapCloudSeparatorViewHandler : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private List<SagamapNodeViewHandler> dummyNodeList;
        
        public void Initialize(int lastLevelIndex) => UpdateDummyNodesWithLevelNumbers(lastLevelIndex);

        private void UpdateDummyNodesWithLevelNumbers(int lastLevelIndex)
        {
            // Numbering starts one past the given level: with lastLevelIndex 25 and three dummy
            // nodes, they show 26, 27 and 28.
            lastLevelIndex++;
            
            foreach (var node in dummyNodeList)
            {
                node.Initialize(lastLevelIndex, isDummyNode: true);
                lastLevelIndex++;
            }
        }

        public void FadeOutClouds(Action callBack = null)
        {
            _canvasGroup.DOFade(0, 0.5f).OnComplete(() =>
            {
                callBack?.Invoke();
            }).Play();
        }
    }
}
