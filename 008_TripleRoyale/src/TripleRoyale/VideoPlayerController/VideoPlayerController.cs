/*
 * Wraps a VideoPlayer that has a thumbnail image over it. PrepareVideo starts loading and reports
 * back through a callback. TryPlayVideo starts playback and fades the thumbnail out. The enable,
 * disable and Dispose methods manage the player, its render texture and the thumbnail colour.
 */
using System;
using WELREREN;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace TripleRoyale.VideoPlayerController
{
    public class VideoPlayerController : MonoBehaviour
    {
        [SerializeField] private WELRERENImage  thumbnail;
        [SerializeField] private VideoPlayer videoPlayer;
        
        private                  Action OnVideoPreparedCompleted;
        private                  Tween _thumbnailTween;

        public void TryPlayVideo()
        {
            // Does nothing until preparation has finished, so call it from the PrepareVideo
            // callback or after IsVideoPrepared returns true.
            if (IsVideoPrepared() && thumbnail != null)
            {
                videoPlayer.Play();
                _thumbnailTween = thumbnail.DOFade(0f, 0.3f);
            }
        }

        public bool IsVideoPrepared()
        {
            return videoPlayer.isPrepared;
        }

        public void ChangeClip(VideoClip videoClip)
        {
            videoPlayer.clip = videoClip;
        }

        public void PrepareVideo(Action onVideoPrepareCompleted)
        {
            // Removing before adding keeps a repeated callback from being stacked twice. Different
            // callbacks still accumulate, and all of them run on each completion.
            OnVideoPreparedCompleted              -= onVideoPrepareCompleted;
            OnVideoPreparedCompleted              += onVideoPrepareCompleted;
            videoPlayer.prepareCompleted -= OnVideoPreparationCompleted;
            videoPlayer.prepareCompleted += OnVideoPreparationCompleted;
            videoPlayer.Prepare();
        }

        private void OnVideoPreparationCompleted(VideoPlayer source)
        {
            OnVideoPreparedCompleted?.Invoke();
        }

        public void Dispose()
        {
            if (_thumbnailTween != null)
            {
                _thumbnailTween.Kill();
                _thumbnailTween = null;
            }
            
            videoPlayer.prepareCompleted -= OnVideoPreparationCompleted;
            videoPlayer.Stop();
            // RenderTexture.Release frees the texture's GPU memory; Unity recreates it when the
            // texture is next used.
            videoPlayer.targetTexture.Release();
        }

        public void DisableVideoPlayer()
        {
            videoPlayer.enabled = false;
            videoPlayer.targetTexture.Release();
            thumbnail.color     = Color.clear;
        }

        public void EnableVideoPlayer()
        {
            videoPlayer.enabled = true;
            // Full opacity undoes TryPlayVideo's fade, so the thumbnail covers the video until it
            // plays again.
            thumbnail.color     = Color.white;
        }
    }

}
