/*
 * Checks the Agenda, Notes and Journal tabs in two ways. End-to-end scripts run through
 * ConsoleApp, split the output on the "----" separator and pick screens by counting back from the
 * last one. Direct tests load wobs into the shared AppCore.MemStore, then build Calendar, Timeline
 * and Journal Assortments and move them with ApplyDate and ApplyPeriodShift. Because MemStore and
 * MCalendar are shared between tests, each direct test uses its own day and first re-initializes
 * the calendar to today.
 */
using System;
using System.Linq;
using Pursuit.Core;
using Pursuit.Core.LocalDBSchema;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Jobs 4, 5, 6: the Agenda (Calendar), Notes (Timeline) and Journal tabs and the rules they rest on.</summary>
    public class TodayTabsTests
    {
        // A day of its own, far from today, so that other tests' wobs in the shared MemStore don't show in it.
        static readonly DateTime Day = new DateTime(2033, 3, 9);

        /// <summary>
        /// The wob gets ID 0 and equal Created and Updated times, and it is loaded into the shared
        /// MemStore so that Assortments built afterwards can pick it up.
        /// </summary>
        static WorkObject Wob(WobType type, string title, DateTime created)
        {
            var wob = new WorkObject(new LocalWob { ID = 0, Title = title, Type = type, State = WobState.Available, Created = created, Updated = created });
            AppCore.MemStore.LoadWob(wob);
            return wob;
        }

        /// <summary>
        /// Each item is flattened to "GroupHeading: Title" so that one array comparison checks both
        /// the grouping and the order.
        /// </summary>
        static string[] Items(Assortment assortment) =>
            assortment.Items.Select(i => i.GroupHeading + ": " + i.Title).ToArray();

        /// <summary>
        /// ISO yyyy-MM-dd is the form the "pick DatePicker" commands take.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd"), InTwoDays = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");

        // A new card through the UI, planned first, then its canvas typed (title from the first line).
        static string[] NewCard(string title, params string[] plan) =>
            new[] { "tap New Card" }.Concat(plan).Concat(new[] { "type CanvasEditor " + title, "tap Close" }).ToArray();

        /// <summary>
        /// Every UI script first taps through onboarding to get a fresh data file, then runs the
        /// given step arrays in order.
        /// </summary>
        static string[] Start(params string[][] steps) =>
            new[] { "tap Start without an account", "tap Start Pursuit!" }.Concat(steps.SelectMany(s => s)).ToArray();

        [Fact]
        public void Agenda_shows_the_day_due_dates_and_task_times_moves_a_day_opens_and_ticks_a_card()
        {
            var app = new ConsoleApp();
            var output = app.Run(Start(
                NewCard("Buy milk", "tap DueDateButton", "pick DatePicker " + Today, "tap Done"),
                NewCard("Call Bob", "tap AddTaskTimeButton", "pick DatePicker " + InTwoDays, "tap SetTimeButton", "pick TimePicker 09:30", "tap Done"),
                new[] { "show", "tap NextDayButton", "tap NextDayButton", "tap DayDatePickerButton", "pick DayDatePicker " + Today, "tap ✔", "select listAssortment 1" }));
            // The indices assume one screen per command after "show". Counting back, -7 is the
            // show, -6 and -5 are the two next-day taps, -3 is the picked date, -2 is the tick,
            // and the last screen is the opened card. -4 is not checked.
            var screens = output.Split("----\n");
            var today = screens[screens.Length - 7];
            Assert.Contains("Today, ", today);
            // On today's own date the go-to-today button is disabled.
            Assert.Contains("GoToTodayButton \"☉\" (disabled)", today);
            Assert.Contains("Item 1 \"✔ | 📝 | Buy milk | Today \"", today);
            Assert.DoesNotContain("Call Bob", today);
            Assert.Contains("Tomorrow, ", screens[screens.Length - 6]);
            Assert.DoesNotContain("Item 1", screens[screens.Length - 6]);
            var inTwoDays = screens[screens.Length - 5];
            Assert.Contains("Item 1 \"✔ | 📝 | Call Bob", inTwoDays);
            Assert.DoesNotContain("Buy milk", inTwoDays);
            Assert.Contains("Item 1 \"✔ | 📝 | Buy milk | Today \"", screens[screens.Length - 3]); // the date picker's jump
            Assert.Contains("Item 1 \"✔ | 📝 | Buy milk\"", screens[screens.Length - 2]); // ticked: done, no due text
            Assert.Contains("Editor CanvasEditor \"Buy milk", ConsoleApp.LastScreen(output));
            Assert.DoesNotContain("error", output);

            // A Run with no commands reopens the data file, and the ticked card still shows
            // without its due text.
            Assert.Contains("Item 1 \"✔ | 📝 | Buy milk\"", ConsoleApp.LastScreen(app.Run())); // the tick was saved
        }

        [Fact]
        public void Notes_shows_the_cards_created_that_day_moves_a_day_and_opens_a_card()
        {
            var app = new ConsoleApp();
            var output = app.Run(Start(NewCard("First note"), // the second typed first: its Editor completes as it loses the focus
                new[] { "tap New Card", "type CanvasEditor Second note", "tap DueDateButton", "pick DatePicker " + Today, "tap Cancel", "tap Close" },
                new[] { "tab Notes", "tap PreviousDayButton", "tap GoToTodayButton", "select listAssortment 2", "tap Close", "tap New Card", "type CanvasEditor Third note" }));
            var screens = output.Split("----\n");
            Assert.Contains("Group \"Created\"\n          Item 1 \"📝 | Second note\"\n          Item 2 \"📝 | First note\"", screens[screens.Length - 7]);
            Assert.Contains("Yesterday, ", screens[screens.Length - 6]);
            Assert.DoesNotContain("Item 1", screens[screens.Length - 6]);
            Assert.Contains("Editor CanvasEditor \"First note", screens[screens.Length - 4]);
            Assert.DoesNotContain("error", output);

            Assert.Contains("Item 1 \"📝 | Third note\"", ConsoleApp.LastScreen(app.Run("tab Notes"))); // the card open at quit was closed and saved
        }

        [Fact]
        public void Journal_cycles_an_item_effectiveness_per_day_and_saves_it()
        {
            var app = new ConsoleApp();
            var output = app.Run(Start(new[] { "tab Journal", "tap ❔", "tap 👍", "tap ✌", "tap 👎", "tap ❔", "tap PreviousDayButton", "select ListView 1" }));
            // For each screen the first line holding the area is taken, trimmed and split on
            // spaces. In "Item 1 \"👍 | ☸ | Unnamed Area\"" token 2 is "\"👍", and trimming the
            // quote gives 👍.
            var effects = output.Split("----\n").Select(s => s.Split('\n').FirstOrDefault(l => l.Contains("| Unnamed Area\""))).Where(l => l != null)
                .Select(l => l.Trim().Split(' ')[2].Trim('"')).ToArray();
            // The tab shows ❔, four taps cycle it through 👍, ✌ and 👎 back to ❔, a fifth tap gives
            // 👍, and the previous day shows ❔ because it has no entry.
            Assert.Equal(new[] { "❔", "👍", "✌", "👎", "❔", "👍", "❔" }, effects);
            Assert.Contains("Editor CanvasEditor \"Unnamed Area", ConsoleApp.LastScreen(output));
            Assert.DoesNotContain("error", output);

            // The last value set for today, 👍, survives a restart.
            Assert.Contains("Item 1 \"👍 | ☸ | Unnamed Area\"", ConsoleApp.LastScreen(app.Run("tab Journal")));
        }

        [Fact]
        public void Calendar_day_holds_its_due_dates_and_task_times_grouped()
        {
            MCalendar.Initialize(DateTime.Today);
            var due = Wob(WobType.Card, "Calendar due", Day);
            due.SetDueDate(Day);
            var task = Wob(WobType.Card, "Calendar task", Day);
            // Task times are given in minutes from midnight, so 9 * 60 = 540 starts at 9:00 and
            // lasts 60 minutes.
            task.AddTaskTime(Day, 9 * 60, 60);
            var midnight = Wob(WobType.Card, "Calendar midnight", Day);
            midnight.AddTaskTime(Day, 1440, 30); // the last hour row, not out of range
            Wob(WobType.Card, "Calendar start only", Day).AddTaskTime(Day, 10 * 60); // no duration given
            Wob(WobType.Card, "Calendar next day", Day).SetDueDate(Day.AddDays(1));

            var calendar = new Assortment(AssortmentType.Calendar, null, false);
            calendar.ApplyDate(Day);
            // The Due group comes first, then the tasks by start time: 9:00, then 10:00, then the
            // 1440-minute start.
            Assert.Equal(new[] { "Due: Calendar due", "Tasks: Calendar task", "Tasks: Calendar start only", "Tasks: Calendar midnight" }, Items(calendar));
            // The test expects the 1440-minute start to be placed in row 2 + 23.
            Assert.Contains(calendar.CalendarLayout.Rows[2 + 23].Columns[0].PlannedItems, p => p.NodeItem.Wob == midnight);

            // Shifting by one day shows only the card due the next day, and the previous day's
            // task times drop out.
            calendar.ApplyPeriodShift(1);
            Assert.Equal(new[] { "Due: Calendar next day" }, Items(calendar));
        }

        [Fact]
        public void Timeline_day_holds_the_cards_created_or_edited_that_day()
        {
            MCalendar.Initialize(DateTime.Today);
            var day = Day.AddDays(10); // not the calendar test's day
            Wob(WobType.Card, "Timeline created", day.AddHours(10));
            // This card was created three days before the day and updated on it, so it should
            // count as edited on that day.
            var edited = new WorkObject(new LocalWob { Title = "Timeline edited", Type = WobType.Card, State = WobState.Available, Created = day.AddDays(-3), Updated = day.AddHours(11) });
            AppCore.MemStore.LoadWob(edited);

            var timeline = new Assortment(AssortmentType.Timeline, null, true);
            timeline.ApplyDate(day);
            Assert.Equal(new[] { "Created: Timeline created", "Edited: Timeline edited" }, Items(timeline));
            // Three days back is the edited card's creation day, so it shows there under Created
            // and the other card is absent.
            timeline.ApplyPeriodShift(-3);
            Assert.Equal(new[] { "Created: Timeline edited" }, Items(timeline));
        }

        [Fact]
        public void Journal_holds_one_day_from_its_creation_and_keeps_the_day_entry()
        {
            MCalendar.Initialize(DateTime.Today);
            var journal = new Assortment(AssortmentType.Journal, "TodayTabsTests", true);
            // A new Journal assortment spans a single day, starting and ending on MCalendar.Today.
            Assert.Equal((MCalendar.Today, MCalendar.Today), (journal.UserPeriodStartDate, journal.UserPeriodEndDate));

            var area = Wob(WobType.Area, "Journal area", Day);
            Assert.Null(area.SetJournalEntry(Day, JournalItemEffectiveness.NoEntry)); // no entry yet: nothing to clear
            area.SetJournalEntry(Day, JournalItemEffectiveness.Proud);

            journal.ApplyDate(Day);
            var item = journal.Items.Single(i => i.Wob == area);
            Assert.Equal(JournalItemEffectiveness.Proud, item.JournalItemEffectiveness);
            journal.ApplyPeriodShift(1);
            // The entry belongs to its day only: on the next day the same area reads NoEntry.
            Assert.Equal(JournalItemEffectiveness.NoEntry, journal.Items.Single(i => i.Wob == area).JournalItemEffectiveness);
        }
    }
}
