/*
 * Turns clicks on a TextMeshPro text into opening the clicked link's ID as a URL. Awake caches the
 * text and its root canvas's camera; a click hit-tests the mouse position against the text's
 * links. The link ID then goes to a WebViewPopup through PSScreenManager, or to
 * Application.OpenURL.
 */
using TripleRoyale.Popup;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OpenHyperlink : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private bool useInAppBrowser = true;
    private TextMeshProUGUI _pTextMeshPro;
    private Canvas _pCanvas;
    private Camera _pCamera;

    private void Awake()
    {
        _pTextMeshPro = GetComponent<TextMeshProUGUI>();
        DetectCanvas();
    }

    private void DetectCanvas()
    {
        _pCanvas = GetComponentInParent<Canvas>();
        if (_pCanvas == null)
        {
            return;
        }

        _pCanvas = _pCanvas.rootCanvas;
        // Overlay canvases need a null camera for the hit test; other render modes use the
        // canvas's world camera.
        _pCamera = _pCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _pCanvas.worldCamera;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The canvas lookup is retried here when Awake found none.
        if (_pCanvas == null)
        {
            DetectCanvas();
        }

        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_pTextMeshPro, Input.mousePosition, _pCamera);
        // -1 means the pointer is over no link.
        if (linkIndex == -1)
        {
            Debug.LogWarning("No link found!");
            return;
        }

        TMP_LinkInfo linkInfo = _pTextMeshPro.textInfo.linkInfo[linkIndex];
        Debug.Log($"id: {linkInfo.GetLinkID()}, text: {linkInfo.GetLinkText()}");

        if (useInAppBrowser)
        {
            PSScreenManager.ShowPopup<WebViewPopup>(linkInfo.GetLinkID());
        }
        else
        {
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
