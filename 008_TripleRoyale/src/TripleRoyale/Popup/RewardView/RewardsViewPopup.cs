/*
 * Shows granted rewards in a gift-box popup. Initialize resolves services, starts particle loading
 * without waiting for it, reads the reward list, track source and collect callback, and preloads
 * the reward audio. The intro waits for the popup tween before triggering the gift box. The gift
 * box's drop event starts the banner, its particles and a per-character text effect.
 * InitializeReward spawns one icon per frame and then reveals the collect button. Collecting, or
 * pressing the hardware back button, tracks, hides and runs the callback. Hide releases the
 * particle instances and the preloaded audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using WellaLor;
using TMPro;
using TripleRoyale.ParticleEffectSystem;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TripleRoyale.Popup.RewardView
{
    public class RewardsViewPopup : PopupScreen
    {
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private DoTweenAnimationSequencer bannerIn;
        [SerializeField] private DoTweenAnimationSequencer bannerBgIn;
        [SerializeField] private DoTweenAnimationSequencer bannerOut;
        [SerializeField] private DoTweenAnimationSequencer bannerBgOut;
        [SerializeField] private DoTweenAnimationSequencer collectButtonIn;
        [SerializeField] private DoTweenAnimationSequencer collectButtonOut;
        [SerializeField] private Animator giftBoxAnimator;
        [SerializeField] private WELREREN.WELRERENText bannerText;
        [SerializeField] private GameObject rewardIconPrefab;
        [SerializeField] private Transform rewardIconHolder;
        [SerializeField] private Transform bannerParticleHolder;
        [SerializeField] private Transform leafParticleHolder;
        
        private GameRewardsManager _gameRewardsManager;
        private CommonParticleAssetProvider _commonParticleAssetProvider;
        
        private List<GameReward> _rewards;
        private string _trackSource;
        private Action _collectCallback;
        
        private ParticleSystem _leafBlastLeftParticle;
        private ParticleSystem _leafBlastRightParticle;
        private ParticleSystem _leafFallParticle;
        private ParticleSystem _fireFlyParticle;
        
        private IAssetProvider _assetProvider;
        /// <summary>
        /// The handle comes from the preload callback and is passed back when the audio is released
        /// in Dispose.
        /// </summary>
        private int _releaseHandle;
        
        /// <summary>
        /// The Animator trigger ID is hashed once and reused for the gift box.
        /// </summary>
        private static readonly int Play = Animator.StringToHash("Play");
        private const string REWARD_POPUP_ASSET = "game_rewards";
        
        private IAudioPlayerFacade _audioPlayerFacade;
        
        public override void IntroAnimation()
        {
            StartCoroutine(PlayIntroSequence(IntroAnimationWithOutStart));
        }

        /// <summary>
        /// The callback runs and the gift box trigger fires only after the full popupIn duration
        /// has elapsed.
        /// </summary>
        private IEnumerator PlayIntroSequence(Action callBack = null)
        {
            // The wait is based on the sequencer's total duration, not on its completion event.
            popupIn.Play();
            yield return new WaitForSeconds(popupIn.GetTotalDuration());
            callBack?.Invoke();
            giftBoxAnimator.SetTrigger(Play);
        }

        /// <summary>
        /// Called when the gift box drop finishes. A particle LoadParticles has not loaded yet is
        /// skipped; the banner animates all the same.
        /// </summary>
        public void OnGiftBoxDropped()
        {
            AnimateBannerText();
  
            // The blast particles are stopped before they play so that they restart from the
            // beginning.
            _leafBlastLeftParticle?.Stop();
            _leafBlastRightParticle?.Stop();
            
            _leafBlastLeftParticle?.Play();
            _leafBlastRightParticle?.Play();
            
            _fireFlyParticle?.Stop();
            _fireFlyParticle?.Play();
            
            // The leaf fall starts only after the banner background has finished animating in.
            bannerBgIn.onComplete.AddListenerOnce(() =>
            {
                _leafFallParticle?.Play();
            });
            
            bannerBgIn.Play();
            bannerIn.Play();
        }

        public void AnimateBannerText()
        {
            StartCoroutine(AnimateBannerTextCoroutine());
        }

        /// <summary>
        /// Each character fades in over 0.2 seconds and gets a scale punch over 0.4 seconds, and
        /// the next character starts 0.03 seconds later. For example, with 10 characters the last
        /// one starts about 0.27 seconds in.
        /// </summary>
        private IEnumerator AnimateBannerTextCoroutine()
        {
            DOTweenTMPAnimator tmpAnimator = new DOTweenTMPAnimator(bannerText);
            for (int i = 0; i < tmpAnimator.textInfo.characterCount; i++) 
            {
                Sequence s = DOTween.Sequence();
                s.Append(tmpAnimator.DOFadeChar(i, 1, 0.2f));
                s.Join(tmpAnimator.DOPunchCharScale(i, 2, 0.4f, 1, 2f));
                s.Play();
                yield return new WaitForSeconds(0.03f);
            }
        }

        /// <summary>
        /// The particles load one after another, and Initialize does not wait for this method. Any
        /// field can still be null when other methods run, so they all use null checks.
        /// </summary>
        private async void LoadParticles()
        {
            _leafBlastRightParticle = await _commonParticleAssetProvider
                .GetParticle("LeafBlastRight", bannerParticleHolder);
            
            _leafBlastLeftParticle = await _commonParticleAssetProvider
                .GetParticle("LeafBlastLeft", bannerParticleHolder);
            
            _leafFallParticle = await _commonParticleAssetProvider
                .GetParticle("LeafFall", leafParticleHolder);

            _fireFlyParticle = await _commonParticleAssetProvider
                .GetParticle("FireFlies", bannerParticleHolder);
        }

        /// <summary>
        /// Particles are stopped and the exit tweens are started, but base.OutroAnimation is called
        /// straight away without waiting for them.
        /// </summary>
        public override void OutroAnimation(Action outroCallback)
        {
            collectButtonOut.Play();
            
            _leafBlastLeftParticle?.Stop();
            _leafBlastRightParticle?.Stop();
            _leafFallParticle?.Stop();
            _fireFlyParticle?.Stop();
            
            bannerOut.Play();
            bannerBgOut.Play();
            popupOut.Play();
            base.OutroAnimation(outroCallback);
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () => GetTracking("view");
        }
        
        private Tracking GetTracking(string trackF)
        {
            return new Tracking()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = Constants.TRACK_REWARD_GRANT,
                F = trackF,
                G = _trackSource,
            };
        }

        public override void SetCloseTracking()
        {
            //Not required
        }
        
        /// <summary>
        /// The parameters are read only when at least three are given, in the order rewards, track
        /// source and collect callback. The as casts leave a field null when its type does not
        /// match.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            _gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
            _commonParticleAssetProvider = DependencyProvider.GetInstanceAsSingle<CommonParticleAssetProvider>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            LoadParticles();
            if (parameters.Length >= 3)
            {
                _rewards = parameters[0] as List<GameReward>;
                _trackSource = parameters[1] as string;
                _collectCallback = parameters[2] as Action;
            }
            
            PreloadAssets();

            return base.Initialize(parameters);
        }

        private void PreloadAssets()
        {
            _assetProvider.PreloadAssetsAsync<AudioClip>(REWARD_POPUP_ASSET, i =>
            {
                _releaseHandle = i;
            }, Debug.LogException, null);
        }

        public void InitializeReward()
        {
            StartCoroutine(InitializeRewardView());
        }

        /// <summary>
        /// Waiting for the end of frame before each icon spawns the icons one frame apart. The
        /// collect button appears one frame after the last icon.
        /// </summary>
        private IEnumerator InitializeRewardView()
        {
            _audioPlayerFacade.PlayOneShot("reward_grant", AudioMixerType.SFX);
            foreach (GameReward reward in _rewards)
            {
                yield return new WaitForEndOfFrame();
                var rewardIcon = Instantiate(rewardIconPrefab, rewardIconHolder);
                var rewardItem = rewardIcon.GetComponent<RewardItem>();
                rewardItem.Initialize(reward);
            }

            yield return new WaitForEndOfFrame();
            collectButtonIn.Play();
        }

        /// <summary>
        /// The back button counts as collecting, so the callback still runs.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            OnCollect();
        }

        /// <summary>
        /// CheckHide runs before the collect callback, so the callback runs after the popup has
        /// begun to close.
        /// </summary>
        public void OnCollect()
        {
            SendCollectTracking();
            
            CheckHide();
            _collectCallback?.Invoke();
        }

        private void SendCollectTracking()
        {
            Track.TrackCounter(GetTracking("collect"),Constants.GA_BETA);
        }

        /// <summary>
        /// Resources are released before the base hide.
        /// </summary>
        public override void Hide()
        {
            Dispose();
            base.Hide();
        }

        /// <summary>
        /// Releases the particle instances loaded so far and the preloaded audio.
        /// </summary>
        private void Dispose()
        {
            if (_leafFallParticle != null) _commonParticleAssetProvider.ReleaseAssetInstance(_leafFallParticle.gameObject);
            if (_leafBlastLeftParticle != null) _commonParticleAssetProvider.ReleaseAssetInstance(_leafBlastLeftParticle.gameObject);
            if (_leafBlastRightParticle != null) _commonParticleAssetProvider.ReleaseAssetInstance(_leafBlastRightParticle.gameObject);
            if (_fireFlyParticle != null) _commonParticleAssetProvider.ReleaseAssetInstance(_fireFlyParticle.gameObject);
            
            _assetProvider.ReleasePreloadedAssets(_releaseHandle);
        }
    }
}
