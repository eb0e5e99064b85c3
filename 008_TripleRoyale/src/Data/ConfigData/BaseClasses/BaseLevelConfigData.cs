/*
 * Describes one level's board as serialized config and works out the grid area that its layers
 * actually use. Each LayerData holds a run-length string of empty and tile cells. GetGridBounds
 * decodes every layer and marks which columns and rows hold tiles, in one of two buffer sets
 * chosen by whether the layer width is even or odd. It then counts empty columns and rows inward
 * from each edge, adding a half where only the odd-width set is filled there. GetGridDimensions
 * subtracts those margins from the maximum grid size, and GetSeedForLevel picks a random seed
 * among those listed for a preset.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using common_infra.Unity.lib;
using Newtonsoft.Json;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;

namespace Data.ConfigData.BaseClasses 
{
    
    /*
     * Class to define group level data
     */
    public abstract class BaseGroupLevelData
    {
    }
    
    
    
    /*
        Class to define each level data
    */

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public abstract class BaseLevelConfigData
    {
        [JsonProperty("tcd")] 
        public List<LayerData> LayerData;
        //Tile Type id Vs Int Map
        [JsonProperty("tic")] 
        public Dictionary<Tiletype, int> TileIconCounts;

        [JsonProperty("ssa")] 
        public int SameSymbolAffinity;

        [JsonProperty("mw")] 
        public int MaxWindow;

        /// <summary>
        /// Stays an empty dictionary when the JSON has no "psd" entry, because Newtonsoft leaves
        /// the initializer value in place; GetSeedForLevel relies on it being non-null.
        /// </summary>
        [JsonProperty("psd")] 
        public Dictionary<int, List<int>> PresetToSeedsDict = new Dictionary<int, List<int>>(); //Individual preset->seeds map

        /// <summary>
        /// BottomUp is used whenever the JSON leaves out "tpl".
        /// </summary>
        [JsonProperty("tpl")]
        public TilePopulationLogic PopulationLogic = TilePopulationLogic.BottomUp; // Tile Population Logic
        
        [JsonProperty("gm")]
        public int GameMode;
        
        /// <summary>
        /// IOverrides is an interface, so Newtonsoft needs OverridesConverter to choose concrete
        /// types for the list items.
        /// </summary>
        [JsonConverter(typeof(OverridesConverter))]
        [JsonProperty("ov")]
        public Dictionary<int, List<IOverrides>> Overrides; 
        
        /// <summary>
        /// Returns one seed chosen at random from the preset's list, or 0 when the preset is
        /// missing or its list is empty; a preset with seeds [11, 42] yields either 11 or 42.
        /// </summary>
        public int GetSeedForLevel(int preset)
        {
            //We are evolving into having multiple seeds mapped to a preset
            if (PresetToSeedsDict.ContainsKey(preset) && PresetToSeedsDict[preset].Count > 0)
            {
                // A fresh PSRandom is created on each call and asked for an index between 0 and
                // the list count.
                int presetIndex = new PSRandom().GetNextInt(0, PresetToSeedsDict[preset].Count);
                return PresetToSeedsDict[preset][presetIndex];
            }
            return 0;
        }
        

        //***********
        //This function can be used to get dimension of the overall tile grid possible in this level
        //***********
        public GridBounds GetGridBounds() 
        {
            // Buffers are indexed by column and row; even-width layers mark the full-size base
            // buffers and odd-width layers mark the buffers one cell shorter, so an entry becomes
            // 1 once any layer of that kind has a tile in that column or row.
            int[] xBufferBaseLayer = new int[Data.ConfigData.BaseClasses.LayerData.MAX_WIDTH];
            int[] xBufferAltLayer = new int[Data.ConfigData.BaseClasses.LayerData.MAX_WIDTH - 1];
            int[] yBufferBaseLayer = new int[Data.ConfigData.BaseClasses.LayerData.MAX_HEIGHT];
            int[] yBufferAltLayer = new int[Data.ConfigData.BaseClasses.LayerData.MAX_HEIGHT - 1];

            float ex, sx, ey, sy;
            
            foreach (LayerData th in this.LayerData)
            {
                int width = th.Width;
                int height = th.Height;
                string tileData = th.TileData;
                
                //The above tileData is structured as a series of "e"s and "t"s with number prepended over t
                //e representing empty cells and t representing tile
                int nums = 0;
                int pos = 0;
                
                // Run-length decoding: digits build a count, and the next 'e' or 't' covers that
                // many cells starting at pos; with width 4, "3e2t" leaves cells 0 to 2 empty and
                // marks cell 3 (row 0, column 3) and cell 4 (row 1, column 0).
                for (int i = 0; i < tileData.Length; i++)
                {
                    if (tileData[i] == 'e' || tileData[i] == 't')
                    {
                        if (tileData[i] == 't')
                        {
                            for (int j = pos; j < pos + nums; j++)
                            {
                                int row = j / width;
                                int column = j % width;
                                if (width%2 == 0)
                                {
                                    xBufferBaseLayer[column] = 1;
                                    yBufferBaseLayer[row] = 1;
                                }
                                else
                                {
                                    xBufferAltLayer[column] = 1;
                                    yBufferAltLayer[row] = 1;
                                }
                            }
                        }

                        // Both letters advance pos, so an empty run still shifts later tiles to
                        // their proper cells; a letter with no digits before it covers zero cells.
                        pos += nums;
                        nums = 0;
                    }
                    else
                    {
                        // Multi-digit counts build up in decimal, so "12t" marks twelve cells; any
                        // character other than a digit, 'e' or 't' makes int.Parse throw.
                        nums = nums * 10 + int.Parse(tileData[i].ToString());
                    }
                }
            }

            /* 
            *    Here, count of start empty and end empty is calculated
            *    Important thing is to notice, that half empty is kept in mind
            *    because there may be AltLayer empty even when base layer is not empty, and vice -versa
            *    So if half empty, 0.5 count.
            */
            
            sx = EmptyFromStart(xBufferBaseLayer, xBufferAltLayer);
            sy = EmptyFromStart(yBufferBaseLayer, yBufferAltLayer);
            // EmptyFromEnd takes the alt buffer first, matching its parameter order.
            ex = EmptyFromEnd(xBufferAltLayer, xBufferBaseLayer);
            ey = EmptyFromEnd(yBufferAltLayer, yBufferBaseLayer);
            
            return new GridBounds(sx, ex, sy, ey);
        }

        /// <summary>
        /// Counts empty slots from index 0 upward: a slot empty in both buffers adds 1, a slot
        /// empty in base but filled in alt adds 0.5 and stops, and a filled base slot stops; base
        /// [0,0,1,...] with alt [0,1,...] gives 1 + 0.5 = 1.5.
        /// </summary>
        private float EmptyFromStart(int[] baseLayerTileArr, int[] altLayerTileArr)
        {
            float emptyStartCount = 0;
            for (int i = 0; i < baseLayerTileArr.Length; i++)
            {
                if (baseLayerTileArr[i] == 0 && altLayerTileArr[i] == 0)
                    emptyStartCount++;                
                else if (baseLayerTileArr[i] == 0 && altLayerTileArr[i] == 1)
                {
                    emptyStartCount += 0.5f;
                    break;
                }
                else
                    break;
            }

            return emptyStartCount;
        }
            
        /// <summary>
        /// Same count as EmptyFromStart but from the far ends: step i compares the i-th slot from
        /// the end of each buffer, so with lengths 8 and 7 the first step pairs base[7] with
        /// alt[6]; i starts at 1 and stays below the alt length.
        /// </summary>
        private static float EmptyFromEnd(int[] altLayerTileArr, int[] baseLayerTileArr)
        {
            float emptyEndCount = 0;
            for (int i = 1; i < altLayerTileArr.Length; i++)
            {
                int baseLayerLength = baseLayerTileArr.Length;
                int altLayerLength = altLayerTileArr.Length;
                
                if (baseLayerTileArr[baseLayerLength - i] == 0 && altLayerTileArr[altLayerLength - i] == 0)
                    emptyEndCount++;                
                else if (baseLayerTileArr[baseLayerLength - i] == 0 && altLayerTileArr[altLayerLength - i] == 1)
                {
                    emptyEndCount += 0.5f;
                    break;
                }
                else
                    break;
            }

            return emptyEndCount;
        }
        
        /// <summary>
        /// Returns (rows, columns) of the occupied area, each the maximum size minus both margins;
        /// column margins of 1.5 and 0.5 give 8 - 1.5 - 0.5 = 6 columns.
        /// </summary>
        public Pair<float> GetGridDimensions()
        {
            GridBounds gridBounds = GetGridBounds();
            
            return new Pair<float>(
                Data.ConfigData.BaseClasses.LayerData.MAX_HEIGHT - gridBounds.EndY - gridBounds.StartY,
                Data.ConfigData.BaseClasses.LayerData.MAX_WIDTH - gridBounds.EndX - gridBounds.StartX);
        }
    }

    /// <summary>
    /// Empty margins of the grid in cell units, where a .5 marks the half cell left by the
    /// odd-width buffers.
    /// </summary>
    public struct GridBounds
    {
        public readonly float StartX;
        public readonly float EndX;
        public readonly float StartY;
        public readonly float EndY;

        public GridBounds(float startX, float endX, float startY, float endY)
        {
            StartX = startX;
            EndX = endX;
            StartY = startY;
            EndY = endY;
        }
    }
    
    /*
     * Class for layer data
     */
    public class LayerData
    {
        /// <summary>
        /// Sizes of the GetGridBounds buffers, and the totals from which GetGridDimensions
        /// subtracts the margins.
        /// </summary>
        public const int MAX_WIDTH = 8;
        public const int MAX_HEIGHT = 10;

        [JsonProperty("w")]
        public int Width;
        [JsonProperty("h")]
        public int Height;
        [JsonProperty("td")]
        public string TileData;
                
        /// <summary>
        /// Decodes TileData with the same run-length rules into a Height by Width grid holding 1
        /// for tiles and 0 for empty cells; the runs must add up to at most Width*Height cells, or
        /// the row index leaves the array.
        /// </summary>
        public int[,] ParseLayerFromString()
        {
            int[,] cells = new int[Height, Width];
            
            int nums = 0;
            int pos = 0;
            for (int i = 0; i < TileData.Length; i++)
            {
                if (TileData[i] == 'e' || TileData[i] == 't')
                {
                    if (TileData[i] == 't')
                    {
                        for (int j = pos; j < pos + nums; j++)
                        {
                            int row = j / Width;
                            int column = j % Width;

                            cells[row, column] = 1;
                        }
                    }

                    pos += nums;
                    nums = 0;
                }
                else
                {
                    // MAX_HEIGHT is 10, so this reads the digits as a decimal count, just as
                    // GetGridBounds does.
                    nums = nums * MAX_HEIGHT + int.Parse(TileData[i].ToString());
                }
            }

            return cells;
        }
    }
}
