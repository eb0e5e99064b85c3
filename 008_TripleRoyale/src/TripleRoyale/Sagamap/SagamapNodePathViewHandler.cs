/*
 * Presents one path of map nodes. Initialize takes a SagamapNodeData, gives each serialized node
 * view its level number, indexes the views by level, and sets two path fill images from a table
 * keyed by how many of the path's levels the player has reached. A blocked path also loads a cloud
 * separator prefab asynchronously into its holder; FadeClouds and ResetPath act on that separator.
 * Initialize must run before GetNode or FadeClouds.
 */
using System;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using DG.Tweening;
using JetBrains.Annotations;
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.LLPScene;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;
using TripleRoyale;

namespace TripleRoyale.Sagamap  {
    /// <summary>
    /// Inspector entry pairing a progress count with fill amounts for the odd and even path images.
    /// </summary>
    [Serializable]
    public class FillInfo
    {
        public int index;
        public float oddPathFillValue;
        public float evenPathFillValue;
    }

    public class SagamapNodePath : MonoBehaviour {
        [SerializeField] private List<SagamapNodeViewHandler> nodeViewHandlers;
        [SerializeField] private Transform cloudSeparatorHolder;
        [SerializeField] private GameObject eocText;
        
        [SerializeField] 
        private WELRERENImage oddPathFill;
        
        [SerializeField] 
        private WELRERENImage evenPathFill;

        [SerializeField] 
        private FillInfo[] fillInfo;

        private SagamapCloudSeparatorViewHandler _cloudSeparator;
        private LLPScreenAssetProvider _llpScreenAssetProvider;
        private SagamapNodeData _data;
        
        private Dictionary<int, SagamapNodeViewHandler> nodeLookup;
        private Dictionary<int, FillInfo> _fillInfoDictionary;

        public SagamapNodeData GetData => _data;

        public void Initialize(SagamapNodeData data) {
            InitialiseFillInfoLookup();
            
            _data = data;
            nodeLookup = new Dictionary<int, SagamapNodeViewHandler>();
            _llpScreenAssetProvider = DependencyProvider.GetInstanceAsSingle<LLPScreenAssetProvider>();
            UpdateNodes();
        }

        private void InitialiseFillInfoLookup()
        {
            _fillInfoDictionary = new Dictionary<int, FillInfo>();
            foreach (var fillData in fillInfo)
            {
                // Dictionary.Add throws on a repeated key, so each FillInfo entry needs a distinct
                // index.
                _fillInfoDictionary.Add(fillData.index, fillData);
            }
        }


        // Node index range for each children: 5 per node.
        private void UpdateNodes() {
            if (_data.IsBlocker) {
                SpawnAndEnableBlocker();
            }

            SetEocText(_data.IsEoc);

            // Needs NodeData to have at least as many entries as there are node views, or indexing
            // throws.
            for (int i = 0; i < nodeViewHandlers.Count; i++) {
                int nodeIndex = _data.NodeData[i].NodeIndex;
                nodeViewHandlers[i].Initialize(nodeIndex);
                // Add throws if two views receive the same level.
                nodeLookup.Add(nodeIndex, nodeViewHandlers[i]);
            }

            SetPathProgress();
        }
        
        private void SetPathProgress()
        {
            int i = CalculateIndexForProgressFill();
            FillProgressBar(i);
        }

        private void FillProgressBar(int index)
        {
            // Progress counts without a table entry leave both fill amounts unchanged.
            if (!_fillInfoDictionary.ContainsKey(index)) 
                return;

            oddPathFill.fillAmount = _fillInfoDictionary[index].oddPathFillValue;
            evenPathFill.fillAmount = _fillInfoDictionary[index].evenPathFillValue;
        }

        /// <summary>
        /// Counts the path's levels at or below the latest level, plus one if the level after the
        /// path's highest is also reached.
        /// </summary>
        private int CalculateIndexForProgressFill()
        {
            int latestLevel = DependencyProvider.GetInstanceAsSingle<LevelManager>().GetLatestLevel();
            var highestLevelIndex = 0;
            var localLevelIndex = 0;
            
            foreach (var nodeViewHandler in nodeViewHandlers)
            {
                int nodeLevel = nodeViewHandler.Index;
                
                if (nodeLevel <= latestLevel) localLevelIndex++;
                if (highestLevelIndex < nodeLevel) highestLevelIndex = nodeLevel;
            }
            
            // Example: levels 11 to 15 with latest level 13 give 3; with latest level 16 all five
            // count and 16 passes this check, giving 6.
            if (highestLevelIndex + 1 <= latestLevel) localLevelIndex++;

            return localLevelIndex;
        }
        
        /// <summary>
        /// The method returns at the await, so _cloudSeparator stays null until the prefab arrives;
        /// FadeClouds needs that to have happened.
        /// </summary>
        private async void SpawnAndEnableBlocker() {
            cloudSeparatorHolder.gameObject.SetActive(true);
            _cloudSeparator = await _llpScreenAssetProvider.GetPrefabObject("CloudSeparator", cloudSeparatorHolder);
            // The separator's dummy nodes continue numbering from this path's last node.
            _cloudSeparator.Initialize(_data.NodeData[^1].NodeIndex);
        }
        
        // lowest to highest index
        public int[] GetLevelRangeInScroll()
        {
            // Starting at the extremes lets the first view set both bounds; with no views the
            // result is {Int32.MaxValue, Int32.MinValue}.
            int lowestLevelIndex = Int32.MaxValue;
            int highestLevelIndex = Int32.MinValue;
            
            foreach (var nodeViewHandler in nodeViewHandlers)
            {
                int levelIndex = nodeViewHandler.Index;
                
                if (levelIndex < lowestLevelIndex) lowestLevelIndex = levelIndex;
                if (levelIndex > highestLevelIndex) highestLevelIndex = levelIndex;
            }

            return new[] {lowestLevelIndex, highestLevelIndex};
        }

        public void FadeClouds(Action callBack = null)
        {
            _cloudSeparator.FadeOutClouds(callBack);
        }

        public SagamapNodeViewHandler GetNode(int i)
        {
            // Throws KeyNotFoundException for a level not on this path.
            return nodeLookup[i];
        }

        public void ResetPath() {
            // Only a loaded separator is released; the holder is hidden and every node view
            // disposed either way.
            if (_cloudSeparator != null)
                _llpScreenAssetProvider.ReleaseAssetInstance(_cloudSeparator.gameObject);
            
            cloudSeparatorHolder.gameObject.SetActive(false);
    
            foreach (SagamapNodeViewHandler nodeView in nodeViewHandlers) {
                nodeView.Dispose();
            }
        }

        private void SetEocText(bool visibility)
        {
            eocText.gameObject.SetActive(visibility);
        }

        /// <summary>
        /// Unlike ResetPath, leaves the cloud separator and its holder as they are.
        /// </summary>
        public void Dispose() {
            foreach (SagamapNodeViewHandler nodeView in nodeViewHandlers) {
                nodeView.Dispose();
            }
        }
    }
}
