using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup;
using TripleRoyale.Sagamap;
using UnityEngine;
using UnityEngine.Audio;
using WELREREN;
using Xunit;

namespace TripleRoyale.Tests
{
    public class SettingsTests : MetaGameTest
    {
        /// <summary>The settings popup's prefab: its animations, buttons, texts and the three toggles.</summary>
        private static void BuildSettingsPopup()
        {
            var popup = Prefab<SettingsPopup>("Settings_popup");
            Wire(popup, "popupIn", Sequencer(popup, "in"));
            Wire(popup, "popupOut", Sequencer(popup, "out"));
            Wire(popup, "closeButton", Child<WELRERENButton>(popup, "close"));
            Wire(popup, "popupBackground", Child<RectTransform>(popup, "background"));
            foreach (string button in new[] { "tutorialButton", "facebookButton", "button1GamePlayScreen", "button2GamePlayScreen" })
            {
                Wire(popup, button, ImageTextButton(popup, button));
            }
            foreach (string holder in new[] { "howToPlayButtonHolder", "gamePlayScreenButtonHolder", "progressionScreenButtonHolder", "loggedInVisual", "notLoggedInVisual" })
            {
                Wire(popup, holder, Child<RectTransform>(popup, holder).gameObject);
            }
            foreach (string text in new[] { "versionText", "trackingIDText", "logInStatusText" })
            {
                Wire(popup, text, Child<WELRERENText>(popup, text));
            }
            foreach (string toggle in new[] { "sfxToggle", "musicToggle", "hapticToggle" })
            {
                var component = Child<WELRERENToggle>(popup, toggle);
                Wire(component, "background", Child<WELRERENImage>(component));
                Wire(component, "toggleObject", Child<RectTransform>(component, "knob").gameObject);
                Wire(popup, toggle, component);
            }
        }

        private static SettingsPopup OpenSettings()
        {
            BuildSettingsPopup();
            StartScreens(Prefab<SagamapScreen>("SagamapScreen"));
            PSScreenManager.ShowPopup<SettingsPopup>(SettingsMode.Sagamap);
            return WaitFor<SettingsPopup>();
        }

        private static WELRERENToggle Toggle(SettingsPopup popup, string name)
        {
            foreach (var toggle in popup.GetComponentsInChildren<WELRERENToggle>())
            {
                if (toggle.name == name) return toggle;
            }
            return null;
        }

        private static float Volume(string group)
        {
            Get<IAssetProvider>().LoadAsset<AudioMixer>("Master").GetFloat(group + "/Volume", out float volume);
            return volume;
        }

        [Fact]
        public void MusicSoundAndHapticsAreSwitchedOffInSettingsAndStayOffAfterARestart()
        {
            StartGame();
            var settings = OpenSettings();
            Assert.True(Toggle(settings, "musicToggle").Value);

            Toggle(settings, "musicToggle").OnToggle();
            Toggle(settings, "sfxToggle").OnToggle();
            Toggle(settings, "hapticToggle").OnToggle();

            Assert.Equal(-80f, Volume("Music"));
            Assert.Equal(-80f, Volume("SFX"));
            Assert.False(Get<GameStateManager>().GetHapticPreference());
            HapticFeedback.HapticFeedbackService.TriggerHapticFeedback(HapticFeedback.HapticType.Match);

            Restart();
            Assert.Equal(-80f, Volume("Music"));
            Assert.Equal(-80f, Volume("SFX"));
            settings = OpenSettings();
            Assert.False(Toggle(settings, "musicToggle").Value);
            Assert.False(Toggle(settings, "sfxToggle").Value);
            Assert.False(Toggle(settings, "hapticToggle").Value);

            Toggle(settings, "musicToggle").OnToggle();
            Assert.Equal(-5f, Volume("Music"));
        }
    }
}
