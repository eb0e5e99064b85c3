// Stand-in for Advanced Input Field (AdvancedInputFieldPlugin): an input field holding its text and
// placeholder text. No keyboard here, so the text changes only when code sets it.
using UnityEngine.UI;

namespace AdvancedInputFieldPlugin
{
    public class AdvancedInputField : Selectable
    {
        public string Text { get; set; } = string.Empty;

        public string PlaceHolderText { get; set; } = string.Empty;
    }
}
