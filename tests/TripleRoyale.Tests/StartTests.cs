using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// Starts the game as host/ does, each start in its own process, so the second start finds only
    /// what the first one saved.
    /// </summary>
    public class StartTests : IDisposable
    {
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "tr-start-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_saveFolder)) Directory.Delete(_saveFolder, true);
        }

        /// <summary>
        /// A start in its own process, as host/ runs it at ten times speed for the given seconds,
        /// saving into the given folder; gives the game's log.
        /// </summary>
        internal static string StartGame(string saveFolder, float seconds)
        {
            string host = typeof(Host.Program).Assembly.Location;
            var start = new ProcessStartInfo("dotnet", $"\"{host}\" {seconds.ToString(CultureInfo.InvariantCulture)}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["TRIPLEROYALE_SAVE_DIR"] = saveFolder;
            start.Environment["TRIPLEROYALE_SPEED"] = "10";
            using Process process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            string log = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the game did not stop");
            Assert.Equal(0, process.ExitCode);
            return log + error.Result;
        }

        /// <summary>The player blob ("PLAY") of the game's save file, as the game wrote it.</summary>
        private JObject SavedPlayer()
        {
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(_saveFolder, "gameInfo.dat")));
            string blob = (string)saved["scriptsData"]["Game"]["PLAY"];
            return JObject.Parse(PSUtil.UnescapeJsonString(blob));
        }

        [Fact]
        public void ANewPlayerReachesTheFirstScreenAndTheNextStartReadsItBack()
        {
            string first = StartGame(_saveFolder, 40f);

            Assert.Contains("Read complete", first);
            Assert.Contains("Preload assets complete", first);
            Assert.DoesNotContain("[Exception]", first);
            Assert.DoesNotContain("No Location found", first);
            foreach (string file in new[] { "gameInfo.dat", "expinfo.dat", "track.dat" })
            {
                Assert.True(File.Exists(Path.Combine(_saveFolder, file)), file + " was not saved");
            }
            // A new player is sent into level 1: its view is tracked with its twelve tiles placed.
            Assert.Matches(@":puzzle:1_1:[^:]*:view:not_cleared:home:12:", File.ReadAllText(Path.Combine(_saveFolder, "track.dat")));
            JObject player = SavedPlayer();
            string name = (string)player["g"]["nm"];
            Assert.False(string.IsNullOrEmpty(name));
            Assert.Equal(1, (int)player["g"]["sfd"]);

            string second = StartGame(_saveFolder, 40f);

            Assert.Contains("Read complete", second);
            player = SavedPlayer();
            Assert.Equal(name, (string)player["g"]["nm"]);
            Assert.Equal(2, (int)player["g"]["sfd"]);
        }
    }
}
