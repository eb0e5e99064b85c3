/*
 * Shows the current daily challenge level's sticker during gameplay and animates its reveal. Start
 * gives the image its own material copy with the configured colours. Initialize creates a private
 * asset provider, loads the sprite named after the current group and level, and sets the effect to
 * 0. PlayStickerAnimation ramps the effect up while a scale pulse plays, and Dispose releases the
 * provider.
 */
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.DailyChallenge.Utilities;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class StickerGameplayController : MonoBehaviour
    {
        private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int MiddleOutlineColor = Shader.PropertyToID("_Color");
        private static readonly int SilhouetteColor = Shader.PropertyToID("_SilhouetteColor");
        private static readonly int EffectSlider = Shader.PropertyToID("_EffectSlider");
        
        /// <summary>
        /// For example, group 2 and level 5 give "sp_DC_W2Sticker5".
        /// </summary>
        private const string STICKER_NAME = "sp_DC_W{0}Sticker{1}";
        
        private DailyChallengeAssetProvider _dailyChallengeAssetProvider;
        private LevelManager _levelManager;
        
        [SerializeField] private WELRERENImage stickerImage;
        [SerializeField] private Color32 outlineColor;
        [SerializeField] private Color32 middleOutlineColor;
        [SerializeField] private Color32 silhouetteColor;

        private void Start()
        {
            // A per-image copy keeps these colours and later effect values off the shared
            // material.
            stickerImage.material = new Material(stickerImage.material);
            stickerImage.material.SetColor(OutlineColor, outlineColor);
            stickerImage.material.SetColor(MiddleOutlineColor, middleOutlineColor);
            stickerImage.material.SetColor(SilhouetteColor, silhouetteColor);
        }

        public async void Initialize()
        {
            _dailyChallengeAssetProvider = new DailyChallengeAssetProvider();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _dailyChallengeAssetProvider.Initialize();
            // The sprite is assigned only after the asynchronous load returns.
            Sprite sprite = await _dailyChallengeAssetProvider.GetStickerSprite(string.Format(STICKER_NAME,
                _levelManager.GetCurrentGroup(), _levelManager.GetCurrentLevel()));
            stickerImage.sprite = sprite;
            ChangeDCStickerEffect(0);
        }

        public void ChangeDCStickerEffect(float value)
        {
            stickerImage.material.SetFloat(EffectSlider, value);
        }

        /// <summary>
        /// The coroutine and the sequence run together. The effect ramp ends at 0.5 s. The pulse
        /// starts at 1.5 s, scales to 1.2 over 0.4 s and back to 1 over 0.4 s, ending at 2.3 s.
        /// </summary>
        public void PlayStickerAnimation()
        {
            StartCoroutine(RevealSticker());
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(1.5f);
            seq.Append(stickerImage.transform.DOScale(1.2f, 0.4f).SetEase(Ease.OutSine));
            seq.Append(stickerImage.transform.DOScale(1f, 0.4f).SetEase(Ease.InSine));
            seq.Play();
        }

        /// <summary>
        /// Lerps the effect from 0.2 to 1 over 0.5 s, one step per frame. For example, 0.25 s
        /// elapsed gives 0.6.
        /// </summary>
        private IEnumerator RevealSticker()
        {
            float timeElapsed = 0f;
            float lerpDuration = 0.5f;
            float targetValue = 1f;
            float startValue = 0.2f;
            while (timeElapsed < lerpDuration)
            {
                float value = Mathf.Lerp(startValue, targetValue, timeElapsed / lerpDuration);
                ChangeDCStickerEffect(value);
                timeElapsed += Time.deltaTime;
                yield return null;
            }
        }
        
        public void Dispose()
        {
            // The null-conditional covers a Dispose call before Initialize has created the
            // provider.
            _dailyChallengeAssetProvider?.Dispose();
        }
    }
}
