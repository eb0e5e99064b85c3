/*
 * One toggleable symbol button in the selection grid. Clicking an unselected cell asks the panel
 * to register its tile type with a starting density of one set, and the cell lights white only if
 * that succeeds. Clicking a selected cell unregisters the type and greys the cell on success. The
 * colour and _isSelected always change together through SetActiveMode and SetInActiveMode, which
 * the panel also calls directly to match registrations made elsewhere.
 */
using UnityEngine;
using WELREREN;
using UnityEngine.UI;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class Cell : MonoBehaviour
    {
        [SerializeField] private WELRERENImage tileTypeImage;
        [SerializeField] private Button button;
        
        private Tile.Tiletype _tileType;
        private bool _isSelected;
        private SymbolSelectionPanel _symbolSelectionPanel;
        
        public void Initialise(Tile.Tiletype filteredTile, Sprite tileTypeSprite, SymbolSelectionPanel symbolSelectionPanel)
        {
            _symbolSelectionPanel = symbolSelectionPanel;
            _tileType = filteredTile;
            tileTypeImage.sprite = tileTypeSprite;
            _isSelected = false;
            SetInActiveMode();
            button.onClick.AddListener(OnClick);
        }

        public bool IsTileActive()
        {
            return _isSelected;
        }
        
        private void OnClick()
        {
            if (_isSelected == false)
            {
                // Registration can be refused, for example when every set is already taken or the
                // type is already registered, and then the cell stays grey.
                if (_symbolSelectionPanel.RegisterTileType(_tileType, tileTypeImage.sprite, 1))
                {
                    SetActiveMode();
                }
            }
            else {if (_symbolSelectionPanel.UnregisterTileType(_tileType)){SetInActiveMode();}}
        }

        public void SetActiveMode()
        {
            tileTypeImage.color = Color.white;
            _isSelected = true;
        }

        public void SetInActiveMode()
        {
            tileTypeImage.color = Color.gray;
            _isSelected = false;
        }

        public Tile.Tiletype GetTileType()
        {
            return _tileType;
        }
    }
}
