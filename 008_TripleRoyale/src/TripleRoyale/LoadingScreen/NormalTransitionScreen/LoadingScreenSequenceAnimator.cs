/*
 * Plays the layer groups of a transition screen in a staggered order, starting one group per
 * frame. The intro goes through the groups first to last and the outro last to first, and every
 * animator in a group is started in the same frame. Only one animator per direction receives the
 * caller's callback, so completion is reported when that particular layer finishes, not when all
 * layers have.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.NormalTransitionScreen
{
    public class LoadingScreenSequenceAnimator : MonoBehaviour
    {
        [SerializeField] private List<LayerData> loadingLayers;

        public void PlayLoadingScreenIn(Action callBack = null)
        {
            StartCoroutine(PlayLoadingIn(callBack));
        }

        public void PlayLoadingScreenOut(Action callBack = null)
        {
            StartCoroutine(PlayLoadingOut(callBack));
        }

        private IEnumerator PlayLoadingIn(Action callBack = null)
        {
            for (var i = 0; i < loadingLayers.Count; i++)
            {

                for (int j = 0; j < loadingLayers[i].layer.Count; j++)
                {
                    // The callback goes to the last animator of the last group. With group sizes 2
                    // and 3, it is the third animator of the second group; if the last group is
                    // empty, no animator gets it.
                    if (i == loadingLayers.Count - 1 && j == loadingLayers[i].layer.Count - 1)
                    {

                        loadingLayers[i].layer[j].PlayTransitionIn(callBack);
                        continue;

                    }

                    loadingLayers[i].layer[j].PlayTransitionIn();

                }

                yield return new WaitForEndOfFrame();
            }

        }

        private IEnumerator PlayLoadingOut(Action callBack = null)
        {
            for (var i = loadingLayers.Count - 1; i >= 0; i--)
            {

                for (var j = loadingLayers[i].layer.Count - 1; j >= 0; j--)
                {
                    // The outro mirrors the intro, giving the callback to the first animator of
                    // the first group, which is started in the final frame.
                    if (i == 0 && j == 0)
                    {
                        loadingLayers[i].layer[j].PlayTransitionOut(callBack);
                        continue;

                    }

                    loadingLayers[i].layer[j].PlayTransitionOut();

                }

                yield return new WaitForEndOfFrame();
            }

        }
    }

    [System.Serializable]
    public class LayerData
    {
        public List<LoadingScreenLayerAnimator> layer;
    }
}
