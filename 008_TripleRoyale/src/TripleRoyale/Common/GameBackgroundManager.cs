/*
 * MonoBehaviour that shows the chapter background on a SpriteRenderer, using a shared
 * BackgroundImageAssetProvider that it reuses if one is bound, or otherwise creates and binds.
 * LoadBackground sets the opacity, resolves the chapter index and asks the provider for the
 * background sprite, and can also request the polaroid sprite, which the provider caches. The
 * chapter helpers step the index forward and reload. Dispose unbinds the shared provider.
 */
using System;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.UI;
using Managers;
using TripleRoyale.GameBoard;
using Utils.SpriteRendererUtils;
using Object = UnityEngine.Object;

namespace TripleRoyale.Common
{
    public class GameBackgroundManager : MonoBehaviour, IDisposable
    {
        [SerializeField] private SpriteRenderer background;
        [SerializeField] private ImageScreenScaleFitter imageScreenScaleFitter;

        private BackgroundImageAssetProvider _backgroundImageAssetProvider;

        private int _chapterIndex;
        private LevelManager _levelManager;

        public void Initialise()
        {
            // The provider's Initialise runs in both branches, so an instance that is already
            // bound gets a fresh loaded-asset dictionary.
            if (!DependencyProvider.TryGetInstanceAsSingle(out _backgroundImageAssetProvider))
                _backgroundImageAssetProvider = DependencyProvider.BindInstanceAsSingle(
                    new BackgroundImageAssetProvider()
                );

            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _backgroundImageAssetProvider.Initialise();
        }

        private void UpdateBackgroundOpacity()
        {
            // The opacity changes only while GameplayScreen is the top-most tweened screen; on any
            // other screen the current colour stays.
            if (PSScreenManager.GetTopMostTweenedScreen() is not GameplayScreen)
                return;

            var color = background.color;
            // Tint variant 0 gives alpha 0.6 and any other value gives 1. With the variant of 2
            // set by the provider, the alpha is 1.
            color.a = _backgroundImageAssetProvider.GetBGTintVarient() == 0 ? 0.6f : 1f;
            background.color = color;
        }

        public void LoadBackground(int overRideIndex,bool shouldLoadPolaroid, Action onComplete = null)
        {
            UpdateBackgroundOpacity();

            _chapterIndex = overRideIndex == -1
                ? _levelManager.GetCurrentGroupForNormalChallenge()
                : overRideIndex;
            LoadBackgroundHelper(_chapterIndex, shouldLoadPolaroid,onComplete);
        }

        private void LoadBackgroundHelper(int index,bool shouldLoadPolaroid, Action onComplete = null)
        {
            var assetName = _backgroundImageAssetProvider.GetBackgroundNameAssetName(index, false);
            LoadAsset(onComplete, assetName);

            if (shouldLoadPolaroid)
            {
                var polaroidAssetName =
                    _backgroundImageAssetProvider.GetBackgroundNameAssetName(index, true);
                _backgroundImageAssetProvider.LoadPolaroidBackground(polaroidAssetName);
            }
        }

        private void LoadAsset(Action onComplete, string assetName)
        {
            _backgroundImageAssetProvider.LoadAsset<Sprite>(
                assetName,
                sprite =>
                {
                    background.sprite = sprite;
                    // The scale fitter runs after the new sprite is assigned, so it fits to the
                    // new sprite's size; onComplete fires after the fitter coroutine has started,
                    // not after it finishes.
                    StartCoroutine(imageScreenScaleFitter.InitializeRoutine());
                    onComplete?.Invoke();
                }
            );
        }

        /// <summary>
        /// Current group plus one, for example 4 becomes 5, with no wrap against the total group
        /// count.
        /// </summary>
        public void LoadNextChapterBackground()
        {
            var chapterIndex = _levelManager.GetCurrentGroupForNormalChallenge();
            chapterIndex++;
            LoadBackground(chapterIndex,true,null);
        }

        public void ChangeBg()
        {
            _chapterIndex += 1;

            // Wraps past the last group back to 1, for example with 10 groups, 10 becomes 11 and
            // then 1; index 0 is not reached again by this wrap.
            if (_chapterIndex > _levelManager.GetTotalGroupsForNormalChallenge())
                _chapterIndex = 1;

            LoadBackground(_chapterIndex,true,null);
        }

        public void Dispose()
        {
            DependencyProvider.UnbindInstanceAsSingle<BackgroundImageAssetProvider>();
        }
    }
}
