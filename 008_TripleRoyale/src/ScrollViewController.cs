using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

/// <summary>
/// Carousel that keeps three slots (previous, current, next) as indices into pages; -1 marks an
/// empty slot. Pages move by drag and DOTween, and the slots rotate only when a swipe's tween
/// completes.
/// </summary>
public class ScrollViewController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler
{
    [Space]
    [Header("======================================================================")]
    [Header("Note : Code driven values, for reference only. do not change manually")]
    [Header("Note : Pointer count should be equal to Page count")]
    [Header("Note : 'Auto Scroll' will not work when 'LoopScroll' is false")]
    [Header("======================================================================")]
    public List<RectTransform> pages = new List<RectTransform>();

    public List<GameObject> pointerInidicators = new List<GameObject>();

    [Space]
    [Header("Scrollview Settings")]
    public bool loopScroll = true;

    [Range(0, 1f)]
    public float swipeThreshold = 0.25f;

    public bool autoScroll = false;
    public float autoScrollTime = 10f;

    [Space]
    [Header("Scroll Status")]

    public bool lockSwipe;
    public bool lockLeftSwipe, lockRightSwipe;
    public PageSwipeDirection pageSwiped;

    [Space]
    [Header("Elements status")]

    public int previousPgaeID;
    public GameObject previousPageObject;

    public int currentPageID;
    public GameObject currentPageObject;

    public int nextPageID;
    public GameObject nextPageObject;

    /// <summary>
    /// Sentinel for "no page in this slot"; every index into pages is guarded against it before
    /// use.
    /// </summary>
    private readonly int nullConstant = -1;
    private float screenWidth;
    private float pageOffset;

    public enum PageSwipeDirection
    {
        LEFT,
        CENTER,
        RIGHT
    }

    public const string AUTO_SCROLL_METHOD = "AutoSwipeUpdate";

    private void OnEnable()
    {
        // Setup waits a frame so the RectTransform width has been laid out before pages are sized
        // from it.
        StartCoroutine(InitializeEndOfFrame());
    }

