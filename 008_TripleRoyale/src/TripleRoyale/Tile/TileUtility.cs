/*
 * Builds a parent/child graph of tiles from each model's immediate parent and child ids, and keeps
 * it updated as tiles are removed. Roots are nodes with no parents, and leaves are nodes with no
 * children. Removing a node through either update method detaches it from its neighbours in both
 * directions. Any neighbour left without parents is promoted to root, and any left without
 * children is promoted to leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TripleRoyale.Tile
{
    public class TileUtility
    {
        /// <summary>
        /// Based on the Tile Transforms, figure out their parentage, and construct a graph model from it.
        /// This graph model will be useful to figure out if the child tiles of a node is accessible or not.
        /// Does not account for overlapping accessibility.
        /// </summary>
        /// <param name="tilesDictionary"></param>
        /// <returns>Tile Graph</returns>
        public static TileGraph CreateGraphFromTiles(IReadOnlyDictionary<int, TileModel> tilesDictionary)
        {
            TileGraph tileGraph = new TileGraph();
            Dictionary<int, TileGraphNode> tileGraphDictionary = new Dictionary<int, TileGraphNode>();
            HashSet<int> rootNodes = new HashSet<int>();

            foreach (var tileId in tilesDictionary.Keys)
            {
                var tile = tilesDictionary[tileId];
                
                // Step 1 - Initialise the graph node
                TileGraphNode tileGraphNode = new TileGraphNode();
                tileGraphNode.TileId = tileId;

                // Step 2 - Assign Parents
                List<int> transformParentsList = new List<int>();
                foreach (var parent in tile.TileDynamicData.ImmediateParentDynamicList)
                {
                    transformParentsList.Add(parent);
                }
                // Copies the ids into fresh sets so later graph updates do not touch the model's
                // lists. Repeated ids collapse into one.
                tileGraphNode.TileParents = new HashSet<int>(transformParentsList);
                
                // Step 3 - Assign Children
                List<int> transformChildrenList = new List<int>();
                foreach (var child in tile.TileDynamicData.ImmediateChildrenDynamicList)
                {
                    transformChildrenList.Add(child);
                }
                tileGraphNode.TileChildren = new HashSet<int>(transformChildrenList);
                
                tileGraphDictionary.Add(tileId, tileGraphNode);

                // Detect Root node
                if (tileGraphNode.TileParents.Count == 0)
                {
                    rootNodes.Add(tileGraphNode.TileId);
                }
            }
            tileGraph.TileGraphDictionary = tileGraphDictionary;
            tileGraph.RootNodes = rootNodes;

            tileGraph.LeafNodes = new HashSet<int>();
            // Detect leaf nodes
            foreach (var nodeId in tileGraphDictionary.Keys)
            {
                if (tileGraphDictionary[nodeId].TileChildren.Count == 0)
                {
                    tileGraph.LeafNodes.Add(nodeId);
                }
            }
            
            return tileGraph;
        }

        /// <summary>
        /// A struct, but its sets are references, so changing TileParents or TileChildren through a
        /// dictionary lookup changes the stored node.
        /// </summary>
        public struct TileGraphNode
        {
            public int TileId;

            public HashSet<int> TileParents { get; set; }

            public HashSet<int> TileChildren { get; set; }
        }

        /// <summary>
        /// Also a struct whose fields are references. Copies of a TileGraph share the same
        /// dictionary and sets, so updates made through any copy are seen by all of them.
        /// </summary>
        public struct TileGraph
        {
            public Dictionary<int, TileGraphNode> TileGraphDictionary;
            public HashSet<int> RootNodes;
            public HashSet<int> LeafNodes;

            /// <summary>
            /// Calls the leaf update with errors suppressed, and that update calls back here
            /// suppressed. By then the node is gone from RootNodes, so the pair stops after one
            /// round. The node itself stays in TileGraphDictionary. For example, say A is the
            /// parent of B and C, and B also has parent D. Removing root A leaves B with parent D
            /// and makes C a root. A is not a leaf, so the leaf step returns quietly.
            /// </summary>
            public void UpdateGraphPostRemovingRootNode(int nodeId, bool suppressErrors = false)
            {
                if (!RootNodes.Contains(nodeId))
                {
                    if (!suppressErrors)
                    {
                        Debug.LogError(String.Format("NodeID {0} not a root node, aborting",nodeId));
                    }
                    return;
                }

                RootNodes.Remove(nodeId);
                var rootNode = TileGraphDictionary[nodeId];

                foreach (var childId in rootNode.TileChildren)
                {
                    TileGraphDictionary[childId].TileParents.Remove(nodeId);
                    if (TileGraphDictionary[childId].TileParents.Count == 0)
                    {
                        RootNodes.Add(childId);
                    }
                }

                UpdateGraphPostRemovingLeafNode(nodeId, true);
            }
            
            /// <summary>
            /// Mirrors the root update, swapping children and parents: each parent loses this node
            /// as a child and becomes a leaf once it has none left. For example, removing leaf C,
            /// whose only parent A still has child B, leaves A as a non-leaf.
            /// </summary>
            public void UpdateGraphPostRemovingLeafNode(int nodeId, bool suppressErrors = false)
            {
                if (!LeafNodes.Contains(nodeId))
                {
                    if (!suppressErrors)
                    {
                        Debug.LogError(String.Format("NodeID {0} not a leaf node, aborting",nodeId));
                    }
                    return;
                }
                
                LeafNodes.Remove(nodeId);
                var leafNode = TileGraphDictionary[nodeId];

                foreach (var parentId in leafNode.TileParents)
                {
                    TileGraphDictionary[parentId].TileChildren.Remove(nodeId);
                    if (TileGraphDictionary[parentId].TileChildren.Count == 0)
                    {
                        LeafNodes.Add(parentId);
                    }
                }
                
                UpdateGraphPostRemovingRootNode(nodeId, true);
            }
        }
    }
}
