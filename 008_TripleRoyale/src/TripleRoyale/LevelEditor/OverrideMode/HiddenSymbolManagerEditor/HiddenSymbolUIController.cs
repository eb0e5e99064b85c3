/*
 * Shows the hidden-symbol panels in override mode, displays the running hidden-symbol count, and
 * sends the number typed into the input field to the hidden-symbol manager when submit is pressed.
 * Intialize resolves that manager from the dependency provider, so it has to be bound first.
 */
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor
{
    public class HiddenSymbolUIController : MonoBehaviour
    {
        [SerializeField] private GameObject detailPanel;
        [SerializeField] private WELRERENText totalHiddenTilesAdded;
        [SerializeField] private GameObject controlPanel;
        [SerializeField] private TMP_InputField numberOfHiddenSymbol;
        [SerializeField] private WELRERENButton submitButton;
        private EditorManager _editorManager;
        private HiddenSymbolManager _hiddenSymbolManager;
        public void Intialize()
        {
            _editorManager = DependencyProvider.GetInstanceAsSingle<EditorManager>();
            _hiddenSymbolManager = DependencyProvider.GetInstanceAsSingle<HiddenSymbolManager>();
            _hiddenSymbolManager.OnHiddenSymbolAssigned += UpdateHiddenSymbolCount;
            // Each Intialize call adds another listener to the button.
            submitButton.onClick.AddListener(RandomlyAssignHiddenSymbol);
        }

        private void RandomlyAssignHiddenSymbol()
        {
            // int.Parse throws a FormatException if the field is empty or not a whole number, and
            // an OverflowException if it is too large for an int.
            string val = numberOfHiddenSymbol.text;
            _hiddenSymbolManager.HiddenSymbolCountAssigned(int.Parse(val));
        }

        public void SetupOverrideMode()
        {
            detailPanel.SetActive(true);
            controlPanel.SetActive(true);
        }

        void UpdateHiddenSymbolCount(int hiddenSymCount)
        {
            totalHiddenTilesAdded.SetText("Hidden Symbol Count - " + hiddenSymCount.ToString());
        }

        public void HideOverrideMode()
        {
            detailPanel.SetActive(false);
            controlPanel.SetActive(false);
        }
    }
}
