/*
 * Checks the Planner, Pursuits, Compass and Review tabs in two ways. Four tests drive the program
 * through ConsoleApp and compare the Group and Item lines of chosen screens. Three tests build
 * wobs in-process and open Assortments directly. Those three share AppCore, so each starts with
 * Open, which loads a fresh seeded file, and uses New, which saves each wob before the next uses
 * it as a container. UI screens are mostly picked counting from the end of the output, so the
 * onboarding screens don't shift them.
 */
using System;
using System.IO;
using System.Linq;
using Pursuit.Core;
using SQLite;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Jobs 7-10: the Planner, Pursuits, Compass and Review tabs and the rules they rest on.</summary>
    public class PlanTabsTests
    {
        /// <summary>
        /// Every UI test starts with these two onboarding taps.
        /// </summary>
        const string Start = "tap Start without an account", Started = "tap Start Pursuit!";

        static string[] Screens(string output) => output.Split("----\n");

        /// <summary>
        /// Joins a screen's trimmed Group and Item lines with " / ", giving a one-line view of a
        /// list and its headings in order.
        /// </summary>
        static string Items(string screen) =>
            string.Join(" / ", screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Group ") || l.StartsWith("Item ")));

        [Fact]
        public void Planner_lists_the_actionable_cards_by_status_ticks_one_done_and_opens_one()
        {
            var app = new ConsoleApp();
            // Buy seeds is due yesterday and Call mum has no date. Tapping ✔ ticks Buy seeds done,
            // and the select then opens item 1.
            var output = app.Run(Start, Started, "tab Planner",
                "tap New Card", "type CanvasEditor Buy seeds", "done CanvasEditor",
                "tap DueDateButton", "pick DatePicker " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "tap Done", "tap Close",
                "tap New Card", "type CanvasEditor Call mum", "done CanvasEditor", "tap Close",
                "tap ✔", "select listAssortment 1");
            var screens = Screens(output);
            // Before the tick, the undated card is under To Do and the late card is under Overdue,
            // showing its ✔ mark and yesterday's date.
            Assert.Equal("Group \"To Do\" / Item 1 \"📝 | Call mum\" / Group \"Overdue\" / Item 2 \"✔ | 📝 | Buy seeds | " + MCalendar.Yesterday.ToStringUserFriendlyShort() + "\"",
                Items(screens[screens.Length - 3]));
            // Once ticked, Buy seeds leaves the list.
            Assert.Equal("Group \"To Do\" / Item 1 \"📝 | Call mum\"", Items(screens[screens.Length - 2]));
            Assert.Contains("Editor CanvasEditor \"Call mum", screens[screens.Length - 1]);
            Assert.DoesNotContain("error", output);

            // A new run shows the same list, so the done state was saved.
            Assert.Equal("Group \"To Do\" / Item 1 \"📝 | Call mum\"", Items(ConsoleApp.LastScreen(app.Run("tab Planner"))));
        }

        [Fact]
        public void Pursuits_new_project_saved_on_close_opens_its_list_where_a_new_card_goes_into_it()
        {
            var app = new ConsoleApp();
            var end = DateTime.Today.AddDays(100);
            // A project is made On Hold with an end date 100 days out. It is opened from the list
            // (item 2), given a card, opened again and closed. Item 1 then opens its details.
            var output = app.Run(Start, Started, "tab Pursuits",
                "tap New Project", "type TitleEntry Garden", "done TitleEntry", "pick StatusPicker On Hold",
                "pick TargetDatesSwitch on", "pick EndDatePicker " + end.ToString("yyyy-MM-dd"), "tap Close",
                "select listAssortment 2", "tap New Card", "type CanvasEditor Dig beds", "done CanvasEditor", "tap Close",
                "select listAssortment 2", "tap Close", "select listAssortment 1");
            var screens = Screens(output);
            // The expected item shows the plan period from today to the end date in MCalendar's
            // short form.
            var garden = "Item 2 \"➢ | Garden | " + MCalendar.ToStringShort(MCalendar.Today) + " to " + MCalendar.ToStringShort(end) + "\"";
            Assert.Contains("Project 'Garden' created.", output);
            Assert.Equal("Item 1 \"➢ | Unnamed Folder\" / " + garden, Items(screens[screens.Length - 9]));
            Assert.StartsWith("Tabs: Agenda | Notes | Journal | Planner | [Pursuits]", screens[screens.Length - 8]);
            // Selecting the project opens its own list page on the Pursuits tab.
            Assert.Contains("GenericListPage \" Garden\"", screens[screens.Length - 8]);
            Assert.Contains("Dig beds created  in project Garden", output);
            // In the project's list the project leads as item 1, followed by its card.
            Assert.Equal(garden.Replace("Item 2", "Item 1") + " / Item 2 \"📝 | Dig beds\"", Items(screens[screens.Length - 4]));
            Assert.Contains("Editor CanvasEditor \"Dig beds", screens[screens.Length - 3]);
            var details = screens[screens.Length - 1];
            // The details keep the title, the status and the end date.
            foreach (var line in new[] { "PursuitDetails", "Entry TitleEntry \"Garden\"", "Picker StatusPicker \"On Hold\"", "DatePicker EndDatePicker \"" + end.ToString("yyyy-MM-dd") + "\"" })
                Assert.Contains(line, details);
            Assert.DoesNotContain("error", output);
        }

        [Fact]
        public void Compass_new_area_desire_and_ambition_edited_grouped_and_reopened_and_a_pursuit_under_the_desire_listed()
        {
            var app = new ConsoleApp();
            var fulfill = DateTime.Today.AddDays(300);
            // Health is closed without completing the canvas, and Be fit without completing the
            // title. Both are still checked as created.
            var output = app.Run(Start, Started, "tab Compass",
                "tap New Area", "type TitleEntry Health", "type CanvasEditor Health\\nEat well", "tap Close", // the canvas not completed
                "tap New Ambition", "type TitleEntry Run a marathon", "done TitleEntry", "pick StatusPicker Planning",
                "pick TargetDatesSwitch on", "pick FulfillDatePicker " + fulfill.ToString("yyyy-MM-dd"), "tap ContainerPickerButton", "select ContainersList 2", "tap Close",
                "tap New Desire", "tap ContainerPickerButton", "select ContainersList 2", "type TitleEntry Be fit", "tap Close", // the title not completed
                "tab Pursuits", "tap New Project", "type TitleEntry Training", "done TitleEntry", "tap Close");
            Assert.Contains("Ambition 'Run a marathon' created.", output);
            Assert.Contains("Desire 'Be fit' created.", output);
            // The last screen is the Pursuits list after Training is saved.
            Assert.Equal("Item 1 \"➢ | Unnamed Folder\" / Item 2 \"➢ | Training\"", Items(ConsoleApp.LastScreen(output)));
            Assert.DoesNotContain("error", output);

            // A new run opens item 2 (Health), closes it, then opens item 4 (Run a marathon).
            var screens = app.Run("tab Compass", "select listAssortment 2", "tap Close", "select listAssortment 4").Split("----\n");
            Assert.Contains("Editor CanvasEditor \"Health\\nEat well", screens[screens.Length - 3]);
            var screen = screens[screens.Length - 1];
            foreach (var line in new[] { "Entry TitleEntry \"Run a marathon\"", "Picker StatusPicker \"Planning\"", "DatePicker FulfillDatePicker \"" + fulfill.ToString("yyyy-MM-dd") + "\"", "Button ContainerPickerButton \"Health\"" })
                Assert.Contains(line, screen);
            screen = ConsoleApp.LastScreen(app.Run("tab Compass"));
            // Areas come first with Be fit after them, then ambitions under a heading named for
            // the fulfill year, showing their period.
            Assert.Equal("Group \"Area of Desires\" / Item 1 \"☸ | Unnamed Area\" / Item 2 \"☸ | Health\" / Item 3 \"❤️‍ | Be fit\" / Group \"Ambitions - " + fulfill.Year + "\" / Item 4 \"🏆 | Run a marathon | "
                + MCalendar.ToStringShort(MCalendar.Today) + " to " + MCalendar.ToStringShort(fulfill) + "\"", Items(screen));
        }

        [Fact]
        public void Review_shows_the_weeks_journal_by_goal_and_moves_by_week()
        {
            // Weeks are compared from MCalendar's start of week.
            var week = MCalendar.BeginingOfWeek(DateTime.Today);
            // On the Journal tab, ❔ is tapped. Review then goes back one week, forward two, to
            // this week with ☉, and two weeks back through the ▼ picker.
            var output = new ConsoleApp().Run(Start, Started, "tab Journal", "tap ❔", "tab Review", "tap ◀", "tap ▶", "tap ▶", "tap ☉", "tap ▼",
                "pick WeekPicker " + week.AddDays(-14).ToString("yyyy-MM-dd"));
            string Week(DateTime d) => "Label WeekLabel \"" + d.ToStringUserFriendly() + " - " + d.AddDays(6).ToStringUserFriendly() + "\"";
            var screens = Screens(output);
            // Seven cells with 👍 only in today's column, found as (Today - week).Days. If the week
            // began two days ago, the cells are ❔ ❔ 👍 ❔ ❔ ❔ ❔.
            var cells = string.Join(" ", Enumerable.Range(0, 7).Select(i => i == (DateTime.Today - week).Days ? "👍" : "❔"));
            // Skips the Unnamed Area label and the line after it, then takes seven lines.
            // Substring(7, Length - 8) strips the seven characters of 'Label "' and the closing
            // quote.
            string Row(string screen) => string.Join(" ", screen.Split('\n').Select(l => l.Trim()).SkipWhile(l => l != "Label \"Unnamed Area\"").Skip(2).Take(7).Select(l => l.Substring(7, l.Length - 8)));
            Assert.Contains(Week(week), screens[screens.Length - 7]);
            Assert.Equal(cells, Row(screens[screens.Length - 7]));
            Assert.Contains(Week(week.AddDays(-7)), screens[screens.Length - 6]);
            // The week before has no entries.
            Assert.Equal("❔ ❔ ❔ ❔ ❔ ❔ ❔", Row(screens[screens.Length - 6]));
            Assert.Contains(Week(week.AddDays(7)), screens[screens.Length - 4]);
            // The trailing newline makes sure the label ends with this week's range.
            Assert.Contains(Week(week) + "\n", screens[screens.Length - 3]);
            // On this week, ☉ is disabled.
            Assert.Contains("GoToThisWeek \"☉\" (disabled)", screens[screens.Length - 3]);
            Assert.Contains(Week(week.AddDays(-14)), screens[screens.Length - 1]);
            Assert.DoesNotContain("error", output);
        }

        // The rules, in-process on a seeded data file of its own (Unnamed Area > Unnamed Folder).
        static WorkObject Open()
        {
            SeededDataFile.Load();
            // The seeded tree's top area serves as the root container.
            return AppCore.MemStore.Wobs.Single(w => w.Title == "Unnamed Area");
        }

        static WorkObject New(WorkObject container, WobType type, string title, DateTime? due = null)
        {
            // The wob is saved here, so it is in MemStore with an ID before a later call uses it
            // as a container.
            var wob = new WorkObject(type);
            wob.SetTitle(title);
            wob.MoveToContainer(container);
            if (due != null)
                wob.SetDueDate(due.Value);
            wob.SaveChangesRetainingGhost();
            return wob;
        }

        /// <summary>
        /// Gives "GroupHeading: Title" for each item, in list order.
        /// </summary>
        static string[] Listed(Assortment assortment) => assortment.Items.Select(i => i.GroupHeading + ": " + i.Title).ToArray();

        [Fact]
        public void ToDoList_groups_the_due_cards_by_status_leaves_out_tasked_and_done_and_a_tick_marks_done()
        {
            var area = Open();
            var desire = New(area, WobType.Desire, "Be fit");
            var pursuit = New(desire, WobType.Pursuit, "Training");
            New(pursuit, WobType.Card, "Late", DateTime.Today.AddDays(-1));
            New(pursuit, WobType.Card, "Today", DateTime.Today);
            New(pursuit, WobType.Card, "Soon", MCalendar.SevenDaysLater); // after this week: To Do on any day
            New(pursuit, WobType.Card, "Anytime");
            var task = New(pursuit, WobType.Card, "Tasked");
            // With a task time, the card is left out of the to-do list.
            task.AddTaskTime(DateTime.Today.AddDays(1), 600, 30);
            task.SaveChangesRetainingGhost();
            var done = New(pursuit, WobType.Card, "Done");
            done.SetDone(true);
            done.SaveChangesRetainingGhost();
            var later = New(area, WobType.Pursuit, "Later"); // starts after next week: after Training, which is Next
            later.SetPursuitStartDate(MCalendar.Today.AddDays(30));
            New(later, WobType.Card, "Someday");

            var toDo = new Assortment(AssortmentType.ToDoList, null, false);
            toDo.Open();
            // Undated and later cards are under To Do in the order they were made, then Overdue,
            // then Due. Tasked and Done are missing.
            Assert.Equal(new[] { "To Do: Soon", "To Do: Anytime", "To Do: Someday", "Overdue: Late", "Due: Today" }, Listed(toDo));

            var soon = toDo.Items.Single(i => i.Title == "Soon");
            Assert.True(soon.HasWorkPlanItem);
            // ApplyWobItemAction runs the toggle on the item's plan entry. The test checks that
            // both the wob and its plan item became done.
            AppCore.MemStore.ApplyWobItemAction(soon, item => item.ToggleDone());
            Assert.True(soon.Wob.IsDone);
            Assert.Equal(WorkPlanItemStatus.Completed, soon.WobPlanItem.Status);
            toDo.LoadFresh();
            // After a reload, the ticked card is gone.
            Assert.DoesNotContain("To Do: Soon", Listed(toDo));
        }

        [Fact]
        public void A_pursuits_list_holds_the_pursuit_and_its_cards_only_and_plan_dates_set_from_either_end()
        {
            var area = Open();
            var garden = New(area, WobType.Pursuit, "Garden");
            New(garden, WobType.Card, "Dig beds");
            New(AppCore.MemStore.Wobs.Single(w => w.Title == "Unnamed Folder"), WobType.Card, "Elsewhere");
            var list = new Assortment(AssortmentType.Project, garden.ID.ToString(), false);
            list.Open();
            // Elsewhere lives in another folder and must not appear. The pursuit leads, as a title
            // card.
            Assert.Equal(new[] { "Garden", "Dig beds" }, list.Items.Select(i => i.Title));
            Assert.Equal(AssortmentItemStyle.TitleCard, list.Items[0].Style);
            list.ApplyGroupType(GroupType.None);
            // Grouping None keeps the same order.
            Assert.Equal(new[] { "Garden", "Dig beds" }, list.Items.Select(i => i.Title));
            Assert.Equal(WobPlanItem.StringPlanNextAction, garden.GetPlanPeriodItem().DisplayValueString); // no plan yet: next

            var end = DateTime.Today.AddDays(100);
            garden.SetPursuitEndDate(end);
            // Setting only the end leaves the start null. SetPlan then sets both ends.
            Assert.Equal((null, end), (garden.PlanStartDate, garden.PlanEndDate));
            garden.PlanPeriodItem.SetPlan(MCalendar.Today, end);
            Assert.Equal((MCalendar.Today, end), (garden.PlanStartDate, garden.PlanEndDate));
            var ambition = New(area, WobType.Ambition, "Marathon");
            ambition.SetPursuitEndDate(end);
            var compass = new Assortment(AssortmentType.CompassDrawer, null, true);
            compass.Open();
            // The ambition's end year names its Compass group.
            Assert.Contains("Ambitions - " + end.Year + ": Marathon", Listed(compass));
        }

        [Fact]
        public void The_week_grid_has_a_row_per_goal_with_each_day_in_its_column()
        {
            var area = Open();
            var week = MCalendar.BeginingOfWeek(DateTime.Today).AddDays(14); // a week of its own
            var ambition = New(area, WobType.Ambition, "Marathon");
            ambition.SetPursuitStartDate(week.AddDays(3));
            // The ambition starts on day 3 of that week and has a Satisfied entry on day 4.
            ambition.SetJournalEntry(week.AddDays(4), JournalItemEffectiveness.Satisfied);

            var journal = new Assortment(AssortmentType.Journal, "PlanTabsTests", true);
            journal.SetPeriodLength(7);
            // A seven-day period starting at week lays the items out one column per day.
            journal.ApplyDate(week);
            // The area's row covers all seven columns, 0 to 6.
            Assert.Equal(Enumerable.Range(0, 7), journal.Items.Where(i => i.Wob == area).Select(i => i.GridColumn));
            var row = journal.Items.Where(i => i.Wob == ambition).ToList();
            // The ambition's row begins at its start day: columns 3 to 6, with 👍 on the Satisfied
            // day and ❔ on the rest.
            Assert.Equal(new[] { 3, 4, 5, 6 }, row.Select(i => i.GridColumn));
            Assert.Equal(new[] { "❔", "👍", "❔", "❔" }, row.Select(i => i.JournalEntryEffectiveness));
        }
    }
}
