using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup;
using TripleRoyale.Sagamap;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace TripleRoyale.Tests
{
    public class SettingsTests : MetaGameTest
    {
        private static SettingsPopup OpenSettings()
        {
            BuiltPrefab<SettingsPopup>("Settings_popup");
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

    public class ExitTests : MetaGameTest
    {
        [Fact]
        public void TheBackButtonOnTheSagaMapAsksBeforeQuittingAndQuitEndsTheGame()
        {
            StartGame();
            BuiltPrefab<ExitPopup>("ExitPopup");
            StartScreens(Prefab<SagamapScreen>("SagamapScreen"));

            PSScreenManager.BackActionOnFocus();
            var exit = WaitFor<ExitPopup>();
            Assert.False(PlayerLoop.QuitRequested);

            exit.OnClickQuit();
            Assert.True(PlayerLoop.QuitRequested);
        }
    }
}
