/*
 * One row in the layer list: it shows the layer number, a select button and a visibility toggle.
 * It reports clicks upward through two callbacks instead of touching the board itself.
 * selectLayerAction carries the layer number, and the owner answers by calling
 * SelectedLayerUIChange or DeselectLayer on each row. Selecting colours the row and forces it
 * visible; deselecting recolours it and hides it. Every visibility change fires visibileAction
 * with the layer number and the new state. Initialise must run before SetupPanel so the button
 * listeners exist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TripleRoyale.LevelEditor
{
    public class EditorLayerPanel:MonoBehaviour
    {
        [SerializeField] private Button selectionButton;
        [SerializeField] private TMP_Text layerNumText;
        [SerializeField] private Button visibilityButton;
        [SerializeField] private Color layerSelectedColor;
        [SerializeField] private Color layerDeselectedColor;
        [SerializeField] private Image visibilitySprite;
        [SerializeField] private Sprite visibleIcon;
        [SerializeField] private Sprite invisibleIcon;
        private bool isLayerSelected;
        private bool isLayerVisible;
        private int _layerNum;
        /// <summary>
        /// Set by the owning holder. The null-conditional invokes let a row work with no
        /// subscriber.
        /// </summary>
        public Action<int> selectLayerAction;
        public Action<int,bool> visibileAction;

        
        public void Initialise()
        {
            isLayerVisible = true;
            selectionButton.onClick.AddListener(SelectLayer);
            visibilityButton.onClick.AddListener(ToggleVisibility);
        }

        /// <summary>
        /// A selected layer cannot be hidden: clicking the toggle re-shows it and fires
        /// visibileAction(true) again. Unselected layers simply flip state.
        /// </summary>
        private void ToggleVisibility()
        {
            if (isLayerSelected)
            {
                MakeLayerVisible();
            }
            else if (isLayerVisible)
            {
                MakeLayerInvisible();
            }
            else
            {
                MakeLayerVisible();
            }
        }

        private void MakeLayerVisible()
        {
            isLayerVisible = true;
            visibilitySprite.sprite = visibleIcon;
            visibileAction?.Invoke(_layerNum,true);
        }

        private void MakeLayerInvisible()
        {
            isLayerVisible = false;
            visibilitySprite.sprite = invisibleIcon;
            visibileAction?.Invoke(_layerNum,false);
        }

        public void SelectLayer()
        {
            selectLayerAction?.Invoke(_layerNum);
        }

        public void SelectedLayerUIChange()
        {
            isLayerSelected = true;
            // Needs an Image on the same GameObject, because the row's background colour marks the
            // selection.
            gameObject.GetComponent<Image>().color = layerSelectedColor;
            MakeLayerVisible();
        }

        public void DeselectLayer()
        {
            isLayerSelected = false;
            gameObject.GetComponent<Image>().color = layerDeselectedColor;
            MakeLayerInvisible();
        }

        public int GetLayerNum()
        {
            return _layerNum;
        }

        /// <summary>
        /// Stores the number and labels the row "Layer N". It then calls SelectLayer, so a
        /// subscribed owner immediately selects the new row.
        /// </summary>
        public void SetupPanel(int layerNum)
        {
            _layerNum = layerNum;
            layerNumText.SetText("Layer " + layerNum);
            SelectLayer();
        }

        public bool GetIsLayerSelected()
        {
            return isLayerSelected;
        }
    }
}
