/*
 * Drives the console host through scripted taps, typing and tab switches, then checks the printed
 * output for first-run behaviour: the onboarding screen, starting without an account, a second Run
 * of the same ConsoleApp instance acting as the next start, and a missing or zero-byte data file.
 * The last test skips the UI and checks due-date status directly against the session date that
 * MCalendar.Initialize sets.
 */
using System;
using System.IO;
using Pursuit.Core;
using Pursuit.Core.LocalDBSchema;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Jobs 1 and 15: first start, start without an account, the data file, the next start.</summary>
    public class StartTests
    {
        /// <summary>
        /// The settings JSON and the database file sit under the app's Home in .local/share, so
        /// tests that prepare or read those files build their paths from here.
        /// </summary>
        static string DataFolder(ConsoleApp app) => Path.Combine(app.Home, ".local", "share");

        [Fact]
        public void Fresh_start_shows_the_onboarding()
        {
            var output = new ConsoleApp().Run();
            var screen = ConsoleApp.LastScreen(output);
            Assert.StartsWith("UserOnboardingPage", screen);
            Assert.Contains("Button \"Start without an account\"", screen);
            Assert.Contains("Button \"Select data file\"", screen);
            // This checks the whole output, every screen printed along the way, not just the last
            // one.
            Assert.DoesNotContain("error", output);
        }

        [Fact]
        public void Start_without_an_account_seeds_the_data_file_and_shows_the_tabs_dated_today()
        {
            var output = new ConsoleApp().Run("tap Start without an account", "tap Start Pursuit!", "tab Compass",
                "tap New Area", "type TitleEntry Health", "tap Close", "tap New Desire", "tap Close"); // a closed page's Entry raises no Unfocused
            Assert.Contains("Welcome to Pursuit App", output);
            Assert.Contains("Tabs: [Agenda]", output);
            // The label is compared with MCalendar.Today's own formatting, so the test follows
            // whatever session date the core holds.
            Assert.Contains("DayDateLabel \"" + MCalendar.Today.ToStringUserFriendly() + "\"", output);
            Assert.Contains("Unnamed Area", ConsoleApp.LastScreen(output));
            Assert.DoesNotContain("error", output);
        }

        [Fact]
        public void Next_start_opens_the_data_file_without_onboarding_and_keeps_the_settings()
        {
            var app = new ConsoleApp();
            app.Run("tap Start without an account", "tap Start Pursuit!");

            // This second Run on the same instance is the next start: it finds the data file the
            // first Run created under Home and skips onboarding.
            var output = app.Run("tab Pursuits");
            Assert.DoesNotContain("UserOnboardingPage", output);
            Assert.Contains("Unnamed Folder", ConsoleApp.LastScreen(output));
            // The closing quote is left off, so only the yyyy-MM-dd prefix of the stored session
            // date must match.
            Assert.Contains("\"last_session_date\": \"" + DateTime.Today.ToString("yyyy-MM-dd"),
                File.ReadAllText(Path.Combine(DataFolder(app), "Plugin.Settings.json")));
        }

        [Fact]
        public void Select_data_file_without_a_file_says_so()
        {
            var app = new ConsoleApp();
            var screen = ConsoleApp.LastScreen(app.Run("tap Select data file"));
            Assert.StartsWith("UserOnboardingPage", screen);
            Assert.Contains("No data file could be opened at " + Path.Combine(DataFolder(app), "Pursuit_app_db.db"), screen);
        }

        [Fact]
        public void An_empty_data_file_is_set_up_when_opened()
        {
            var app = new ConsoleApp();
            Directory.CreateDirectory(DataFolder(app));
            // A zero-byte file counts as an existing data file, so onboarding is skipped and the
            // empty file must be set up without any alert.
            File.WriteAllBytes(Path.Combine(DataFolder(app), "Pursuit_app_db.db"), new byte[0]);

            var output = app.Run("tab Compass");
            Assert.DoesNotContain("UserOnboardingPage", output);
            Assert.StartsWith("Tabs:", ConsoleApp.LastScreen(output));
            Assert.DoesNotContain("alert", output);
        }

        // Issue 2's Core rule: the status a due date gives a card's plan item, relative to the session date.
        [Fact]
        public void Due_date_status_follows_the_session_date()
        {
            var monday = new DateTime(2031, 3, 3);
            MCalendar.Initialize(monday);
            var wob = new WorkObject(new LocalWob { Title = "Due date status", Type = WobType.Card, State = WobState.Available, Created = monday, Updated = monday });

            // One wob is reused, and its DueDateItem is read right after each SetDueDate call.
            WorkPlanItemStatus StatusFor(DateTime due)
            {
                wob.SetDueDate(due);
                return wob.DueDateItem.Status;
            }

            // With the session on a Monday, the day before is Overdue, the same day and the next
            // are Due, four days ahead is Upcoming and seven days ahead is Future.
            Assert.Equal(WorkPlanItemStatus.Overdue, StatusFor(monday.AddDays(-1)));
            Assert.Equal(WorkPlanItemStatus.Due, StatusFor(monday));
            Assert.Equal(WorkPlanItemStatus.Due, StatusFor(monday.AddDays(1)));
            Assert.Equal(WorkPlanItemStatus.Upcoming, StatusFor(monday.AddDays(4)));
            Assert.Equal(WorkPlanItemStatus.Future, StatusFor(monday.AddDays(7)));
            MCalendar.Initialize(DateTime.Today);
        }
    }
}
