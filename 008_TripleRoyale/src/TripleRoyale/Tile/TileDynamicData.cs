using System.Collections.Generic;

namespace TripleRoyale.Tile
{
    /// <summary>
    /// Links of a tile as they stand during play: the direct parents still covering it, the direct
    /// children it still covers, and every tile overlapping it. Lists are tile ids and start empty.
    /// </summary>
    public class TileDynamicData
    {
        public List<int> ImmediateParentDynamicList { get; set; }

        public List<int> ImmediateChildrenDynamicList { get; set; }

        public List<int> OverlappingChildren { get; set; }

        public TileDynamicData()
        {
            ImmediateParentDynamicList = new List<int>();
            ImmediateChildrenDynamicList = new List<int>();
            OverlappingChildren = new List<int>();
        }

        /// <summary>
        /// Deep copy: the new object gets its own lists with the same ids.
        /// </summary>
        public TileDynamicData(TileDynamicData tileDynamicData)
        {
            ImmediateParentDynamicList = CopyList(tileDynamicData.ImmediateParentDynamicList);
            ImmediateChildrenDynamicList = CopyList(tileDynamicData.ImmediateChildrenDynamicList);
            OverlappingChildren = CopyList(tileDynamicData.OverlappingChildren);
        }

        private static List<int> CopyList(List<int> source)
        {
            return source == null ? new List<int>() : new List<int>(source);
        }
    }
}
