/*
 * Drives a card through the program as a user would and checks that it comes back the same after a
 * second run on the same Home. A second test checks WorkObject's save and load rules in-process,
 * on a fresh data file from SeededDataFile. That test builds wobs through MemStore, reloads them
 * through DeviceStore and reads them back by ID. In the first test, screens are picked by their
 * position in the split output, so adding or removing a command moves every later index.
 */
using System;
using System.IO;
using System.Linq;
using Pursuit.Core;
using Pursuit.Core.LocalDBSchema;
using SQLite;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Job 14: the card (CardView in FullScreenPage) — new, canvas, folder, highlight, plan, close saves, reopened after a restart.</summary>
    public class CardTests
    {
        /// <summary>
        /// Returns the first trimmed line of a screen that starts with the prefix, or null when no
        /// line does.
        /// </summary>
        static string Line(string screen, string start) => screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(start));

        /// <summary>
        /// Returns all trimmed lines that start with the prefix, in screen order, such as the Item
        /// lines after ContainersList.
        /// </summary>
        static string[] Lines(string screen, string start) => screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(start)).ToArray();

        // Steps 1-6 as the console drives them, run east of UTC (a plan date that slips a day would show after the restart).
        [Fact]
        public void New_card_edited_filed_highlighted_planned_and_closed_is_the_same_after_a_restart()
        {
            // Keeps the caller's TZ, null when it is unset, so the finally block can put it back.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // The child process inherits TZ. ClearCachedData makes this process re-read its local
            // zone too, so the dates built here match the program's.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var app = new ConsoleApp();
                // These dates feed both the pickers and the expected labels. If today is the 10th,
                // due is the 13th and task is the 12th.
                DateTime today = DateTime.Today, due = today.AddDays(3), task = today.AddDays(2);
                // This is the label of the second task time's button: due in short form, 18:00
                // shown as 6:00 pm, then the 2h duration. The test later taps the button by this
                // label.
                var evening = due.ToStringUserFriendlyShort() + " 6:00 pm 2h";
                // The first new card is closed untouched. The second gets a canvas whose first
                // line becomes its title. Three taps on SetHighlighted leave it highlighted, as
                // the database check expects. Of three task times, one is cancelled and the
                // evening one is removed.
                var output = app.Run("tap Start without an account", "tap Start Pursuit!",
                    "tab Pursuits", "tap New Project", "type TitleEntry Garden", "done TitleEntry", "tap Close",
                    "tab Notes", "tap New Card", "tap Close",
                    "tap New Card", "type CanvasEditor Seeds to buy\\ntomatoes and beans", "done CanvasEditor",
                    "tap ContainerPickerButton", "type SearchEntry zz", "tap Cancel",
                    "tap ContainerPickerButton", "type SearchEntry unn", // the one folder left is picked
                    "tap SetHighlighted", "tap SetHighlighted", "tap SetHighlighted",
                    "tap DueDateButton", "pick DatePicker " + due.ToString("yyyy-MM-dd"), "tap Done",
                    "tap AddTaskTimeButton", "pick DatePicker " + task.ToString("yyyy-MM-dd"), "tap SetTimeButton",
                    "pick TimePicker 09:30", "pick DurationPicker 1h", "tap Done",
                    "tap AddTaskTimeButton", "tap Cancel",
                    "tap AddTaskTimeButton", "pick DatePicker " + due.ToString("yyyy-MM-dd"), "tap SetTimeButton",
                    "pick TimePicker 18:00", "pick DurationPicker 2h", "tap Done",
                    "tap " + evening, "tap Remove", "tap Close");
                var screens = output.Split("----\n");
                // A card closed with nothing entered is reported as not created.
                Assert.Contains("alert (Informational): Card wasn't created", screens[10]);
                Assert.Contains("Editor CanvasEditor \"Seeds to buy\\ntomatoes and beans", screens[14]);
                Assert.Contains("FooterLabel \"Updated " + today.ToStringUserFriendly() + "｜Created " + today.ToStringUserFriendly() + "\"", screens[14]);
                Assert.Contains("ContainerPickerButton \"Garden\"", screens[14]);
                // The picker lists both folders in this order.
                Assert.Equal(new[] { "Item 1 \"➢ | Unnamed Folder\"", "Item 2 \"➢ | Garden\"" }, Lines(screens[15].Substring(screens[15].IndexOf("ContainersList")), "Item "));
                // "zz" matches no folder.
                Assert.Empty(Lines(screens[16].Substring(screens[16].IndexOf("ContainersList")), "Item "));
                // Cancel leaves the folder as it was.
                Assert.Contains("ContainerPickerButton \"Garden\"", screens[17]);
                Assert.Contains("ContainerPickerButton \"Unnamed Folder\"", screens[19]);
                Assert.Contains("Button \"" + evening + "\"", screens[39]);
                var closed = screens[41];
                // The removed evening time is gone once the card closes, and the alert names the
                // folder picked last.
                Assert.DoesNotContain(evening, closed);
                Assert.Contains("alert (Informational): Seeds to buy created  in project Unnamed Folder", closed);
                // Run appends stderr to the output, so this also checks that nothing was written
                // to stderr.
                Assert.DoesNotContain("error", output);

                // After a restart, opening it from the Notes list shows the same card.
                var screen = ConsoleApp.LastScreen(app.Run("tab Notes", "select listAssortment 1"));
                // The second Run starts a new process, so these lines must come from the data
                // file. IsType fails first if the closed screen has no such line (null).
                foreach (var part in new[] { "Button ContainerPickerButton", "Button DueDateButton", "Editor CanvasEditor", "Label FooterLabel" })
                    Assert.Equal(Assert.IsType<string>(Line(closed, part)), Line(screen, part));
                // The due date was kept, so its button shows a date instead of "Set Due Date".
                Assert.DoesNotContain("Set Due Date", screen);
                // Only the 9:30 task time is left, followed by the add button.
                Assert.Equal(new[] { "Button \"" + task.ToStringUserFriendlyShort() + " 9:30 am 1h\"", "Button AddTaskTimeButton \"Add Task Time\"" },
                    Lines(screen.Substring(screen.IndexOf("TaskTimesLayout")), "Button "));
                // Opens the data file the program writes under Home to read the highlight flag.
                using var db = new SQLiteConnection(Path.Combine(app.Home, ".local", "share", "Pursuit_app_db.db"));
                // Single also checks that exactly one wob has this title.
                Assert.True(db.Table<LocalWob>().Where(w => w.Title == "Seeds to buy").Single().IsHighlighted);
            }
            finally
            {
                // Puts TZ back (or removes it) and clears the cache, so later tests in this
                // process use the original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        // The save/load rules: Ghost -> New -> Available, the container relation, clips, the to-do string's due date, a new
        // wob not actionable unless asked for, the folder filter.
        [Fact]
        public void A_new_wob_is_saved_once_with_its_folder_and_clips_and_loads_back()
        {
            // Gives AppCore a fresh seeded file, so MemStore holds the seeded wobs, including
            // Unnamed Folder.
            SeededDataFile.Load();
            var unnamedFolder = AppCore.MemStore.Wobs.Single(w => w.Title == "Unnamed Folder");

            var ghost = new WorkObject(WobType.Card);
            ghost.SaveChangesDiscardingGhost();
            // A card with nothing set must still be a Ghost after this save.
            Assert.Equal(WobState.Ghost, ghost.State);

            var card = new WorkObject(WobType.Card);
            card.MoveToContainer(unnamedFolder);
            card.LoadCanvas();
            // A new card's canvas loads empty.
            Assert.Empty(card.Canvas);
            card.SetValuesFromTodoString("Buy seeds due:2031-13-05");
            // Month 13 can't be parsed. The title is still taken from the text before "due:", and
            // DueDate stays null instead of throwing.
            Assert.Equal(("Buy seeds", null), (card.Title, card.DueDate)); // no such date
            card.SetValuesFromTodoString("Buy seeds due:2031-03-05");
            card.CreateClip();
            card.CreateClip();
            card.Canvas[0].SetContent("Buy seeds");
            card.Canvas[1].SetContent("tomatoes");
            // One save must take the card to Available, add it to MemStore exactly once and save
            // its container relation.
            card.SaveChangesRetainingGhost();
            Assert.Equal(WobState.Available, card.State);
            Assert.Single(AppCore.MemStore.Wobs, w => w == card);
            Assert.False(card.ContainerRel.UnsavedChanges);
            // Setting the card's due date must not have given the Null plan item one.
            Assert.Null(WobPlanItem.Null.DueDate);

            AppCore.MemStore.CreateNewWob(unnamedFolder, WobType.Target, "Sow");
            // A Target made through CreateNewWob starts not actionable.
            Assert.False(Assert.Single(AppCore.MemStore.Wobs, w => w.Title == "Sow").IsActionable); // not actionable unless asked

            var folders = new Assortment(AssortmentType.ContainerSelector, ((int)WobType.Card).ToString(), false);
            folders.Open();
            folders.ApplyFilter("Unnamed");
            folders.ApplyFilter("Sow"); // as many found as before: the new one listed
            // The selector was opened before Sow existed, yet the last filter lists Sow alone.
            Assert.Equal("Sow", Assert.Single(folders.Items).Title);

            AppCore.DeviceStore.LoadData();
            // From here on the wobs are read back through MemStore after LoadData.
            var loaded = AppCore.MemStore.GetById(card.ID);
            loaded.LoadCanvas();
            Assert.Equal("Buy seeds", loaded.Title);
            Assert.Equal("Unnamed Folder", loaded.Container.Title);
            // Clip order isn't asserted, so the contents are sorted before comparing.
            Assert.Equal(new[] { "Buy seeds", "tomatoes" }, loaded.Canvas.Select(c => c.Content).OrderBy(c => c));
            Assert.Equal(new DateTime(2031, 3, 5), loaded.DueDate);
            var clipless = AppCore.MemStore.GetById(AppCore.MemStore.Wobs.Single(w => w.Title == "Sow").ID);
            clipless.LoadCanvas();
            // Loading the empty canvas of a wob with no clips must not mark it changed.
            Assert.False(clipless.UnsavedChanges);
            // Every wob has a nonzero ID after the saves.
            Assert.DoesNotContain(AppCore.MemStore.Wobs, w => w.ID == 0);
        }
    }
}
