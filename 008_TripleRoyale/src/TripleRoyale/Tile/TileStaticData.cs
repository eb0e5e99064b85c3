using System.Collections.Generic;

namespace TripleRoyale.Tile
{
    /// <summary>
    /// Links of a tile fixed by the board layout: every tile it covers and its direct parents and
    /// children. Lists are tile ids and start empty.
    /// </summary>
    public class TileStaticData
    {
        public List<int> AllChildrenStaticList { get; set; }

        public List<int> ImmediateParentStaticList { get; set; }

        public List<int> ImmediateChildrenStaticList { get; set; }

        public TileStaticData()
        {
            AllChildrenStaticList = new List<int>();
            ImmediateParentStaticList = new List<int>();
            ImmediateChildrenStaticList = new List<int>();
        }

        /// <summary>
        /// Deep copy: the new object gets its own lists with the same ids.
        /// </summary>
        public TileStaticData(TileStaticData tileStaticData)
        {
            AllChildrenStaticList = CopyList(tileStaticData.AllChildrenStaticList);
            ImmediateParentStaticList = CopyList(tileStaticData.ImmediateParentStaticList);
            ImmediateChildrenStaticList = CopyList(tileStaticData.ImmediateChildrenStaticList);
        }

        private static List<int> CopyList(List<int> source)
        {
            return source == null ? new List<int>() : new List<int>(source);
        }
    }
}
