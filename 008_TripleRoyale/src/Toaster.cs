/*
 * Shows a timed toast: ShowToaster sets the message, turns on the icon for the given kind, fades
 * the CanvasGroup in over half a second and schedules HideToaster two seconds later. HideToaster
 * fades out over half a second, deactivates the object and then destroys it. The static panel
 * always points to the most recently shown toast. If that toast is still the panel when its
 * fade-out ends, the static reference is cleared as well. The GameObject needs a CanvasGroup.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

public class Toaster : MonoBehaviour
{
    public static Toaster instance;
    public static GameObject panel;
    public TMP_Text toasterText;
    public GameObject success;
    public GameObject error;
    public GameObject warning;
    public GameObject info;
    private Type currentType;

    /// <summary>
    /// Inside Toaster this nested enum hides System.Type, so the field and parameter typed Type
    /// mean these four kinds.
    /// </summary>
    public enum Type
    { 
        SUCCESS,ERROR,WARNING,INFO
    }

    public void ShowToaster(string message, Type type = Type .SUCCESS)
    {
        currentType = type;
        instance = this;
        panel = gameObject;
        toasterText.text = message;
        if (type==Type.WARNING)
        {
            warning.SetActive(true);
        }
        else if(type == Type.ERROR)
        {
            error.SetActive(true);
        }
        else if(type == Type.INFO)
        {
            info.SetActive(true);
        }
        else
        {
            success.SetActive(true);
        }
        panel.GetComponent<CanvasGroup>().alpha = 0;
        panel.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        Invoke("HideToaster", 2f);
    }

    void HideToaster()
    {
        GameObject own = gameObject;
        own.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(delegate
        {
            own.SetActive(false);
            if (panel == own)
            {
                DestroyPanel();
            }
            else
            {
                Destroy(own);
            }
        }
    );
    }

    public void DestroyPanel()
    {
        Destroy(panel);
        panel = null;
    }
}
