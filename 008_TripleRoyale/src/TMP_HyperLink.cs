/*
 * Opens the URL given to Setup when the TextMeshPro text is clicked; before Setup, or with an
 * empty link, a click does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class TMP_HyperLink : MonoBehaviour, IPointerClickHandler {
    string linkToOpen;

    public void Setup(string link) {
        linkToOpen = link;
    }

    public void OnPointerClick(PointerEventData pointerEventData) {
        if (!string.IsNullOrEmpty(linkToOpen)) {
            Application.OpenURL(linkToOpen);
        }
    }
}
