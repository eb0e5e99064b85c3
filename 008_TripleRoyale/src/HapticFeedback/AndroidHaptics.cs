/*
 * Drives the Android vibrator through JNI. The UnityPlayer class, the current activity and the
 * vibrator service are looked up once, when the type is first used. On SDK levels below 26 only
 * the duration is used. From 26 on, a one-shot VibrationEffect carries both duration and
 * amplitude. Whenever the effect class, the effect or the vibrator is null, it falls back to a
 * plain duration vibration.
 */
using UnityEngine;

namespace HapticFeedback
{
    public static class AndroidHaptics
    {
        /// <summary>
        /// android.os.VibrationEffect first exists at API 26, so older devices cannot take an
        /// amplitude.
        /// </summary>
        const int ANDROID_API_FOR_VIBRATION_EFFECT_SUPPORT = 26;
        
        private static AndroidJavaClass _unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        private static AndroidJavaObject _currentActivity = _unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        private static AndroidJavaObject _androidVibrator = _currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
        private static AndroidJavaClass _vibrationEffectClass;
        
        public static void TriggerHapticEffect(HapticEffect effect)
        {
            if (PSUtil.AndroidSDKVersion() < ANDROID_API_FOR_VIBRATION_EFFECT_SUPPORT)
            {
                // The duration enum's numeric value is passed as milliseconds, and the amplitude
                // is ignored on this path.
                AndroidVibrate((int)effect.Duration);
                return;
            }

            UpdateVibrationEffect();
            
            if (_vibrationEffectClass != null)
            {
                // createOneShot takes the duration in milliseconds as a long and the amplitude as
                // an int, hence the two casts.
                AndroidJavaObject vibrationEffectObject = _vibrationEffectClass
                    .CallStatic<AndroidJavaObject>(
                        "createOneShot",
                        (long)effect.Duration,
                        (int)effect.Amplitude);

                if (vibrationEffectObject != null && _androidVibrator != null)
                {
                    _androidVibrator.Call("vibrate", vibrationEffectObject);
                    return;
                }
                
                AndroidVibrate((int)effect.Duration);
            }
            else
            {
                AndroidVibrate((int)effect.Duration);
            }
        }
        
        private static void AndroidVibrate(long milliseconds)
        {
            if (_androidVibrator != null)
            {
                _androidVibrator.Call("vibrate", milliseconds);
            }
        }
        
        /// <summary>
        /// Looks up the Java class once and caches it for later calls.
        /// </summary>
        private static void UpdateVibrationEffect()
        {
            if (_vibrationEffectClass == null)
            {
                _vibrationEffectClass = new AndroidJavaClass("android.os.VibrationEffect");
            }
        }
    }
}
