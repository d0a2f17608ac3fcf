/*
 * Runs part.dll with PATH led by a temporary folder holding a shell script named AiryRemocon that
 * exits 0, then 3, and checks that the launcher prints OK or NG for that exit code and itself
 * exits 0 each time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AiryRemocon.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void PrintsOkOrNgByExitCodeAndAlwaysReturnsZero()
        {
            var bin = Directory.CreateTempSubdirectory("airy-bin").FullName;
            var script = Path.Combine(bin, "AiryRemocon");
            foreach (var (code, word) in new[] { (0, "OK"), (3, "NG") })
            {
                File.WriteAllText(script, "#!/bin/sh\nexit " + code + "\n");
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                // DOTNET_HOST_PATH names the dotnet host running the tests when set; otherwise
                // dotnet is found through PATH.
                var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    Path.Combine(AppContext.BaseDirectory, "part.dll")) { RedirectStandardOutput = true };
                psi.Environment["PATH"] = bin + ":" + psi.Environment["PATH"];
                using var launcher = Process.Start(psi);
                var printed = launcher.StandardOutput.ReadToEnd();
                launcher.WaitForExit();
                Assert.Equal(word, printed.Trim());
                Assert.Equal(0, launcher.ExitCode);
            }
        }
    }
}
