using System;
using System.Diagnostics;
using System.IO;
using Pursuit.Core;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pursuit.Tests
{
    /// <summary>Runs the program from its own Main on the console host, as a user would, in an install of its own.</summary>
    public class ConsoleApp
    {
        /// <summary>
        /// Each instance is one install: its Run calls share this folder, so a later Run starts on
        /// the data and settings that an earlier one left.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "pursuit-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>The tests' expected dates and labels come from the program's own calendar, set to the day the program runs on.</summary>
        public ConsoleApp() => MCalendar.Initialize(DateTime.Today);

        /// <summary>Starts the program, types the commands (then quit) and returns all it printed.</summary>
        public string Run(params string[] commands)
        {
            // Run may be called more than once on the same Home, and CreateDirectory does nothing
            // if the folder already exists.
            Directory.CreateDirectory(Home);
            var start = new ProcessStartInfo("dotnet", "exec \"" + Path.Combine(AppContext.BaseDirectory, "Pursuit.macOS.dll") + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            start.Environment["HOME"] = Home;
            // With XDG_DATA_HOME removed, the program's data goes under Home/.local/share, which
            // is where the tests look for it.
            start.Environment.Remove("XDG_DATA_HOME");
            using var process = Process.Start(start);
            // Both streams are read from before any command is written, so a full pipe can't stall
            // the program while the commands are still being sent.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("quit");
            // Closing input after quit means the program sees the end of its input even if quit is
            // not taken.
            process.StandardInput.Close();
            // Two minutes at most, so a hung program fails the test instead of blocking the run.
            Assert.True(process.WaitForExit(120000), "the program did not quit");
            return output.Result + error.Result;
        }

        /// <summary>The last screen the program printed before it quit.</summary>
        public static string LastScreen(string output)
        {
            var screens = output.Split("----\n");
            // With no separator printed, the whole output counts as the one screen.
            return screens.Length > 1 ? screens[screens.Length - 1] : output;
        }
    }

    /// <summary>In-process: a data file of its own, set up and seeded as "start without an account" does, and loaded.</summary>
    public static class SeededDataFile
    {
        class NoScreen : IUIManager { public void OnSessionEvent(SessionEvent sessionEvent) { } }

        public static void Load()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pursuit-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The database file has to exist before OpenDataFile is called on it.
            new SQLiteConnection(Path.Combine(folder, "test.db")).Close();
            var device = new Pursuit.macOS.DeviceAdapter();
            device.OpenDataFile(folder, "test.db");
            AppCore.Initialize(DateTime.Today, device, new NoScreen(), null);
            AppCore.DeviceStore.InitializeNewDataStore();
            AppCore.DeviceStore.SeedNewDataStore();
            AppCore.LoadDataFile();
        }
    }
}
