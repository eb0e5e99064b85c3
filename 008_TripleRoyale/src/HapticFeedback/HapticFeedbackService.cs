/*
 * Plays haptic feedback for game events through a static entry point backed by a lazily created
 * instance. On creation, the instance registers for SignalHaptic on the signal bus and reads the
 * stored haptic preference from GameStateManager. After that, each signal overwrites the enabled
 * flag. TriggerHapticFeedback acts only on Android while haptics are enabled. It maps Match and
 * Shuffle to fixed amplitude and duration pairs, which are handed to AndroidHaptics.
 */
using Signals;
using SignalBus;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace HapticFeedback
{
    public class HapticFeedbackService
    {
        private static HapticFeedbackService _instance;

        /// <summary>
        /// Registers the handler and loads the saved preference only on first creation, so the flag
        /// reflects storage until a SignalHaptic arrives.
        /// </summary>
        private static HapticFeedbackService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HapticFeedbackService();

                    var signalBus =
                        DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
                    signalBus.Register<SignalHaptic>(_instance.HapticStateChangedHandler);

                    _instance.InitialiseHaptics();
                }

                return _instance;
            }
        }

        private bool _enabled;

        /// <summary>
        /// When collected, the instance removes its handler from the bus if a bus is still
        /// provided.
        /// </summary>
        ~HapticFeedbackService()
        {
            var signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            if (signalBus == null)
                return;

            signalBus.Unregister<SignalHaptic>(HapticStateChangedHandler);
        }

        public static void TriggerHapticFeedback(HapticType hapticType)
        {
            // Instance is read before the platform check, so the service is created and registered
            // even on other platforms; the switch below can use _instance directly because of
            // this.
            if (!Instance._enabled || Application.platform != RuntimePlatform.Android)
                return;

            switch (hapticType)
            {
                case HapticType.Match:
                    _instance.TriggerMatchHapticFeedback();
                    break;
                case HapticType.Shuffle:
                    _instance.TriggerShuffleHapticFeedback();
                    break;

                default:
                    Debug.LogError($"undefined haptic type {hapticType}");
                    break;
            }
        }

        private void TriggerMatchHapticFeedback()
        {
            // Match uses medium strength for a light duration; Shuffle below uses a heavier,
            // longer pulse.
            HapticEffect hapticEffect = new HapticEffect (HapticAmplitude.MEDIUM, HapticDuration.LIGHT);

            TriggerHapticEffect(hapticEffect);
        }
        
        private void TriggerShuffleHapticFeedback()
        {
            HapticEffect hapticEffect = new HapticEffect (HapticAmplitude.HEAVY, HapticDuration.MEDIUM);

            TriggerHapticEffect(hapticEffect);
        }
        
        private void TriggerHapticEffect(HapticEffect effect)
        {
            AndroidHaptics.TriggerHapticEffect(effect);
        }

        private void HapticStateChangedHandler(SignalHaptic obj)
        {
            _enabled = obj.Enabled;
        }

        private void InitialiseHaptics()
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _enabled = gameStateManager.GetHapticPreference();
        }
    }
}
