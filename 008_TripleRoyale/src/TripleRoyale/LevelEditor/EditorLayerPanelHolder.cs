/*
 * Keeps the ordered list of layer rows and relays between them and LayoutModeManager. Layers are
 * numbered from 1 by list position, rows are removed only from the end, and adding a row
 * subscribes to its callbacks and selects it. Selecting any layer shows and highlights that row,
 * deselects and hides every other row, and then tells LayoutModeManager which layer is selected.
 * Every visibility change a row fires is forwarded as ChangeVisibility. Initialize must be called
 * first because it creates the list.
 */
using System.Collections.Generic;
using TripleRoyale.LevelEditor.LayoutMode;
using UnityEngine;


namespace TripleRoyale.LevelEditor
{
    public class EditorLayerPanelHolder : MonoBehaviour
    {
        [SerializeField] private GameObject editorLayerPanel;

        private List<GameObject> _editorLayerPanelList;
        private LayoutModeManager _layoutModeManager;

        public void Initialize(LayoutModeManager layoutModeManager)
        {
            _layoutModeManager = layoutModeManager;
            _editorLayerPanelList = new List<GameObject>();
        }

        public void AddLayerPanel()
        {
            // Numbers come from the list size: with 3 rows the new one is Layer 4. Since deletion
            // only removes the last row, numbers stay contiguous from 1 to Count.
            var layerNum = _editorLayerPanelList.Count + 1;
            var panel = Instantiate(editorLayerPanel, transform, false);
            var editorLayerPanelController = panel.GetComponent<EditorLayerPanel>();
            editorLayerPanelController.Initialise();
            editorLayerPanelController.selectLayerAction += SelectLayerPanel;
            editorLayerPanelController.visibileAction += ChangeLayerVisibility;
            // The row is added before SetupPanel, because SetupPanel fires selectLayerAction into
            // SelectLayerPanel, which loops over this list. Added later, the new row would miss
            // its selected-state UI.
            _editorLayerPanelList.Add(panel);
            editorLayerPanelController.SetupPanel(layerNum);
        }

        /// <summary>
        /// Removes the last row and needs at least one row to exist. Unsubscribing first means the
        /// deselect triggered below on this row no longer reaches the layout manager.
        /// </summary>
        public void DeleteLayerPanel()
        {
            var l = _editorLayerPanelList.Count - 1;
            var editorLayerPanel = _editorLayerPanelList[l].GetComponent<EditorLayerPanel>();
            editorLayerPanel.selectLayerAction -= SelectLayerPanel;
            editorLayerPanel.visibileAction -= ChangeLayerVisibility;
            
            // If the deleted row was selected, the row before it takes the selection. That re-runs
            // SelectLayerPanel while the doomed row is still in the list.
            if (editorLayerPanel.GetIsLayerSelected() && _editorLayerPanelList.Count>1)
            {
                _editorLayerPanelList[l-1].GetComponent<EditorLayerPanel>().SelectLayer();
            }
            Destroy(_editorLayerPanelList[l]);
            _editorLayerPanelList.RemoveAt(l);
        }

        private void ChangeLayerVisibility(int layerNum, bool visibility)
        {
            _layoutModeManager.ChangeVisibility(layerNum, visibility);
        }

        /// <summary>
        /// Every row gets a call, so each one fires a visibility change: the match becomes visible
        /// and all others hidden. The layout manager then learns the selected layer number.
        /// </summary>
        public void SelectLayerPanel(int layerNum)
        {
            foreach (var editorLayerPanel  in _editorLayerPanelList)
            {
                var editorPanel = editorLayerPanel.GetComponent<EditorLayerPanel>();
                
                if (editorPanel.GetLayerNum() == layerNum)
                {
                    editorPanel.SelectedLayerUIChange();
                }
                else
                {
                    editorPanel.DeselectLayer();
                }
            }
            _layoutModeManager.SetSelectedLayer(layerNum);
        }

        /// <summary>
        /// The count is captured up front because each DeleteLayerPanel call shrinks the list.
        /// </summary>
        public void Reset()
        {
            var count = _editorLayerPanelList.Count;

            while (count-->0)
            {
                DeleteLayerPanel();
            }
        }
    }
}
