/*
 * Builds the model for one path of five map nodes. From the path's position among all paths it
 * derives its nodes' level numbers, then asks the level manager whether the path lies past the end
 * of content and whether it should be blocked. NodeData holds one level number.
 */
using System.Collections.Generic;
using Managers;
using ObsaRio.DependencyManagement;

namespace TripleRoyale.Sagamap  {
    public class SagamapNodeData {
        private const int NodeCountInPath = 5;

        public readonly int NodePathChildIndex;
        public readonly List<NodeData> NodeData;
        public readonly bool IsBlocker;
        public readonly bool IsEoc;

        private readonly LevelManager _levelManager;

        public SagamapNodeData(int nodePathChildIndex, int totalNodePath) {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            NodePathChildIndex = nodePathChildIndex;
            NodeData = new List<NodeData>(GetNodeData(totalNodePath));
            // IsBlocker and IsEoc read the first node's index, so NodeData must be filled before
            // these lines.
            IsBlocker = IsBlockerPath(NodeData[0].NodeIndex);
            IsEoc = IsEndOfContent(NodeData[0].NodeIndex);
        }

        private bool IsEndOfContent(int nodeIndex)
        {
            return _levelManager.GetEndOfContentLevel() < nodeIndex;
        }

        private bool IsBlockerPath(int startNodeIndex)
        {
            if (_levelManager.GetEndOfContentLevel() < startNodeIndex)
                return true;

            int chapter = _levelManager.GetChapterForLevel(startNodeIndex);
            int chapterStartLevelIndex = _levelManager.GetStartLevelForGroup(chapter);

            // Apart from paths past the end of content, only a path starting exactly on the first
            // level of a chapter after chapter 1 can be blocked.
            if (chapter == 1 ||
                startNodeIndex != chapterStartLevelIndex) 
                return false;
            
            // Such a path is blocked while its chapter's group is locked or the previous chapter's
            // reward is still uncollected.
            if (!_levelManager.IsGroupUnlocked(chapter))
                return true;

            if (!_levelManager.IsChapterRewardCollected(chapter - 1))
                return true;

            return false;
        }
        
        private List<NodeData> GetNodeData(int totalNodePath) {
            List<NodeData> nodeData = new List<NodeData>();

            for (int i = 0; i < NodeCountInPath; i++) {
                // Paths count down from the top: with totalNodePath 10, child 0 gets levels 46 to
                // 50 and child 9 gets levels 1 to 5.
                int nodeIndex = (totalNodePath - 1 - NodePathChildIndex) * NodeCountInPath + (i + 1);
                nodeData.Add(new NodeData(nodeIndex));
            }

            return nodeData;
        }
    }

    public class NodeData {
        public readonly int NodeIndex;

        public NodeData(int nodeIndex) {
            NodeIndex = nodeIndex;
        }
    }
}
