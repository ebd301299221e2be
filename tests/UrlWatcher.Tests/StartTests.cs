/*
 * Runs the built UrlWatcher.exe under mono from stubs/ and passes only if it exits by itself
 * within 60 seconds, silent on standard error, with code 0.
 */
using System.Diagnostics;
using Xunit;

namespace UrlWatcher.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ends_without_a_window_when_the_licence_program_refuses()
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "../src/bin/Debug/net48/UrlWatcher.exe");
            psi.WorkingDirectory = Window.Stubs;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                bool ended = p.WaitForExit(60000);
                // A process still running is killed so it can't outlive the test, and the assert
                // below then fails.
                if (!ended) { p.Kill(); }
                Assert.True(ended, "the window opened");
                Assert.Equal("", p.StandardError.ReadToEnd());
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
