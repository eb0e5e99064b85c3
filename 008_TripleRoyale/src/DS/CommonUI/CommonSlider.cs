/*
 * Wraps a UI Slider with a progress label and a fill image. CurrentMaxSlider clamps values to the
 * slider's maximum, keeps a "current/max" label in step, and can animate the value with DOTween.
 * Every value change, whether set directly or by a tween step, goes through SetProgress, so the
 * label follows the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using WELREREN;
using System.Threading.Tasks;
using DG.Tweening;

namespace DS.CommonUI {
    public class CommonSlider : MonoBehaviour {
        /// <summary>
        /// TransitionTo uses this when it is called without a positive duration;
        /// SetSliderTransitionDuration changes it.
        /// </summary>
        [SerializeField] protected float sliderTransitionDuration;
        [SerializeField] protected Slider slider;
        [SerializeField] protected WELRERENText progressText;
        [SerializeField] protected WELRERENImage fillImage;

        public float CurrentProgress => slider.value;

        public float MaxProgress => slider.maxValue;

        public virtual void SetProgress(float value) => slider.value = value;

        public void SetSliderTransitionDuration(float duration) => sliderTransitionDuration = duration;
    }

    public class CurrentMaxSlider : CommonSlider {
        /// <summary>
        /// maxValue is set before clamping, so the clamp uses the new range: Setup(7, 5) gives
        /// value 5 and label "5/5".
        /// </summary>
        public void Setup(int currentValue, int maxValue) {
            slider.maxValue = maxValue;
            var newValue = Mathf.Clamp(currentValue, 0, (int)slider.maxValue);
            slider.value = newValue;
            UpdateProgressText(newValue);
        }

        public override void SetProgress(float currentValue) {
            var newValue = Mathf.Clamp(currentValue, 0, slider.maxValue);
            slider.value = newValue;
            UpdateProgressText(newValue);
        }

        /// <summary>
        /// Both numbers are cast to int, which truncates: 3.7 of 10 reads "3/10".
        /// </summary>
        private void UpdateProgressText(float currentValue) =>
            progressText.SetText($"{(int)currentValue}/{(int)slider.maxValue}");

        public void HideProgressText() => progressText.gameObject.SetActive(false);

        public void ShowProgressText() => progressText.gameObject.SetActive(true);

        public void SetProgressText(string value) => progressText.SetText(value);

        public void SetFillColour(Color color) => fillImage.color = color;

        /// <summary>
        /// A positive duration is stored and stays in force for later calls. The tween takes the
        /// live slider value as its start and sends each step through SetProgress.
        /// </summary>
        public async Task TransitionTo(float currentValue, float duration = 0) {
            if (duration > 0) SetSliderTransitionDuration(duration);

            await DOTween.To(() => slider.value, SetProgress, currentValue, sliderTransitionDuration)
                .AsyncWaitForCompletion();
        }

        /// <summary>
        /// The slider counts as filled within 0.05 of maxValue on either side, so 9.96 of 10 counts
        /// as filled.
        /// </summary>
        public bool IsSliderFilled() => Mathf.Abs(slider.value - slider.maxValue) < 0.05f;
    }
}