    IEnumerator InitializeEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        InitializeScrollView();
    }

    private void OnDisable()
    {
        UnScheduleAutoplayInvoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        RescheduleAutoSwipe();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A multi-touch gesture is ignored as a swipe, but it still pauses auto scroll.
        if (Input.touchCount > 1)
        {
            if (IsInvoking(AUTO_SCROLL_METHOD))
            {
                UnScheduleAutoplayInvoke();
            }

            return;
        }

        if (pages.Count > 1)
        {
            // With two pages the same page is both previous and next, so the side that gets filled
            // depends on the drag direction. A positive offset (dragging left) fills next only,
            // and otherwise previous only.
            if (pages.Count == 2)
            {
                // pageOffset is the current page's x at drag start, so this difference is how far
                // the page has moved left since then.
                if ((pageOffset - pages[currentPageID].anchoredPosition.x) > 0)
                {
                    previousPgaeID = nullConstant;
                    if (currentPageID == 0)
                    {
                        nextPageID = 1;
                    }
                    else
                    {
                        nextPageID = 0;
                    }
                }
                else
                {
                    nextPageID = nullConstant;
                    if (currentPageID == 0)
                    {
                        previousPgaeID = 1;
                    }
                    else
                    {
                        previousPgaeID = 0;
                    }
                }
            }

            // On begin drag, pageOffset still holds the value from the last drag until
            // OnScrollBeginDrag resets it, so the two-page choice above uses the old value.
            OnScrollBeginDrag(eventData);

            // Pause auto scroll on drag, cancel pause on drag end
            if (IsInvoking(AUTO_SCROLL_METHOD))
            {
                UnScheduleAutoplayInvoke();
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (Input.touchCount > 1)
        {
            if (IsInvoking(AUTO_SCROLL_METHOD))
            {
                UnScheduleAutoplayInvoke();
            }

            return;
        }

        if (pages.Count > 1)
        {
            // The two-page check runs again on every drag event, so reversing direction mid-drag
            // moves the page to the other side.
            if (pages.Count == 2)
            {
                if ((pageOffset - pages[currentPageID].anchoredPosition.x) > 0)
                {
                    previousPgaeID = nullConstant;
                    if (currentPageID == 0)
                    {
                        nextPageID = 1;
                    }
                    else
                    {
                        nextPageID = 0;
                    }
                }
                else
                {
                    nextPageID = nullConstant;
                    if (currentPageID == 0)
                    {
                        previousPgaeID = 1;
                    }
                    else
                    {
                        previousPgaeID = 0;
                    }
                }
            }

            OnScrollDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // OnEndDrag does not check touchCount, so a drag ended during multi-touch still settles
        // the pages.
        if (pages.Count > 1)
        {
            OnScrollDragged(eventData);
        }
    }

    #region Scroll Initialize & Drag Events

    // Find screen width to initialize
    // Set screen image pages position with screen width offset
    // Sort Pages on their sort order
    void InitializeScrollView()
    {
        if (IsInvoking(AUTO_SCROLL_METHOD))
        {
            UnScheduleAutoplayInvoke();
        }

        // Turn off Auto Scroll when LoopScroll is false
        if (autoScroll == true && loopScroll == false)
        {
            autoScroll = false;
        }

        if (pages.Count <= 0)
        {
            // With no pages the component disables itself and never schedules auto scroll.
            GetComponent<ScrollViewController>().enabled = false;
            return;
        }

        // Screen width to set custom position for each image page
        screenWidth = GetComponent<RectTransform>().rect.width;

        // Order pages based on element sort order
        pages = pages.OrderBy(x => x.GetComponent<ScrollElement>().elementSortOrder).ToList();

        // Pages count is 1, setup pages for only one image page, keep index as center image always
        if (pages.Count == 1)
        {
            previousPgaeID = nullConstant;
            currentPageID = 0;
            nextPageID = nullConstant;
        }
        // More than one page, last page is previous and second page is next
        else
        {
            // Looping layout: the last page starts as previous and the second as next. With two
            // pages both are page 1 until a drag reassigns them.
            previousPgaeID = pages.Count - 1;
            currentPageID = 0;
            nextPageID = currentPageID + 1;
        }

        // Get references to current, previous and next image pages
        // CurrentPage as the center Game Object, Will change during scroll end
        if (previousPgaeID != nullConstant)
        {
            previousPageObject = pages[previousPgaeID].gameObject;
        }
        currentPageObject = pages[currentPageID].gameObject;
        if (nextPageID != nullConstant)
        {
            nextPageObject = pages[nextPageID].gameObject;
        }

        // Turn on Right swipe lock when not looping and turn off swipe lock
        lockRightSwipe = !loopScroll || lockRightSwipe;
        lockSwipe = false;

        // Initialize image pages
        for (int iPos = 0; iPos < pages.Count; iPos++)
        {
            // Set pivot to center of rect transform
            pages[iPos].pivot = new Vector2(0.5f, 0.5f);
            // Each page is widened to the carousel width, so one page fills the view and the
            // threshold scales with it.
            pages[iPos].sizeDelta = new Vector2(screenWidth, pages[iPos].sizeDelta.y);
            if (iPos == 0)
            {
                // Set position of the first page
                pages[iPos].anchoredPosition = new Vector2(iPos, pages[iPos].anchoredPosition.y);

                // Set Page Pointer Sprite
                if (pointerInidicators.Count == pages.Count)
                {
                    pointerInidicators[iPos].gameObject.SetActive(true);
                }
                continue;
            }

            // Set position of the other pages off screen
            pages[iPos].anchoredPosition = new Vector2(screenWidth, pages[iPos].anchoredPosition.y);

            // Set Page Pointer Sprite
            if (pointerInidicators.Count == pages.Count)
            {
                pointerInidicators[iPos].gameObject.SetActive(false);
            }
        }

        ScheduleAutoplayInvoke();
    }

    // On Drag event set lock
    // Update placement of image pages based on drag amount
    void OnScrollBeginDrag(PointerEventData eventData)
    {
        if (lockSwipe)
        {
            return;
        }
        Vector2 pixelPoint;
        // A null camera is passed, which suits a Screen Space Overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pages[currentPageID], eventData.position, null, out pixelPoint);
        // The touch point is converted to a normalized pivot on the current page. The neighbours
        // get the same pivot x, so all three pages move under the finger without jumping.
        Vector2 pivot = Rect.PointToNormalized(pages[currentPageID].rect, pixelPoint);

        if (previousPgaeID != nullConstant)
        {
            pages[previousPgaeID].pivot = new Vector2(pivot.x, 0.5f);
            // The neighbours sit one full screen width to either side of the finger, in screen
            // pixels.
            pages[previousPgaeID].transform.position = new Vector2(eventData.position.x - Screen.width, pages[previousPgaeID].position.y);
        }

        pages[currentPageID].pivot = new Vector2(pivot.x, 0.5f);
        pages[currentPageID].transform.position = new Vector2(eventData.position.x, pages[currentPageID].position.y);

        if (nextPageID != nullConstant)
        {
            pages[nextPageID].pivot = new Vector2(pivot.x, 0.5f);
            pages[nextPageID].transform.position = new Vector2(eventData.position.x + Screen.width, pages[nextPageID].position.y);
        }

        // Swipe Threshold amount = current page anchored position.x - screenWidth
        pageOffset = pages[currentPageID].anchoredPosition.x;
    }

    // Update placement of image pages
    void OnScrollDrag(PointerEventData eventData)
    {
        if (lockSwipe)
        {
            return;
        }

        // Page left swipe
        if (!lockRightSwipe && previousPgaeID != nullConstant)
        {
            pages[previousPgaeID].transform.position = new Vector2(eventData.position.x - Screen.width, pages[previousPgaeID].position.y);
        }

        // Page center swipe
        pages[currentPageID].transform.position = new Vector2(eventData.position.x, pages[currentPageID].position.y);

        // Page right swipe
        if (!lockLeftSwipe && nextPageID != nullConstant)
        {
            pages[nextPageID].transform.position = new Vector2(eventData.position.x + Screen.width, pages[nextPageID].position.y);
        }
    }

    // On Drag Ended event set based on swipe threshold
    void OnScrollDragged(PointerEventData eventData)
    {
        // Get swipe threshold amount and update placement of image pages
        UpdateScrollPages(pageOffset - pages[currentPageID].anchoredPosition.x);

        // Schedule swipe on drag end
        ScheduleAutoplayInvoke();
    }

    #endregion

    #region Scroll Update Methods. Swipe left, right & restore default

    void UpdateScrollPages(float scrollvalue)
    {
        // A swipe still animating, or a single page, leaves the pages as they are.
        if (lockSwipe == true || pages.Count <= 1)
        {
            return;
        }

        float scrollAmount = scrollvalue;
        // The threshold is a fraction of the width. For example, 0.25 × 1080 = 270 px of drag is
        // needed to change page.
        if (Mathf.Abs(scrollAmount) > swipeThreshold * screenWidth)   // if > threshold, scroll to next page
        {
            // lockSwipe stays set until the tween's OnComplete, so drags are ignored during the
            // 0.25 s animation.
            lockSwipe = true;
            if (scrollAmount > 0) // scroll left
            {
                lockRightSwipe = false;

                pageSwiped = PageSwipeDirection.LEFT;

                // This makes bounce back effect at last image
                // This prevents eventual page update
                // Everthing will be as it is
                if (lockLeftSwipe)
                {
                    // At the last page of a non-looping carousel the pages spring back instead of
                    // advancing.
                    ResetScrollToDefault();
                    lockSwipe = false;
                    return;
                }

                if (previousPgaeID != nullConstant)
                {
                    // hide the previous page by setting its position
                    pages[previousPgaeID].pivot = new Vector2(0.5f, 0.5f);
                    // The old previous page is snapped off screen to the right, where it will be
                    // reused as a future next page.
                    pages[previousPgaeID].anchoredPosition = new Vector2(screenWidth, pages[previousPgaeID].anchoredPosition.y);
                }

                if (nextPageID != nullConstant)
                {
                    // Move right image to its proper position (center)
                    pages[nextPageID].DOAnchorPosX(0, 0.5f * 0.5f).SetEase(Ease.InBack);
                    pages[nextPageID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
                }

                // a little twick during swipe left or right. You can tune this animation as per your requirement
                pages[currentPageID].DOAnchorPosX(-screenWidth, 0.5f * 0.5f).SetEase(Ease.InBack)
                .OnComplete(() =>
                {
                    previousPgaeID = currentPageID;
                    currentPageID = nextPageID;
                    // The slots rotate only after the move finishes. For example, with 4 pages,
                    // moving from 3 wraps next to 0.
                    nextPageID = currentPageID + 1;

                    // Looping false will lock left swipe at this point
                    if (nextPageID >= pages.Count)
                    {
                        nextPageID = 0;
                        // Reaching the last page without looping locks further left swipes.
                        lockLeftSwipe = !loopScroll || lockLeftSwipe;
                    }

                    // Get new reference
                    if (previousPgaeID != nullConstant)
                    {
                        previousPageObject = pages[previousPgaeID].gameObject;

                        // Set Page Pointer Sprite for visibility
                        if (pointerInidicators.Count == pages.Count)
                        {
                            pointerInidicators[previousPgaeID].gameObject.SetActive(false);
                        }
                    }
                    if (nextPageID != nullConstant)
                    {
                        nextPageObject = pages[nextPageID].gameObject;

                        // Set Page Pointer Sprite for visibility
                        if (pointerInidicators.Count == pages.Count)
                        {
                            pointerInidicators[nextPageID].gameObject.SetActive(false);
                        }
                    }

                    // Set currentPageId lower limit
                    if (currentPageID == -1)
                    {
                        // The check can only matter if the current index was the -1 sentinel. It
                        // keeps the index below valid.
                        currentPageID = 0;
                    }

                    // Get new reference
                    currentPageObject = pages[currentPageID].gameObject;

                    // Set Page Pointer Sprite for visibility
                    if (pointerInidicators.Count == pages.Count)
                    {
                        pointerInidicators[currentPageID].gameObject.SetActive(true);
                    }

                    lockSwipe = false;
                }).SetEase(Ease.InBack);

                // a little twick during swipe left or right. You can tune this animation as per your requirement
                pages[currentPageID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
            }
            // Else Swipe Right
            else if (scrollAmount < 0) // scroll right
            {
                lockLeftSwipe = false;

                pageSwiped = PageSwipeDirection.RIGHT;

                // This makes bounce back effect at first image
                // This prevents eventual page update
                // Everthing will be as it is
                if (lockRightSwipe)
                {
                    ResetScrollToDefault();
                    lockSwipe = false;
                    return;
                }

                if (nextPageID != nullConstant)
                {
                    // hide the next page by setting its position
                    pages[nextPageID].pivot = new Vector2(0.5f, 0.5f);
                    // This mirrors the left case: the old next page is parked one width to the
                    // left.
                    pages[nextPageID].anchoredPosition = new Vector2(-screenWidth, pages[nextPageID].anchoredPosition.y);
                }
                if (previousPgaeID != nullConstant)
                {
                    // Move left image to its proper position (center)
                    pages[previousPgaeID].DOAnchorPosX(0, 0.5f * 0.5f).SetEase(Ease.InBack);
                    pages[previousPgaeID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
                }

                // a little twick during swipe left or right. You can tune this animation as per your requirement
                pages[currentPageID].DOAnchorPosX(screenWidth, 0.5f * 0.5f).SetEase(Ease.InBack)
                .OnComplete(() =>
                {
                    nextPageID = currentPageID;
                    currentPageID = previousPgaeID;
                    // Wraps around. For example, when current becomes 0, previous becomes the last
                    // page.
                    previousPgaeID = currentPageID - 1;

                    // Restart from rightmost image
                    // Looping false will lock right swipe at this point
                    if (previousPgaeID < 0)
                    {
                        previousPgaeID = pages.Count - 1;
                        // Reaching page 0 without looping locks further right swipes.
                        lockRightSwipe = !loopScroll || lockRightSwipe;
                    }

                    // Get new reference
                    if (previousPgaeID != nullConstant)
                    {
                        previousPageObject = pages[previousPgaeID].gameObject;

                        // Set Page Pointer Sprite for visibility
                        if (pointerInidicators.Count == pages.Count)
                        {
                            pointerInidicators[previousPgaeID].gameObject.SetActive(false);
                        }
                    }
                    if (nextPageID != nullConstant)
                    {
                        nextPageObject = pages[nextPageID].gameObject;

                        // Set Page Pointer Sprite for visibility
                        if (pointerInidicators.Count == pages.Count)
                        {
                            pointerInidicators[nextPageID].gameObject.SetActive(false);
                        }
                    }

                    // Set currentPageId lower limit
                    if (currentPageID == -1)
                    {
                        currentPageID = 0;
                    }

                    // Get new reference
                    currentPageObject = pages[currentPageID].gameObject;

                    // Set Page Pointer Sprite for visibility
                    if (pointerInidicators.Count == pages.Count)
                    {
                        pointerInidicators[currentPageID].gameObject.SetActive(true);
                    }

                    lockSwipe = false;
                }).SetEase(Ease.InBack);


                // a little twick during swipe left or right. You can tune this animation as per your requirement
                pages[currentPageID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
            }
        }
        else
        {
            // A drag below the threshold animates all pages back to their resting slots and sets
            // the direction to CENTER.
            ResetScrollToDefault();
        }
    }

    void ResetScrollToDefault()
    {
        // a little twick during swipe left or right. You can tune this animation as per your requirement

        // Left smaller image swipe before swipe threshold
        if (!lockRightSwipe && previousPgaeID != nullConstant)
        {
            pages[previousPgaeID].DOAnchorPosX(-screenWidth, 0.5f * 0.5f).SetEase(Ease.InBack);
            pages[previousPgaeID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
        }

        // Center image swipe before swipe threshold
        pages[currentPageID].DOAnchorPosX(0, 0.5f * 0.5f).SetEase(Ease.InBack)
        .OnComplete(() =>
        {
            // The direction becomes CENTER only after the snap-back ends, so it reads LEFT or
            // RIGHT while the tween plays.
            pageSwiped = PageSwipeDirection.CENTER;
        });
        pages[currentPageID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);

        // Right smaller image swipe before swipe threshold
        if (!lockLeftSwipe && nextPageID != nullConstant)
        {
            pages[nextPageID].DOAnchorPosX(screenWidth, 0.5f * 0.5f).SetEase(Ease.InBack);
            pages[nextPageID].DOPivot(new Vector2(0.5f, 0.5f), 0.5f * 0.5f).SetEase(Ease.InBack);
        }
    }

    #endregion

    #region Auto Scroll methods

    public void RescheduleAutoSwipe()
    {
        // The cancel is needed first, because InvokeRepeating would otherwise stack a second
        // repeating timer.
        UnScheduleAutoplayInvoke();
        ScheduleAutoplayInvoke();
    }

    void ScheduleAutoplayInvoke()
    {
        if (autoScroll == true)
        {
            InvokeRepeating(AUTO_SCROLL_METHOD, autoScrollTime, autoScrollTime);
        }
    }

    void UnScheduleAutoplayInvoke()
    {
        // Cancel runs only while autoScroll is true. If the flag is switched off while a timer
        // runs, the timer keeps firing.
        if (autoScroll == true)
        {
            CancelInvoke(AUTO_SCROLL_METHOD);
        }
    }

    // Invoked by name for continued sliding
    // Needed for AutoSwipe during Page Swipe
    void AutoSwipeUpdate()
    {
        if (pages.Count > 1)
        {
            // Continue auto sliding [Pages Count 2]
            if (pages.Count == 2)
            {
                previousPgaeID = nullConstant;
                if (currentPageID == 0)
                {
                    nextPageID = 1;
                }
                else
                {
                    nextPageID = 0;
                }
            }

            if (previousPgaeID != nullConstant)
            {
                // hide the previous page by setting its position
                pages[previousPgaeID].pivot = new Vector2(0.5f, 0.5f);
                // Pages are first snapped to their rest positions, one carousel width apart, so the
                // swipe starts from a settled layout.
                pages[previousPgaeID].anchoredPosition = new Vector2(-screenWidth, pages[previousPgaeID].anchoredPosition.y);
            }

            // show the current page by setting its position
            pages[currentPageID].pivot = new Vector2(0.5f, 0.5f);
            pages[currentPageID].anchoredPosition = new Vector2(0, pages[currentPageID].anchoredPosition.y);

            if (nextPageID != nullConstant)
            {
                // show the next page by setting its position
                pages[nextPageID].pivot = new Vector2(0.5f, 0.5f);
                pages[nextPageID].anchoredPosition = new Vector2(screenWidth, pages[nextPageID].anchoredPosition.y);
            }

            // MaxValue always passes the threshold and is positive, so it forces a swipe to the
            // next page.
            UpdateScrollPages(System.Single.MaxValue);
        }
    }

    #endregion
}
