/*
 * A pooled floating "+N" label: PlayInSequence places it and fades it in, PlayOutSequence fades it
 * out over one second while it rises 50 units.
 */
using DG.Tweening;
using ObsaRio.Pooling.PublicInterfaces;
using WELREREN;
using UnityEngine;

namespace TripleRoyale.Streak.ZenGarden
{
    public class ZenPointCount : MonoBehaviour, IMonoPoolable
    {
        [SerializeField] private WELRERENText pointCountText;
        private RectTransform _rectTransform;
        
        public void OnCreate()
        {
            // Cached once here; PlayOutSequence uses it, so OnCreate must run first.
            _rectTransform = GetComponent<RectTransform>();
        }

        public void OnInitialize()
        {
            // Each use starts at half alpha, which PlayInSequence raises to full over 0.4 s.
            var color = pointCountText.color;
            color.a = 0.5f;
            pointCountText.color = color;
        }

        public void OnReset()
        {
            
        }

        public int PoolId { get => GetHashCode(); }

        public void SetParent(Transform target)
        {
            
        }

        public void SetPointCount(int points)
        {
            pointCountText.text = $"+{points}";
        }

        public void PlayInSequence(Vector3 spawnPosition)
        {
            transform.position = spawnPosition;
            
            pointCountText.DOFade(1, 0.4f);
        }
        
        public void PlayOutSequence()
        {
            pointCountText.DOFade(0, 1);
            // The rise is relative to the current anchored y.
            _rectTransform.DOAnchorPosY(_rectTransform.anchoredPosition.y + 50,1);
        }
    }
}
