/*
 * Switches the outro banner between its win and lose looks: scale, gradient, leaves, header image,
 * lose text and header particles. For a bonus level that ended by timer, the lose text is replaced
 * with "OUT OF TIME".
 */
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    public class LevelOutroBannerViewHandler : MonoBehaviour
    {
        private const string OUT_OF_TIME = "OUT OF TIME";
        [SerializeField] private Transform banner;
        [SerializeField] private GameObject leaves;
        [SerializeField] private ParticleSystem headerParticle;
        [SerializeField] private Gradient2 bannerGradient;
        [SerializeField] private UnityEngine.Gradient bannerGradientWin;
        [SerializeField] private UnityEngine.Gradient bannerGradientLoose;
        [SerializeField] private GameObject winHeaderImage;
        [SerializeField] private GameObject loseText;

        
        public void UpdateBanner(bool levelWon, GameOverMode gameOverMode, GameplayModes gameplayModes)
        {
            // The banner is drawn at 80% size on a loss; z scale is set to 0 in both cases.
            var scale = levelWon ? 1.0f : 0.8f;
            banner.localScale = new Vector3(scale, scale, 0.0f);
            bannerGradient.EffectGradient = levelWon ? bannerGradientWin : bannerGradientLoose;
            leaves.transform.gameObject.SetActive(levelWon);
            winHeaderImage.gameObject.SetActive(levelWon);
            loseText.gameObject.SetActive(!levelWon);
            headerParticle.gameObject.SetActive(levelWon);
            // On a win, Stop then Play restarts the particle effect from its beginning even if it
            // was already playing. On a loss it is only stopped.
            if (levelWon)
            {
                headerParticle.Stop();
                headerParticle.Play();
            }
            else
            {
                headerParticle.Stop();
            }

            // Other modes and game-over reasons leave the lose text as it was authored.
            if (gameplayModes == GameplayModes.BonusLevel && gameOverMode == GameOverMode.TimerOver)
            {
                loseText.GetComponent<WELREREN.WELRERENText>().text = OUT_OF_TIME;
            }
        }

        /// <summary>
        /// Toggles only the particle GameObject, without starting or stopping emission.
        /// </summary>
        public void HeaderParticleSetActive(bool isActive)
        {
            headerParticle.gameObject.SetActive(isActive);
        }
    }
}
