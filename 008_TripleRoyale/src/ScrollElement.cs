/*
 * Registers this object's RectTransform as a page of the nearest ScrollViewController at or above
 * it while enabled, and unregisters it when disabled. Each change switches the controller off,
 * edits its pages list and, only when both indicator references are set, its pointer indicator
 * list, then switches it back on. The three initialize methods only log the element ID they are
 * given.
 */
using UnityEngine;

public class ScrollElement : MonoBehaviour {

    [Header("Define Sort Order ID")]
    public int elementSortOrder;

    [Header("======================================================================")]
    [Header("Note : Leave these to null if you don't want to show indicators")]
    [Space]
    [Header("Page Indicator References")]
    public GameObject pagePointer;
    public GameObject pagePointerIndicator;
    public GameObject pointerFill;
    /// <summary>
    /// Found on the first add or remove and cached for later ones.
    /// </summary>
    ScrollViewController scrollViewController;


    void OnEnable()
    {
        AddCurrentElement();
    }
    void OnDisable()
    {
        RemoveCurrentElement();
    }
    void AddCurrentElement()
    {
        if(scrollViewController == null)
            scrollViewController = transform.GetComponentInParent<ScrollViewController>();

        scrollViewController.enabled = false;
        scrollViewController.pages.Add(GetComponent<RectTransform>());
        if(pagePointerIndicator != null && pagePointer != null)
        {
            scrollViewController.pointerInidicators.Add(pagePointerIndicator);
            // Pages are appended in enable order, so moving each pointer to the end keeps pointer
            // sibling order matching page order.
            pagePointer.transform.SetAsLastSibling();
            pagePointer.SetActive(true);
            pagePointerIndicator.SetActive(false);
        }
        
        scrollViewController.enabled = true;
    }
    void RemoveCurrentElement()
    {
        if(scrollViewController == null)
            scrollViewController = transform.GetComponentInParent<ScrollViewController>();
        scrollViewController.enabled = false;
        scrollViewController.pages.Remove(GetComponent<RectTransform>());
        if(pagePointerIndicator != null && pagePointer != null)
        {
            scrollViewController.pointerInidicators.Remove(pagePointerIndicator);
            // Both objects are hidden, so a removed page leaves no visible pointer.
            pagePointer.SetActive(false);
            pagePointerIndicator.SetActive(false);
        }

        scrollViewController.enabled = true;
    }

    public void PreInitialize(int elementID)
    {
        Debug.Log("Before Element View : " + elementID);
    }

    public void Initialize(int elementID)
    {
        Debug.Log("Element In view : " + elementID);
    }

    public void PostInitialize(int elementID)
    {
        Debug.Log("After In view : " + elementID);
    }
}
