/*
 * Shows the saga map as a recycled OSA scroll list of path pieces, each holding up to five level
 * nodes. Initialize must run first: it creates the data list and the level-to-path lookup, then
 * starts OSA. InitDataList builds one data item per path piece, adds them in a coroutine a frame
 * later, fills the lookup and calls back after another frame; UpdateDataList followed by
 * OnDataListUpdated rebuilds the same data in place. The lookup lets callers scroll to or fetch
 * the path that holds a given level. Visible path views are reset on recycle and disposed along
 * with the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using ObsaRio.AudioManagement;
using Core;
using UnityEngine;

namespace TripleRoyale.Sagamap
{
    [Serializable]
    public class SagamapNodeParams : BaseParamsWithPrefabAndData<SagamapNodeData>
    {
    }
    
    public class SagamapNodePathPrefab : BaseItemViewsHolder
    {
        
    }
    public class SagamapScrollView : OSA<SagamapNodeParams, SagamapNodePathPrefab>, IDisposable
    {
        private const int NodesInPath = 5;
        private int _totalNodes;
        private bool _isInitialized;
        /// <summary>
        /// Static, so it is shared by every instance; each Initialize replaces it with a new list.
        /// </summary>
        private static List<SagamapNodeData> _sagamapNodeDatum;
        /// <summary>
        /// Maps a level index to the index of the path piece that shows it.
        /// </summary>
        private Dictionary<int, int> _nodeToNodePathLookup;
        public void Initialize()
        {
            _isInitialized = true;
            _sagamapNodeDatum = new List<SagamapNodeData>();
            _nodeToNodePathLookup = new Dictionary<int, int>();
            base.Start();
        }
        
        /// <summary>
        /// Does nothing until Initialize has run. One extra path's worth is added before the
        /// integer division so that a partial last path is covered: 23 levels give (23 + 5) / 5 = 5
        /// paths, and 20 levels also give 5.
        /// </summary>
        public void InitDataList(int totalNodes, Action callBack = null)
        {
            if (!_isInitialized) return;
            
            _totalNodes = totalNodes;
            _totalNodes += NodesInPath;
            var totalPathInScroll = _totalNodes / NodesInPath;

            _sagamapNodeDatum.Clear();
            
            for (var i = 0; i < totalPathInScroll; i++)
            {
                var data = new SagamapNodeData(i, totalPathInScroll);
                _sagamapNodeDatum.Add(data);
            }

            InitScrollView(_sagamapNodeDatum, callBack);
        }
        
        /// <summary>
        /// Rebuilds only the cached list; OnDataListUpdated must run next for the scroll view to
        /// show it. The level to path lookup is extended there as well.
        /// </summary>
        public void UpdateDataList(int totalNodes, Action callBack = null)
        {
            _totalNodes = totalNodes;
            _totalNodes += NodesInPath;
            var totalPathInScroll = _totalNodes / NodesInPath;

            _sagamapNodeDatum.Clear();
            
            for (var i = 0; i < totalPathInScroll; i++)
            {
                var data = new SagamapNodeData(i, totalPathInScroll);
                _sagamapNodeDatum.Add(data);
            }
        }
        
        public void OnDataListUpdated()
        {
            _Params.Data.Clear();

            var totalData = _sagamapNodeDatum.Count;
            for (int i = 0; i < totalData; i++)
            {
                _Params.Data.Add(_sagamapNodeDatum[i]);
                for (var j = 0; j < _sagamapNodeDatum[i].NodeData.Count; j++)
                {
                    // The indexer overwrites existing entries, so levels already mapped by an
                    // earlier build are updated here rather than rejected.
                    _nodeToNodePathLookup[_sagamapNodeDatum[i].NodeData[j].NodeIndex] = _sagamapNodeDatum[i].NodePathChildIndex;
                }
            }
            
            ResetItems(totalData);
        }
    
        
        protected override SagamapNodePathPrefab CreateViewsHolder(int itemIndex)
        {
            var instance = new SagamapNodePathPrefab();
            instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex, true);
            CorrectSiblingIndexInHierarchy();
            return instance;
        }

        /// <summary>
        /// Moving each visible item to the first sibling in turn reverses their hierarchy order:
        /// items A, B, C end up as C, B, A, so earlier items render on top of later ones.
        /// </summary>
        private void CorrectSiblingIndexInHierarchy()
        {
            for (int i = 0; i < _VisibleItems.Count; i++)
            {
                _VisibleItems[i].root.transform.SetAsFirstSibling();
            }
        }

        protected override void UpdateViewsHolder(SagamapNodePathPrefab newOrRecycled)
        {
            var dataItem = _Params.Data[newOrRecycled.ItemIndex];
            var component = newOrRecycled.root.GetComponent<SagamapNodePath>();
            
            component.gameObject.SetActive(true);    
            component.Initialize(dataItem);
            
            CorrectSiblingIndexInHierarchy();
        }
        
        /// <summary>
        /// Each path view is reset before OSA recycles or disables it.
        /// </summary>
        protected override void OnBeforeRecycleOrDisableViewsHolder(SagamapNodePathPrefab inRecycleBinOrVisible, int newItemIndex)
        {
            inRecycleBinOrVisible.root.GetComponent<SagamapNodePath>().ResetPath();
            base.OnBeforeRecycleOrDisableViewsHolder(inRecycleBinOrVisible, newItemIndex);
        }

        private void InitScrollView(List<SagamapNodeData> data, Action callBack = null)
        {
            StartCoroutine(InitScrollViewCoroutine(data, callBack));
        }

        /// <summary>
        /// The list is cleared and a frame passes before items are added, and the callback runs
        /// only after a further end-of-frame wait following ResetItems.
        /// </summary>
        private IEnumerator InitScrollViewCoroutine(List<SagamapNodeData> data, Action callBack = null)
        {
            _Params.Data.Clear(); // resetting the scroll before adding more items

            yield return new WaitForEndOfFrame();

            for (int nodeIndex = 0; nodeIndex < data.Count; nodeIndex++)
            {
                _Params.Data.Add(data[nodeIndex]); // Add a new model to the scroll view
                for (var j = 0; j < data[nodeIndex].NodeData.Count; j++)
                {
                    // Dictionary.Add throws if a level is already mapped, so this path relies on
                    // the fresh lookup that Initialize creates.
                    _nodeToNodePathLookup.Add(data[nodeIndex].NodeData[j].NodeIndex, data[nodeIndex].NodePathChildIndex);
                }
            }

            ResetItems(data.Count);

            yield return new WaitForEndOfFrame();

            callBack?.Invoke();
        }
        
        /// <summary>
        /// The lookup indexer throws KeyNotFoundException for a level with no path piece, whereas
        /// GetNodePath returns null instead.
        /// </summary>
        public void ScrollToIndex(int index, float offset)
        {
            var nodePath = GetNodePathIndex(index);
            ScrollTo(nodePath, offset, 0.5f);
        }
        
        public void ToggleInteraction(bool isInteractable)
        {
            Parameters.ScrollEnabled = isInteractable;
            Parameters.DragEnabled = isInteractable;
        }
        
        private int GetNodePathIndex(int index)
        {
            return _nodeToNodePathLookup[index];
        }
        
        /// <summary>
        /// Returns null when the level has no path piece or that path piece is not currently
        /// visible.
        /// </summary>
        public SagamapNodePath GetNodePath(int levelIndex)
        {
            if (!_nodeToNodePathLookup.ContainsKey(levelIndex))
            {
                return null;
            }

            var nodePathIndex = _nodeToNodePathLookup[levelIndex];

            var viewHolder = GetItemViewsHolderIfVisible(nodePathIndex);
            if (viewHolder == null) return null;
            
            var nodePath = viewHolder.root.GetComponent<SagamapNodePath>();

            if (nodePath == null)
            {
                Debug.LogError($"{levelIndex} Node is not visible but is trying to access");
            }
            
            return nodePath;
        }

        /// <summary>
        /// Only the currently visible path views are disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _VisibleItems)
            {
                item.root.GetComponent<SagamapNodePath>().Dispose();
            }
        }
        
        /// <summary>
        /// Reports the last and first visible levels. With no visible item the values fall back to
        /// int.MinValue and int.MaxValue. For the last item, the first entry of its range is used
        /// when that entry is 1, and the second entry otherwise.
        /// </summary>
        public void OnScroll()
        {
            int[] firstVisibleLevelRange = GetLevelRangeInVisibleItem(0);
            int[] lastVisibleItemLevelRange = GetLevelRangeInVisibleItem(VisibleItemsCount-1);

            int lastVisibleLevel = (lastVisibleItemLevelRange != null ? (lastVisibleItemLevelRange[0] == 1 ? lastVisibleItemLevelRange[0] : lastVisibleItemLevelRange[1]) : int.MinValue);
            int firstVisibleLevel = (firstVisibleLevelRange != null ? firstVisibleLevelRange[0] : int.MaxValue);
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "scroll", lastVisibleLevel.ToString(), firstVisibleLevel.ToString());
        }

        private int[] GetLevelRangeInVisibleItem(int index)
        {
            if (_VisibleItems.Count > index)
            {
                var root = _VisibleItems[index].root;
                if (root != null)
                {
                    var sagamapNodePath = root.GetComponent<SagamapNodePath>();
                    if (sagamapNodePath)
                        return sagamapNodePath.GetLevelRangeInScroll();
                }
            }
            return null;
        }
    }
}
