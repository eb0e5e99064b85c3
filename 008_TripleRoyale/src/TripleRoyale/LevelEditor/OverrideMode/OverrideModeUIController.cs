/*
 * Fills the override dropdown with the OverrideType enum names, maps the chosen entry back to an
 * enum value and raises OnOverrideModeChanged. It also holds the two sub-mode UI controllers so
 * that OverrideModeManager can hand them to the managers it builds.
 */
using ObsaRio.DependencyManagement;
using System;
using System.Linq;
using TMPro;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode
{
    public class OverrideModeUIController : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown overrideDropdown;
        [SerializeField] private HardCodedSymbolUIController hardCodedSymbolUIController;
        [SerializeField] private HiddenSymbolUIController hiddenSymbolUIController;
        public Action<OverrideType> OnOverrideModeChanged;
        private EditorBoard _editorBoard;
        private EditorManager _editorManager;
        private HardCodedSymbolManager _hardCodedSymbolManager;
        public void Initialize()
        {
            _editorManager = DependencyProvider.GetInstanceAsSingle<EditorManager>();
            overrideDropdown.ClearOptions();
            overrideDropdown.onValueChanged.AddListener(OnOverrideDropdownChanged);

            // Options follow the order that Enum.GetValues returns, which is by underlying value,
            // so index 0 is the lowest value.
            var overrideTypeList = Enum.GetValues(typeof(OverrideType)).Cast<Enum>().ToList();
            overrideDropdown.AddOptions(overrideTypeList.Select(x => x.ToString()).ToList());
            OnOverrideDropdownChanged(0);
        }

        public HardCodedSymbolUIController GetHardCodedSymbolUIController()
        {
            return hardCodedSymbolUIController;
        }

        public HiddenSymbolUIController GetHiddenSymbolUIController()
        {
            return hiddenSymbolUIController;
        }

        public void SetupOverrideMode()
        {
            overrideDropdown.value = 0;
            // Calling the handler directly makes sure the event fires even when index 0 was
            // already selected, because the dropdown only raises onValueChanged when its value
            // actually changes.
            OnOverrideDropdownChanged(0);
        }

        private void OnOverrideDropdownChanged(int dropdownIndex)
        {
            // Parses the option text back into the enum, so option labels have to stay exactly
            // equal to the enum names.
            OverrideType overrideType = (OverrideType)Enum.Parse(typeof(OverrideType), overrideDropdown.options[dropdownIndex].text);
            OnOverrideModeChanged?.Invoke(overrideType);
        }
    }
}
