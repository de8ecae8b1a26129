using System.IO;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Job 13: the Diagnostics tab shows the log, copies it and erases it.</summary>
    public class DiagnosticsTests
    {
        [Fact]
        public void Diagnostics_shows_the_log_copies_it_and_after_erasing_says_it_is_empty()
        {
            var app = new ConsoleApp();
            var folder = Path.Combine(app.Home, ".local", "share");
            Directory.CreateDirectory(folder);
            // debug logging on, as Settings.DebugLoggingOn reads it, and a data file to start with
            File.WriteAllText(Path.Combine(folder, "Plugin.Settings.json"), "{ \"debug_logging_on\": \"True\" }");
            File.WriteAllBytes(Path.Combine(folder, "Pursuit_app_db.db"), new byte[0]);

            // First run: the log names the data folder and holds the start message.
            var output = app.Run("tab Diagnostics");
            var screen = ConsoleApp.LastScreen(output);
            Assert.Contains(folder, screen);
            Assert.Contains("Starting application", screen);

            // Second run on the same Home. Going to Help and back makes Diagnostics print again,
            // so the last screen shows the log after it was erased.
            output = app.Run("tab Diagnostics", "tap Copy Log", "tap Erase Log", "tab Help", "tab Diagnostics");
            Assert.Contains("Log contents copied to clipboard.", output);
            Assert.Contains("Log is empty", ConsoleApp.LastScreen(output));
        }
    }
}
