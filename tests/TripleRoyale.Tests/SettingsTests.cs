/*
 * Checks settings and exit flows on the saga map for a returning player. The settings popup's
 * music, sound and haptic toggles drive the Master mixer volumes and the haptic preference, and
 * those choices must survive a restart. A second class checks that the back action opens an exit
 * popup and that the game is asked to quit only after its quit button is pressed.
 */
using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.Popup;
using TripleRoyale.Sagamap;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace TripleRoyale.Tests
{
    public class SettingsTests : MetaGameTest
    {
        /// <summary>The saga map's settings button, as the player taps it.</summary>
        private static SettingsPopup OpenSettings()
        {
            GameplayScene.Press(Object.FindObjectOfType<SagamapScreen>(), "settingsButton");
            return WaitFor<SettingsPopup>();
        }

        /// <summary>
        /// Toggles are private fields of the popup, cast to WELRERENToggle so their Value can be
        /// read.
        /// </summary>
        private static WELRERENToggle Toggle(SettingsPopup popup, string name) => (WELRERENToggle)GameplayScene.Field(popup, name);

        private static float Volume(string group)
        {
            // Reads the exposed parameter named after the group, such as Music/Volume, from the
            // Master mixer.
            Get<IAssetProvider>().LoadAsset<AudioMixer>("Master").GetFloat(group + "/Volume", out float volume);
            return volume;
        }

        [Fact]
        public void MusicSoundAndHapticsAreSwitchedOffInSettingsAndStayOffAfterARestart()
        {
            GameplayScene.StartReturning();
            var settings = OpenSettings();
            Assert.True(Toggle(settings, "musicToggle").Value);

            GameplayScene.Press(settings, "musicToggle");
            GameplayScene.Press(settings, "sfxToggle");
            GameplayScene.Press(settings, "hapticToggle");

            // Switching a group off sets its volume to -80; switching music back on later gives
            // -5.
            Assert.Equal(-80f, Volume("Music"));
            Assert.Equal(-80f, Volume("SFX"));
            Assert.False(Get<GameStateManager>().GetHapticPreference());

            // Restart waits until a saga map exists and its state machine has reached
            // SagamapInitialized before volumes are read again.
            GameplayScene.Restart(() => Object.FindObjectOfType<SagamapScreen>() is SagamapScreen saga
                && States.SagamapInitialized.Equals(GameplayScene.State(saga, "_stateMachine")));
            Assert.Equal(-80f, Volume("Music"));
            Assert.Equal(-80f, Volume("SFX"));
            settings = OpenSettings();
            Assert.False(Toggle(settings, "musicToggle").Value);
            Assert.False(Toggle(settings, "sfxToggle").Value);
            Assert.False(Toggle(settings, "hapticToggle").Value);

            GameplayScene.Press(settings, "musicToggle");
            Assert.Equal(-5f, Volume("Music"));
        }
    }

    public class ExitTests : MetaGameTest
    {
        [Fact]
        public void TheBackButtonOnTheSagaMapAsksBeforeQuittingAndQuitEndsTheGame()
        {
            GameplayScene.StartReturning();

            PSScreenManager.BackActionOnFocus();
            var exit = WaitFor<ExitPopup>();
            // Opening the popup alone must not quit.
            Assert.False(PlayerLoop.QuitRequested);

            GameplayScene.Press(exit, "quitButton");
            Assert.True(PlayerLoop.QuitRequested);
        }
    }
}
