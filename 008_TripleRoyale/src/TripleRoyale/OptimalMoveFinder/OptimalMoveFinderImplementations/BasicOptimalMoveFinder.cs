/*
 * Suggests moves in a game where a match takes three tiles of one type and the rack holds at most
 * seven. Both public methods read the tile registry, which Initialise must set first, and group
 * play-area and rack tiles by type. They prefer a rack type that the play area can complete with
 * the fewest tiles while fitting the free slots. Failing that, they fall back to a play-area type
 * that already has three tiles. GetNextTileToMove returns one tile and, if no match is possible,
 * retries with the fit checks dropped unless only one slot is left. GetBestMatchTileSet returns
 * the play-area tiles to pick and runs only the strict pass.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Tile;

namespace TripleRoyale.OptimalMoveFinder.OptimalMoveFinderImplementations
{
      using Tile = TripleRoyale.Tile.Tile;

      public class BasicOptimalMoveFinder : IOptimalMoveFinder
      {
            private const int TILE_COUNT_FOR_MATCH = 3;
            /// <summary>
            /// Rack capacity; free slots are this minus the current rack count, so a rack of 5
            /// leaves 2.
            /// </summary>
            private const int TILE_RACK_MAX_LIMIT = 7;
            private const int HINT_END_LEVEL = 5;
            private TileRegistry _tileRegistry;

            /// <summary>
            /// Must be called before either public method, since both read _tileRegistry.
            /// </summary>
            public void Initialise()
            {
                  _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            }

            public Tile GetNextTileToMove()
            {
                  var playableTilesInPlayArea = _tileRegistry.GetPlayableTilesInPlayArea();
                  // Play-area counts per type, for example {A:1, B:3}.
                  var tilesInPlayAreaDict =
                        GetListElementsFrequency(playableTilesInPlayArea.Select(tile => tile.TileModel).ToList());

                  var tilesOfTileRack = _tileRegistry.GetTilesOfTileRack();
                  var slotsLeftInRack = TILE_RACK_MAX_LIMIT - tilesOfTileRack.Count;
                  // Rack counts sorted from the most to the fewest tiles of a type.
                  var tilesOfTileRackDict = GetListElementsFrequency(tilesOfTileRack).OrderByDescending(key => key.Value)
                        .ToList();
                  var tileToHighlight = Tiletype.none;

                  // The first pass demands a real match. It looks for a rack type the play area
                  // can complete within the free slots, or else a play-area type with at least
                  // three tiles whose whole count fits the free slots.
                  tileToHighlight =
                        LookForBestMatchOrNoMatchTileType(
                              tilesOfTileRackDict,
                              tilesInPlayAreaDict,
                              slotsLeftInRack,
                              tileToHighlight,
                              true);

                  // With one slot left, a pick that completes no match returns null instead of
                  // taking the relaxed second pass.
                  if (slotsLeftInRack == 1 && tileToHighlight == Tiletype.none)
                  {
                        return null;
                  }

                  if (tileToHighlight == Tiletype.none)
                  {
                        // The relaxed pass takes any rack type also present on the board,
                        // preferring the one needing the fewest tiles, or else the board's most
                        // common type. It comes up empty only when the play area is empty.
                        tileToHighlight = LookForBestMatchOrNoMatchTileType(tilesOfTileRackDict, tilesInPlayAreaDict,
                              slotsLeftInRack, tileToHighlight, false);
                  }

                  // The returned tile is the first playable tile of the chosen type, in the
                  // registry's list order.
                  return tileToHighlight == Tiletype.none
                        ? null
                        : GetTileOfTypeFromPlayArea(playableTilesInPlayArea, tileToHighlight);
            }

            public List<Tile> GetBestMatchTileSet()
            {
                  // Same grouping as above, but it keeps the tile objects so the exact tiles can
                  // be returned.
                  var playableTilesInPlayArea = _tileRegistry.GetPlayableTilesInPlayArea();
                  Dictionary<Tiletype, List<Tile>> tilesInPlayAreaDict =
                        GetListTileToTileTypeFrequency(playableTilesInPlayArea);

                  var tilesOfTileRack = _tileRegistry.GetTileRackTiles();
                  var slotsLeftInRack = TILE_RACK_MAX_LIMIT - tilesOfTileRack.Count;
                  var tilesOfTileRackDictList = GetListTileToTileTypeFrequency(tilesOfTileRack)
                        .OrderByDescending(key => key.Value.Count)
                        .ToList();
                  var tileToHighlight = Tiletype.none;

                  // Only the strict match pass runs here; when nothing fits, the result is an
                  // empty list.
                  List<Tile> bestTileSetToHighlight =
                        LookForBestMatchOrNoMatchTile(tilesOfTileRackDictList, tilesInPlayAreaDict,
                              slotsLeftInRack,
                              tileToHighlight,
                              true);

                  if (bestTileSetToHighlight == null)
                  {
                        return null;
                  }

                  // Only the play-area fallback can return more than three tiles, since it hands
                  // back a type's whole list. Removing from index 2 trims the list to three: with
                  // five tiles, indices 2 and 3 are removed and 0, 1 and 4 are kept; with four
                  // tiles, index 2 is removed.
                  if (bestTileSetToHighlight.Count > TILE_COUNT_FOR_MATCH)
                  {
                        bestTileSetToHighlight.RemoveRange(TILE_COUNT_FOR_MATCH - 1, bestTileSetToHighlight.Count - TILE_COUNT_FOR_MATCH);
                  }

                  return bestTileSetToHighlight;
            }

            /// <summary>
            /// Rack candidates are tried first, and when several types tie, the first entry is
            /// used. If there are none, a play-area type is chosen using the same match flag.
            /// </summary>
            private Tiletype LookForBestMatchOrNoMatchTileType(List<KeyValuePair<Tiletype, int>> tileRackTilesDict,
                  Dictionary<Tiletype, int> playAreaTilesDict, int slotsLeftInRack, Tiletype tileToHighlight,
                  bool checkForMatch)
            {
                  var potentialTilesForNoMatchOrMatch =
                        FindTileTypeFromRack(tileRackTilesDict, playAreaTilesDict, slotsLeftInRack, checkForMatch);

                  if (potentialTilesForNoMatchOrMatch.Count > 0)
                  {
                        tileToHighlight = SelectOneTileFromPotentialOptions(potentialTilesForNoMatchOrMatch);
                  }

                  if (tileToHighlight == Tiletype.none)
                  {
                        tileToHighlight =
                              FindTileTypeFromPlayArea(playAreaTilesDict, slotsLeftInRack, checkForMatch);
                  }

                  return tileToHighlight;
            }

            private List<Tile> LookForBestMatchOrNoMatchTile(
                  List<KeyValuePair<Tiletype, List<Tile>>> tileRackTilesDict,
                  Dictionary<Tiletype, List<Tile>> playAreaTilesDict, int slotsLeftInRack,
                  Tiletype tileToHighlight, bool checkForMatch)
            {
                  var tilesFromRack =
                        FindBestMatchTileSetOnGameBoard(tileRackTilesDict, playAreaTilesDict, slotsLeftInRack,
                              checkForMatch);

                  if (tilesFromRack.Count <= 0)
                  {
                        tilesFromRack =
                              FindBestMatchTileSetOnPlayArea(playAreaTilesDict, slotsLeftInRack, checkForMatch);
                  }

                  return tilesFromRack;
            }

            /// <summary>
            /// Returns the first element; it is only called with a non-empty list.
            /// </summary>
            private Tiletype SelectOneTileFromPotentialOptions(List<Tiletype> tileToHighlightList)
            {
                  return tileToHighlightList[0];
            }

            private static Tiletype FindTileTypeFromPlayArea(Dictionary<Tiletype, int> playAreaTilesDict,
                  int slotsLeftInRack, bool checkForMatch = true)
            {
                  var tileToHighlight = Tiletype.none;
                  // Walks types from the most to the fewest tiles. With the match check on, a type
                  // needs at least three tiles and all of them must fit the free slots, so a type
                  // with 4 tiles is skipped when 3 slots are free. With the check off, the most
                  // common type wins outright.
                  foreach (var (tileType, value) in playAreaTilesDict.OrderByDescending(key => key.Value))
                  {
                        if (value >= TILE_COUNT_FOR_MATCH && checkForMatch && value <= slotsLeftInRack ||
                            !checkForMatch)
                        {
                              tileToHighlight = tileType;
                              break;
                        }
                  }

                  return tileToHighlight;
            }


            private List<Tile> FindBestMatchTileSetOnPlayArea(
                  Dictionary<Tiletype, List<Tile>> playAreaTilesDict, int slotsLeftInRack,
                  bool checkForMatch)
            {
                  List<Tile> tileSet = new List<Tile>();

                  // Returns an empty list on an empty play area; with 3 or fewer slots, the loop
                  // below produces the same empty result.
                  if (playAreaTilesDict.Count <= 0 && slotsLeftInRack > TILE_COUNT_FOR_MATCH)
                  {
                        return tileSet;
                  }

                  foreach (var (tileType, value) in playAreaTilesDict.OrderByDescending(key => key.Value.Count))
                  {
                        if (checkForMatch)
                        {
                              // Unlike the type-based version, this needs only three free slots
                              // rather than room for the type's whole count, and it returns the
                              // full list.
                              if (value.Count >= TILE_COUNT_FOR_MATCH && TILE_COUNT_FOR_MATCH <= slotsLeftInRack)
                              {
                                    tileSet = value;
                                    break;
                              }
                        }
                        else
                        {
                              tileSet = value;
                              break;
                        }
                  }

                  return tileSet;
            }


            private static List<Tiletype> FindTileTypeFromRack(List<KeyValuePair<Tiletype, int>> tileRackTilesDict,
                  Dictionary<Tiletype, int> playAreaTilesDict, int slotsLeftInTileRack, bool checkForMatch = true)
            {
                  // Starts at three, the largest need a rack type holding at least one tile can
                  // have, and drops to the smallest need seen.
                  var tilesRequiredToMakeMatch = 3;
                  var bestChoice = new Dictionary<Tiletype, int>();
                  foreach (var queue in tileRackTilesDict)
                  {
                        var (key, value) = queue;
                        // Two of a type in the rack need one more tile; one of a type needs two.
                        var requiredTilesForMatch = TILE_COUNT_FOR_MATCH - value;
                        if (playAreaTilesDict.ContainsKey(key))
                        {
                              // && binds tighter than ||, so with the match check off, every rack
                              // type present on the board qualifies regardless of counts or slots.
                              if (playAreaTilesDict[key] >= requiredTilesForMatch && checkForMatch &&
                                  requiredTilesForMatch <= slotsLeftInTileRack || !checkForMatch)
                              {
                                    bestChoice.Add(key, requiredTilesForMatch);
                                    if (tilesRequiredToMakeMatch > requiredTilesForMatch)
                                    {
                                          tilesRequiredToMakeMatch = requiredTilesForMatch;
                                    }
                              }
                        }
                  }

                  var tileToHighlightList = new List<Tiletype>();

                  foreach (var valuePair in bestChoice)
                  {
                        var (key, value) = valuePair;

                        // Keeps every type tied at the smallest need. With a rack of A:2 and B:1,
                        // 4 free slots, and a board of A:1 and B:3, the needs are A:1 and B:2, so
                        // only A is returned.
                        if (value == tilesRequiredToMakeMatch)
                        {
                              tileToHighlightList.Add(key);
                        }
                  }

                  return tileToHighlightList;
            }


            private static List<Tile> FindBestMatchTileSetOnGameBoard(
                  List<KeyValuePair<Tiletype, List<Tile>>> tileRackTilesDict,
                  Dictionary<Tiletype, List<Tile>> playAreaTilesDict, int slotsLeftInTileRack,
                  bool checkForMatch = true)
            {
                  List<Tile> tileSet = new List<Tile>();

                  // Rack types are taken from the most to the fewest tiles, so the first
                  // qualifying type is the one needing the fewest board tiles, and the loop stops
                  // there.
                  foreach (var (currTileType, currTileList) in tileRackTilesDict.OrderByDescending(key =>
                                      key.Value.Count)
                              .ToList())
                  {
                        var requiredTilesForMatch = TILE_COUNT_FOR_MATCH - currTileList.Count;

                        if (playAreaTilesDict.TryGetValue(currTileType, out var value))
                        {
                              if (value.Count >= requiredTilesForMatch && checkForMatch &&
                                  requiredTilesForMatch <= slotsLeftInTileRack || !checkForMatch)
                              {
                                    // Takes the first required tiles of that type in play-area
                                    // order. If the rack already holds three or more of the type,
                                    // required is zero or less, so nothing is added, the loop
                                    // still breaks, and the caller falls back to the play area.
                                    for (var i = 0; i < requiredTilesForMatch; i++)
                                    {
                                          tileSet.Add(value[i]);
                                    }

                                    break;
                              }
                        }
                  }

                  return tileSet;
            }

            /// <summary>
            /// Linear scan; returns null only if no playable tile has that type.
            /// </summary>
            private Tile GetTileOfTypeFromPlayArea(List<Tile> playableTilesInPlayArea,
                  Tiletype tileToHighlight)
            {
                  foreach (var playableTile in playableTilesInPlayArea)
                  {
                        if (playableTile.TileModel.Tiletype == tileToHighlight)
                        {
                              return playableTile;
                        }
                  }

                  return null;
            }


            /// <summary>
            /// Counts tiles per type; an empty list gives an empty dictionary.
            /// </summary>
            private Dictionary<Tiletype, int> GetListElementsFrequency(List<TileModel> tiles)
            {
                  var freq = new Dictionary<Tiletype, int>();

                  foreach (var tile in tiles)
                  {
                        if (!freq.ContainsKey(tile.Tiletype))
                        {
                              freq.Add(tile.Tiletype, 1);
                        }
                        else
                        {
                              freq[tile.Tiletype] += 1;
                        }
                  }

                  return freq;
            }


            /// <summary>
            /// Groups tiles by type and keeps their input order inside each group, which later
            /// decides which tiles are picked.
            /// </summary>
            private Dictionary<Tiletype, List<Tile>> GetListTileToTileTypeFrequency(List<Tile> tiles)
            {
                  var freq = new Dictionary<Tiletype, List<Tile>>();

                  foreach (var tile in tiles)
                  {
                        if (!freq.ContainsKey(tile.GetTileType()))
                        {
                              freq.Add(tile.GetTileType(), new List<Tile>());
                        }

                        freq[tile.GetTileType()].Add(tile);
                  }

                  return freq;
            }


            public void Dispose()
            {
            }
      }
}
