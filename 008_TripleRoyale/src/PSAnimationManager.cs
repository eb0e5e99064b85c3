/*
 * Runs short UI effects: bursts of spawned prefab copies that are destroyed after a randomized
 * time, legacy Animation clips added to an object at runtime and removed when they end, and
 * DOTween sequences that slide a popup panel and fade its backdrop. Timing runs through coroutines
 * started on this component, so they stop if its GameObject is deactivated or destroyed.
 * PlayBurstAnimationEnumerator wraps BurstAnimation with fixed spread values, and BurstAnimation
 * starts one DoBurstAnimationEnumerator per copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
public class PSAnimationManager : MonoBehaviour
{
    #region Generic

    /// <summary>
    /// Must be run with StartCoroutine. The callback fires after durationForAnim plus 0.25s, but
    /// each copy lives durationForAnim ± 0.4s, so with 0.5 the callback comes at 0.75s while copies
    /// last 0.1 to 0.9s.
    /// </summary>
    public IEnumerator PlayBurstAnimationEnumerator(GameObject prefabToSpawn, Vector2 startPos, Vector2 endPos, Action callBack, Transform root = null, int count = 10, float durationForAnim = 0.5f, bool spawnPrefab = true
    ) {
        BurstAnimation(prefabToSpawn, root, startPos, endPos, count, durationForAnim, 150f, 0.4f, 0.5f, 0.25f, 1f, spawnPrefab);
        yield return new WaitForSeconds(durationForAnim + .25f);
        if(callBack != null)
        {
            callBack();
        }
    }
    #endregion


    #region Burst Animation editted

    public void BurstAnimation(GameObject prefabsToSpawn, Transform root, Vector2 startPosition, Vector2 endPosition, int count = 10, float durationOfFly = 1f, float variationXY = 150f, float timeVariation = 0.4f, float curvePoint = 0.5f, float curveVariation = 0.25f, 
        float scalingFactor = 1f, bool spawnPrefab = true)
    {
        if (prefabsToSpawn == null)
        {
            Debug.LogError("GameObject Argument passed to Burst Animation is null, Aborting animation");
            return;
        }
        // With the defaults, 0.5 ± 0.25 gives a factor between 0.25 and 0.75 that scales the sum
        // of both ends; at exactly 0.5 the middle point is the midpoint.
        float pointVariation = curvePoint + UnityEngine.Random.Range(-curveVariation, curveVariation);
        Vector2[] path = new Vector2[]
        {
            startPosition, ((startPosition + endPosition) * pointVariation), endPosition
        };

        Vector2 fromStartToEnd = startPosition - endPosition;
        // True when the vertical distance is greater, and then the middle point is jittered on x,
        // across the main direction of travel.
        bool isXLarger = (Mathf.Abs(fromStartToEnd.y) > Mathf.Abs(fromStartToEnd.x));

        for (int my1 = 0; my1 < count; my1++)
        {
            GameObject goTwo = null;
            // Spawned copies start at scale 1 and shrink to 0.528 over 0.25s.
            if (spawnPrefab == true)
            {
                goTwo = Instantiate(prefabsToSpawn, startPosition, Quaternion.identity, root);
                goTwo.transform.localScale = new Vector3(1f, 1f, 1f);
                goTwo.SetActive(true);
                goTwo.transform.DOScale(new Vector3(0.528f, 0.528f, 0.528f), 0.25f);
            }
            else
            {
                // Without spawning, the prefab itself is used only for a single copy; otherwise
                // goTwo stays null and its coroutine only waits.
                if (count == 1)
                {
                    goTwo = prefabsToSpawn;
                }
            }

            var pointVariation1 = path[1];
            if (isXLarger == true)
            {
                pointVariation1.x += UnityEngine.Random.Range(-variationXY, variationXY);
            }
            else
            {
                pointVariation1.y += UnityEngine.Random.Range(-variationXY, variationXY);
            }

            // Random duration for go
            float durationVariation = durationOfFly + UnityEngine.Random.Range(-timeVariation, timeVariation);
            Vector2[] newPath = new Vector2[]
            {
                path[0], pointVariation1, path[2]
            };
            // If timeVariation exceeds durationOfFly, the duration can be zero or negative and the
            // copy is destroyed on the next step.
            StartCoroutine(DoBurstAnimationEnumerator(goTwo, newPath, durationVariation));
        }
    }

    public IEnumerator DoBurstAnimationEnumerator(GameObject go, Vector2[] path, float myDuration)
    {
        float elapsedTime = 0;
        // Adds frame deltas until the duration passes, then destroys the object; a null object
        // just waits.
        while(elapsedTime < myDuration)
        {
            elapsedTime = elapsedTime + Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        if (go != null)
        {
            Destroy(go);
        }
    }

    #endregion


    #region AnimationClips with Generic Animation Component

    /// <summary>
    /// Registers the clip under its own name before playing it by that name; a null component
    /// returns null.
    /// </summary>
    public Animation PlayAnimationClipOnAnimationComp(Animation aComp, AnimationClip clip)
    {
        if (aComp != null)
        {
            aComp.AddClip(clip, clip.name);
            aComp.Play(clip.name);
            return aComp;
        }
        return null;
    }

    /// <summary>
    /// A new Animation component is added on every call. After clip.length it is removed and the
    /// callback runs only if lifeValidityCheck still exists, so a destroyed owner skips both.
    /// </summary>
    public void PlayAnimationClipOnGoAndDestroy(AnimationClip clip, GameObject go, UnityEngine.Object lifeValidityCheck, Action callBack = null)
    {
        Animation animComp;
        if (go != null && clip != null)
        {
            animComp = PlayAnimationClipOnAnimationComp(go.AddComponent<Animation>(), clip);
            if (animComp != null)
            {
                
                Action action = (() =>
                {
                    if(lifeValidityCheck != null)
                    {
                        Destroy(animComp);
                        if (callBack != null)
                        {
                            callBack();
                        }
                    }
                });
                StartCoroutine(DoAfterDelay(action, clip.length));
            }
        }
    }

    IEnumerator DoAfterDelay(Action doAction, float duration = 0f)
    {
        yield return new WaitForSeconds(duration);
        if (doAction != null)
            doAction();
    }
    #endregion


    #region DOTween animations
    /// <summary>
    /// Moves the panel to anchored y equal to minus its height, out of view below, while the
    /// optional backdrop fades to zero, both over 0.25s in parallel.
    /// </summary>
    public Sequence CloseSlideupPopupNew(RectTransform panelTransform, Image popupBackground = null)
    {
        Sequence sequenceObject = DOTween.Sequence();
        sequenceObject.
            Join(AnimateAnchoredMove(panelTransform, new Vector3(0, (panelTransform.sizeDelta.y * -1), 0), .25f));
        if (popupBackground != null)
        {
            sequenceObject.
                Join(popupBackground.DOFade(0, .25f));
        }
        return sequenceObject;
    }

    /// <summary>
    /// Looks up the panel's RectTransform and defers to the RectTransform overload.
    /// </summary>
    public Sequence CloseSlideupPopupNew(GameObject panel, Image popupBackground = null)
    {
        RectTransform panelTransform = panel.GetComponent<RectTransform>();
        return CloseSlideupPopupNew(panelTransform, popupBackground);
    }
    public Tween AnimateAnchoredMove(RectTransform rt, Vector3 targetPos, float tweenTime = 0.5f)
    {
        return rt.DOAnchorPos(targetPos, tweenTime);
    }
    public Sequence AnimateSlideupPopupNew(GameObject panel, Image backgroundOverlay = null)
    {
        RectTransform panelRT = panel.GetComponent<RectTransform>();
        return AnimateSlideupPopupNew(panelRT, backgroundOverlay);
    }

    /// <summary>
    /// The panel is snapped below view by its own height; only the overlay fade to 0.75 alpha is
    /// added to the sequence.
    /// </summary>
    public Sequence AnimateSlideupPopupNew(RectTransform panelRT, Image backgroundOverlay = null)
    {
        Sequence sequenceObject = DOTween.Sequence();
        panelRT.anchoredPosition = new Vector2 (0, - panelRT.sizeDelta.y);
        
        if (backgroundOverlay != null)
        {
                sequenceObject.
                    Join(backgroundOverlay.DOFade(0.75f, 0.25f));
        }
        return sequenceObject;
    }
    #endregion
}
