/*
 * One grid cell of a level-editor layer. It forwards pointer events to its EditorLayer, then
 * changes its own state according to the editor mode. In layout mode it toggles between filled and
 * empty; in override mode it applies hard-coded or hidden symbol overrides. Each tile keeps a fill
 * flag, its current symbol and an override dictionary, and reports changes to the layer and to the
 * symbol managers. Initialize must run before any other call, because it resolves those managers
 * and creates the dictionary.
 */
using System;
using ObsaRio.DependencyManagement;
using TripleRoyale;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.Tile.Overrides.HiddenSymmbol;

namespace TripleRoyale.LevelEditor.Layer
{
    public class EditorTile : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
    {
        private EditorLayer _editorLayer;
        [SerializeField]
        private Sprite emptyTile;
        [SerializeField]
        private Sprite filledTile;

        [SerializeField]
        private SpriteRenderer tileOverride;
        [SerializeField]
        private GameObject tileIcon;
        [SerializeField]
        private Color parentTint, childTint, fullVisibilityTint, emptyTileFullVisibilityTint, halfVisibilityTint;
        /// <summary>
        /// Grid position (x, y) from Initialize; it is passed back to the layer on every pointer
        /// event.
        /// </summary>
        private Tuple<int, int> _coord;

        private EditorManager _editorManager;

        private HardCodedSymbolManager _hardCodedSymbolManager;
        private HiddenSymbolManager _hiddenSymbolManager;
        private OverrideModeManager _overrideModeManager;

        /// <summary>
        /// Override mode acts only on tiles where this is true; see ActionOnTileClick.
        /// </summary>
        private bool _isFilled;

        /// <summary>
        /// Holds at most one override per type, since Dictionary.Add throws on a duplicate key; the
        /// Apply methods check before adding.
        /// </summary>
        private Dictionary<OverrideType, IOverrides> _overrides;

        /// <summary>
        /// Symbol shown on the icon; Tiletype.none until a hard-coded symbol is set.
        /// </summary>
        private Tiletype _tileType;

        /// <summary>
        /// Acts only while the layer reports an active drag, so dragging across tiles applies the
        /// click action to each tile entered.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_editorLayer.GetIsDraggingActive())
            {
                _editorLayer.OnPointerEnter(_coord);
                ActionOnTileClick();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _editorLayer.OnPointerDown(_coord);
            ActionOnTileClick();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _editorLayer.OnPointerUp(_coord);
        }

