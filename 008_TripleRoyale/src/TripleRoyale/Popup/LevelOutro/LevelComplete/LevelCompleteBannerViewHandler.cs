/*
 * Drives the banner of the level-complete outro. Initialize tints every banner image with the win
 * or loss color, and on a win only it starts loading four particle effects from the shared
 * particle provider. PlayBannerInAnimation chains the win sequence: the blast and firefly
 * particles fire when it starts, the background slides in from there, and the leaf fall begins
 * once the background lands. PlayBannerOutAnimation stops the particles and Dispose returns them
 * to the provider. Initialize must run first, because PlayBannerInAnimation and Dispose read the
 * win flag and provider it stores.
 */
using System;
using Extensions.UnityEventExtensions;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.ParticleEffectSystem;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
    internal class LevelCompleteBannerViewHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] private WELRERENImage[] bannerImage;
        [SerializeField] private DoTweenAnimationSequencer bannerInWin, bannerInLoss, bannerBgIn, bannerBgOut, bannerOut;
        [SerializeField] private GameObject bannerBg;
        [SerializeField] private Transform bannerParticleHolder, leafParticleHolder;

        private CommonParticleAssetProvider _commonParticleAssetProvider;
        private bool _levelWon;
        private ParticleSystem _leafFallParticle, _leafBlastLeftParticle, _leafBlastRightParticle, _fireFlyParticle;
        private bool _disposed;

        [SerializeField] private Color completedSprite_Color;
        [SerializeField] private Color failedSprite_Color;

        /// <summary>
        /// The tint is applied to each entry in bannerImage, so an empty array just skips it.
        /// Particles load only on a win, which is also the only case in which Dispose releases
        /// them.
        /// </summary>
        public void Initialize(bool levelWon)
        {
            _commonParticleAssetProvider = DependencyProvider.GetInstanceAsSingle<CommonParticleAssetProvider>();

            _levelWon = levelWon;
            if (_levelWon)
            {
                LoadParticles();
            }

            foreach (var banner in bannerImage)
            {
                banner.color = _levelWon ? completedSprite_Color : failedSprite_Color;
            }
        }

        /// <summary>
        /// The four loads run one after another, each awaited before the next starts, so each field
        /// stays null until its own load returns. Because this is async void, the caller resumes at
        /// the first await. If Dispose ran during the loads it has already set _disposed, and
        /// calling it again here releases whatever arrived after it.
        /// </summary>
        public async void LoadParticles()
        {
            _leafBlastLeftParticle = await _commonParticleAssetProvider.GetParticle("LeafBlastLeft", bannerParticleHolder);
            _leafBlastRightParticle = await _commonParticleAssetProvider.GetParticle("LeafBlastRight", bannerParticleHolder);
            _leafFallParticle = await _commonParticleAssetProvider.GetParticle("LeafFall", leafParticleHolder);
            _fireFlyParticle = await _commonParticleAssetProvider.GetParticle("FireFlies", bannerParticleHolder);
            if (_disposed)
            {
                Dispose();
            }
        }

        public float PlayBannerInAnimation(bool levelWon)
        {
            // Background visibility follows the flag stored by Initialize rather than this
            // method's parameter.
            bannerBg.SetActive(_levelWon);

            if (levelWon)
            {
                // The background and leaf fall are registered inside the win sequence's start
                // event, so neither plays until bannerInWin begins. Calling Stop before Play
                // restarts each effect from its beginning if it is already running.
                bannerInWin.onStart.AddListenerOnce(() =>
                {
                    if (_leafBlastLeftParticle != null)
                    {
                        _leafBlastLeftParticle.Stop();
                        _leafBlastLeftParticle.Play();
                    }

                    if (_leafBlastRightParticle != null)
                    {
                        _leafBlastRightParticle.Stop();
                        _leafBlastRightParticle.Play();
                    }

                    if (_fireFlyParticle != null)
                    {
                        _fireFlyParticle.Stop();
                        _fireFlyParticle.Play();
                    }

                    bannerBgIn.onComplete.AddListenerOnce(() =>
                    {
                        if (_leafFallParticle != null)
                        {
                            _leafFallParticle.Stop();
                            _leafFallParticle.Play();
                        }
                    });
                    bannerBgIn.Play();
                });
                bannerInWin.Play();
                return bannerInWin.GetTotalDuration();
            }

            bannerInLoss.Play();
            return bannerInLoss.GetTotalDuration();
        }

        public void PlayBannerOutAnimation(bool levelWon)
        {
            if (levelWon)
            {
                // A particle can still be loading here, so each one is checked for null and
                // skipped if it is not ready yet.
                if (_leafBlastLeftParticle != null) _leafBlastLeftParticle.Stop();
                if (_leafBlastRightParticle != null) _leafBlastRightParticle.Stop();
                if (_leafFallParticle != null) _leafFallParticle.Stop();
                if (_fireFlyParticle != null) _fireFlyParticle.Stop();

                // On a win the background slides out alongside the banner, started from
                // bannerOut's start event; on a loss only bannerOut plays.
                bannerOut.onStart.AddListenerOnce(() =>
                {
                    bannerBgOut.Play();
                });
            }

            bannerOut.Play();
        }

        public void Dispose()
        {
            if (_levelWon)
            {
                // Each instance goes back to the provider that created it, and a particle that
                // has not finished loading yet is released once the loads complete.
                _disposed = true;
                ReleaseParticle(ref _leafFallParticle);
                ReleaseParticle(ref _leafBlastLeftParticle);
                ReleaseParticle(ref _leafBlastRightParticle);
                ReleaseParticle(ref _fireFlyParticle);
            }
        }

        /// <summary>
        /// Taking the field by ref lets it be set to null, so a second Dispose, or the Dispose made
        /// after loading, skips instances already released.
        /// </summary>
        private void ReleaseParticle(ref ParticleSystem particle)
        {
            if (particle != null)
            {
                _commonParticleAssetProvider.ReleaseAssetInstance(particle.gameObject);
            }
            particle = null;
        }
    }
}
