using System;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;

namespace Utils.GitCommand
{
    /// <summary>
    /// Runs git in the project folder (the current directory, which the editor tools' relative
    /// "Assets/..." paths are based on) and returns what it printed, so paths in the output match
    /// those paths, e.g. "modified:   Assets/LocalConfigurations/...".
    /// </summary>
    public static class GitCommandExecutor
    {
        private const string GIT_EXECUTABLE = "git";

        /// <summary>
        /// args is the git command line without "git", e.g. " status". Waits for git to finish
        /// and returns its standard output; if git cannot be started, an empty string is returned
        /// and the error logged. A non-zero exit is logged with git's error output, and whatever
        /// git printed is still returned.
        /// </summary>
        public static string RunGitCommand(string args)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = GIT_EXECUTABLE,
                Arguments = args.Trim(),
                WorkingDirectory = Directory.GetCurrentDirectory(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        Debug.LogError($"[GitCommandExecutor] Could not start git {args}");
                        return string.Empty;
                    }

                    // Error output is read alongside standard output, so a full pipe on either
                    // cannot block git.
                    var errorTask = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    var error = errorTask.Result;

                    if (process.ExitCode != 0)
                    {
                        Debug.LogError($"[GitCommandExecutor] git {args.Trim()} exited with {process.ExitCode}: {error}");
                    }

                    return output;
                }
            }
            catch (Exception exception)
            {
                Debug.LogError($"[GitCommandExecutor] Could not run git {args.Trim()}: {exception.Message}");
                return string.Empty;
            }
        }
    }
}
