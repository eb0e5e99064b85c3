/*
 * One row of the density panel. It shows a symbol's sprite, a slider holding that symbol's number
 * of sets, and a label mirroring the slider. Every slider change updates the label and raises
 * OnSliderValueChanged, which the density panel uses to refresh its totals. A pointer press on the
 * row raises SelectSymbolAction with the row's tile type, and the Select and Deselect methods tint
 * the row's own image green or grey.
 */
using System;
using UnityEngine;
using WELREREN;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class TileTypeDensityHandler : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private WELRERENImage image;
        [SerializeField] private Slider slider;
        [SerializeField] private WELRERENText sliderValue;
        public Action OnSliderValueChanged;
        public Action<Tile.Tiletype> SelectSymbolAction;
        public Tile.Tiletype Tiletype
        {
            get;
            private set;
        }

        public void Initialise(Sprite tileTypeImage, int initialSliderValue, Tile.Tiletype tiletype)
        {
            image.sprite = tileTypeImage;
            // Set before the listener is attached, so this starting value raises no
            // OnSliderValueChanged; Unity clamps it into the slider's current range.
            slider.value = initialSliderValue;
            sliderValue.text = slider.value.ToString();
            slider.onValueChanged.AddListener(OnSliderValueChange);
            Tiletype = tiletype;
        }

        public void EnableSlider()
        {
            slider.interactable = true;
        }

        public void DisableSlider()
        {
            slider.interactable = false;
        }

        public void SelectForHardcodedSymbol()
        {
            // Reads the WELRERENImage on this GameObject itself, not the serialized symbol image.
            GetComponent<WELRERENImage>().color = Color.green;
        }

        public void DeselectForHardcodedSymbol()
        {
            GetComponent<WELRERENImage>().color = Color.grey;
        }

        private void OnSliderValueChange(float arg0)
        {
            sliderValue.text = slider.value.ToString();
            OnSliderValueChanged?.Invoke();
        }

        /// <summary>
        /// Unity clamps the current value into the new range, so lowering the maximum can lower a
        /// slider that is already set.
        /// </summary>
        public void SetSliderMaxValue(int maxValue)
        {
            slider.maxValue = maxValue;
        }

        public float GetSliderValue()
        {
            // Returned as a float; the density panel casts it to int.
            return slider.value;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SelectSymbolAction?.Invoke(Tiletype);
        }
    }
}
