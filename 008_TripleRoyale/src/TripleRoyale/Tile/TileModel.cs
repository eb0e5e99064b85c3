/*
 * Plain data for one tile: its placement, its type, and static and dynamic data about children and
 * parents. The copy constructor copies the data objects through their own copy constructors. It
 * then sets AllChildrenStaticList to the source's list, so the original and the copy share that
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.Tile
{
    public class TileModel
    {
        #region Properties

        public Vector3 position { get; set; }

        public Quaternion rotation { get; }
        public float RotationAlongXAxis;

        public Tiletype Tiletype { get; set; }

        public TileStaticData TileStaticData { get; }

        public TileDynamicData TileDynamicData { get; }
        public float Side = 1f;

        #endregion

        #region Constructor

        public TileModel(Vector3 position,
            Quaternion rotation,
            List<int> allChildrenStaticList)
        {
            this.position = position;
            this.rotation = rotation;
            this.TileStaticData = new TileStaticData();
            this.TileDynamicData = new TileDynamicData();
            this.TileStaticData.AllChildrenStaticList = new List<int>(allChildrenStaticList);
        }

        public TileModel(TileModel tileModel)
        {
            // RotationAlongXAxis and Side are not copied, so the copy starts at 0 and 1.
            position = tileModel.position;
            rotation = tileModel.rotation;
            Tiletype = tileModel.Tiletype;
            TileStaticData = new TileStaticData(tileModel.TileStaticData);
            TileDynamicData = new TileDynamicData(tileModel.TileDynamicData);
            TileStaticData.AllChildrenStaticList = tileModel.TileStaticData.AllChildrenStaticList;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the given list itself, so later changes to that list show in the model.
        /// </summary>
        public void SetAllOverlappingChildren(List<int> allOverlappingChildrenList)
        {
            TileDynamicData.OverlappingChildren = allOverlappingChildrenList;
        }

        #endregion
    }
}