        /// <summary>
        /// isUndoMove is passed on to the fill and empty methods, so replaying an undo does not
        /// record a new undo action.
        /// </summary>
        public void ActionOnTileClick(bool isUndoMove = false)
        {
            var currentMode = _editorManager.GetCurrentEditorMode();
            switch (currentMode)
            {
                case CurrentEditorMode.OVERRIDE_MODE:
                    {
                        switch (_overrideModeManager.GetCurrentOverrideType())
                        {
                            case OverrideType.HardCodedSymbol:
                                if (_isFilled)
                                {
                                    ApplyHardCodedSymbolOnTile(_editorManager.GetTileIconSelectedForOverrideMode());
                                }
                                break;
                            case OverrideType.HiddenSymbol:
                                if (_isFilled)
                                {
                                    ApplyHiddenSymbolOnTile();
                                }
                                break;
                            default:
                                {
                                    Debug.LogError("Override type not implemented");
                                }
                                break;
                        }
                    }
                    break;
                case CurrentEditorMode.LAYOUT_MODE:
                    {
                        if (_isFilled)
                        {
                            MakeTileEmpty(isUndoMove);
                        }
                        else
                        {
                            MakeTileFill(isUndoMove);
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Toggles the hidden-symbol override. If present, it is removed and the overlay cleared;
        /// otherwise it is added with the override sprite. HiddenSymbolManager is updated either
        /// way. On layer 1 it returns false and changes nothing.
        /// </summary>
        public bool ApplyHiddenSymbolOnTile()
        {
            if (_editorLayer.GetLayerNum() == 1)
            {
                return false;
            }

            if (DoesOverrideTypeExistOnTile(OverrideType.HiddenSymbol))
            {
                _overrides.Remove(OverrideType.HiddenSymbol);
                tileOverride.sprite = null;

                _hiddenSymbolManager.RemoveHiddenSymbolFromTile(this);
            }
            else
            {
                _overrides.Add(OverrideType.HiddenSymbol, new HiddenSymbolOverride());
                tileOverride.sprite = _editorManager.GetSpriteForOverride(OverrideType.HiddenSymbol);

                _hiddenSymbolManager.AddHiddenSymbolFromTile(this);
            }

            return true;
        }

        public bool DoesOverrideTypeExistOnTile(OverrideType overrideType)
        {
            if (_overrides.ContainsKey(overrideType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the symbol changes, the manager is told the new type with true and the previous
        /// type with false. Example: a tile showing A set to B reports (B, true) and (A, false);
        /// setting A again reports nothing. The stored override is then updated in place or
        /// created.
        /// </summary>
        private void ApplyHardCodedSymbolOnTile(Tiletype tileTypeToAdd)
        {
            if (tileTypeToAdd != _tileType)
            {
                _hardCodedSymbolManager.AddHardCodedSymbolOverride(tileTypeToAdd, true);
                _hardCodedSymbolManager.AddHardCodedSymbolOverride(_tileType, false);
            }

            SetSymbol(tileTypeToAdd);

            if (_overrides.ContainsKey(OverrideType.HardCodedSymbol))
            {

                var hardCodedSymbolOverride = _overrides[OverrideType.HardCodedSymbol] as HardCodedSymbolOverride;

                if (hardCodedSymbolOverride != null)
                {
                    hardCodedSymbolOverride.Tiletype = tileTypeToAdd;
                }
            }
            else
            {
                var  hardCodedSymbolOverride = new HardCodedSymbolOverride(tileTypeToAdd);
                _overrides.Add(OverrideType.HardCodedSymbol, hardCodedSymbolOverride);
            }
        }

        /// <summary>
        /// Resolves the singleton managers and creates the override dictionary, leaving the tile
        /// empty with no symbol.
        /// </summary>
        public void Initialize(EditorLayer editorLayer, int x, int y)
        {
            _editorManager = DependencyProvider.GetInstanceAsSingle<EditorManager>();

            _overrideModeManager = DependencyProvider.GetInstanceAsSingle<OverrideModeManager>();
            _hardCodedSymbolManager = DependencyProvider.GetInstanceAsSingle<HardCodedSymbolManager>();
            _hiddenSymbolManager = DependencyProvider.GetInstanceAsSingle<HiddenSymbolManager>();

            _tileType = Tiletype.none;
            _overrides = new Dictionary<OverrideType, IOverrides>();

            _editorLayer = editorLayer;
            _isFilled = false;
            _coord = new Tuple<int, int>(x, y);
        }

        /// <summary>
        /// Does not check the current state, so each call adds 1 to the layer's count;
        /// ActionOnTileClick calls it only on an empty tile. Filled tiles are drawn at scale 1,
        /// empty ones at 0.9.
        /// </summary>
        public void MakeTileFill(bool isUndoMove = false)
        {
            _isFilled = true;

            gameObject.GetComponent<SpriteRenderer>().sprite = filledTile;
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            _editorLayer.TileNumberChanged(1);

            if (!isUndoMove)
            {
                _editorLayer.TileChangedAction(this);
            }

            SelectedTileUIHandler();
        }

        public void MakeTileEmpty(bool isUndoMove = false)
        {
            _isFilled = false;

            gameObject.GetComponent<SpriteRenderer>().sprite = emptyTile;
            transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);

            _editorLayer.TileNumberChanged(-1);

            // Overrides are cleared before the change is recorded. The hidden symbol is toggled
            // off, and the hard-coded symbol is reset to Tiletype.none, which reports the previous
            // type to the manager, before its entry is dropped.
            if (DoesOverrideTypeExistOnTile(OverrideType.HiddenSymbol))
            {
                ApplyHiddenSymbolOnTile();
            }

            if (DoesOverrideTypeExistOnTile(OverrideType.HardCodedSymbol))
            {
                ApplyHardCodedSymbolOnTile(Tiletype.none);
                _overrides.Remove(OverrideType.HardCodedSymbol);
            }

            if (!isUndoMove)
            {
                _editorLayer.TileChangedAction(this);
            }

            SelectedTileUIHandler();
        }

        /// <summary>
        /// Filled tiles get the parent tint and a visible icon; empty tiles are deactivated.
        /// </summary>
        public void ShowSymbolModeParent()
        {
            if (_isFilled)
            {
                gameObject.GetComponent<SpriteRenderer>().color = parentTint;
                tileIcon.gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Like ShowSymbolModeParent but with childTint, and the icon's state is left unchanged.
        /// </summary>
        public void ShowSymbolModeChildren()
        {
            if (_isFilled)
            {
                gameObject.GetComponent<SpriteRenderer>().color = childTint;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void ShowLayoutMode()
        {
            gameObject.GetComponent<SpriteRenderer>().color = parentTint;
            gameObject.SetActive(true);
        }

        public void SetSymbol(Tiletype tiletype)
        {
            _tileType = tiletype;
            tileIcon.GetComponent<SpriteRenderer>().sprite = _editorManager.GetSymbolSpriteForTileIcon(tiletype);
        }

        /// <summary>
        /// Replaces the tile's base sprite, not the tileOverride overlay used for hidden symbols.
        /// </summary>
        public void SetSymbolForOverride(Tile.Overrides.OverrideType overrideType)
        {
            gameObject.GetComponent<SpriteRenderer>().sprite = _editorManager.GetSpriteForOverride(overrideType);
        }

        public bool IsTileFilled()
        {
            return _isFilled;
        }

        /// <summary>
        /// Only true has an effect: filled tiles show with the half-visibility tint and empty ones
        /// are hidden. False leaves the tile as it is.
        /// </summary>
        public void ChangeVisibility(bool visibility)
        {
            if (visibility)
            {
                if (_isFilled)
                {
                    gameObject.SetActive(true);

                    gameObject.GetComponent<SpriteRenderer>().color = halfVisibilityTint;
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Re-enables the collider so the tile receives pointer events again; HideSelectedTile
        /// disables the collider without hiding the sprite.
        /// </summary>
        public void ShowSelectedTile()
        {
            gameObject.SetActive(true);
            SelectedTileUIHandler();
            gameObject.GetComponent<BoxCollider2D>().enabled = true;
        }

        public void SelectedTileUIHandler()
        {
                gameObject.GetComponent<SpriteRenderer>().color = _isFilled ? fullVisibilityTint : emptyTileFullVisibilityTint;
        }

        public void HideSelectedTile()
        {
            gameObject.GetComponent<BoxCollider2D>().enabled = false;
        }

        /// <summary>
        /// Returns the tile's own dictionary, so a caller's changes act on the tile directly.
        /// </summary>
        public Dictionary<OverrideType, IOverrides> GetOverrides()
        {
            return _overrides;
        }

        /// <summary>
        /// Replays saved overrides through the Apply methods, so manager bookkeeping matches.
        /// ApplyHiddenSymbolOnTile toggles, so this expects a tile without a hidden symbol. An
        /// entry whose runtime type doesn't match its OverrideType is skipped.
        /// </summary>
        public void PopupateOverrides(List<IOverrides> overrides)
        {
            foreach (var overrideToAdd in overrides)
            {
                switch (overrideToAdd.OverrideType)
                {
                    case OverrideType.HardCodedSymbol:
                    {
                        var hardCodedSymbolOverride = overrideToAdd as HardCodedSymbolOverride;
                        if (hardCodedSymbolOverride != null)
                        {
                            ApplyHardCodedSymbolOnTile(hardCodedSymbolOverride.Tiletype);
                        }
                    }
                        break;
                    case OverrideType.HiddenSymbol:
                    {
                        var hiddenSymbolOverride = overrideToAdd as HiddenSymbolOverride;
                        if (hiddenSymbolOverride != null)
                        {
                            ApplyHiddenSymbolOnTile();
                        }
                    }
                        break;
                    default:
                    {
                        Debug.LogError("Override type not implemented");
                    }
                        break;
                }
            }
        }

        public int GetLayerNum()
        {
            return _editorLayer.GetLayerNum();
        }
    }
}
