// Stand-in for Xamarin.Mac's run loop (not served here): the console main loop of NSApplication.Main.
// It prints the screen (the Xamarin.Forms page tree as text) and reads the user's commands from
// standard input, one a line: show, tab, tap, type, done, pick, select, wait, quit.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppKit
{
    internal static class ConsoleHost
    {
        private static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        /// <summary>
        /// Unlike AppKit's Main, which runs the Cocoa event loop until the app is terminated, this
        /// loop reads commands from standard input and prints the page tree as text after each one.
        /// </summary>
        public static void Run(NSApplicationDelegate appDelegate)
        {
            // The delegate gets a new, empty NSNotification here, whereas AppKit passes its
            // did-finish-launching notification for the application.
            Guard(() => appDelegate.DidFinishLaunching(new Foundation.NSNotification()));
            Pump();
            Guard(() =>
            {
                var app = Application.Current;
                if (app?.MainPage != null && app.MainPage.Navigation.ModalStack.Count == 0)
                    app.MainPage.SendAppearing();
            });
            Pump();
            PrintScreen();

            // Input comes from a background thread that reads standard input rather than from
            // window-server events, and each line is handed to the main loop through the queue.
            var reader = new Thread(() =>
            {
                string line;
                do
                {
                    line = Console.In.ReadLine();
                    Lines.Enqueue(line);
                    MainThread.Post(() => { });
                } while (line != null);
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();

            while (true)
            {
                Pump();
                if (!Lines.TryDequeue(out var line))
                {
                    MainThread.WaitForWork(500);
                    continue;
                }
                // The loop ends on "quit" or at the end of input (a null line), not through an
                // application terminate request as in AppKit.
                if (line == null || line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0)
                    continue;
                Guard(() => Execute(line.Trim()));
                Pump();
                PrintScreen();
            }

            // Quitting makes the app inactive, then terminates it.
            Guard(() => Application.Current?.SendSleep());
            Pump();
            // WillTerminate gets null in this stub, whereas AppKit passes its will-terminate
            // notification.
            Guard(() => appDelegate.WillTerminate(null));
            Pump();
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
        }

        /// <summary>Runs the main-thread work queued so far (and what that work queues).</summary>
        private static void Pump()
        {
            var ran = true;
            while (ran)
            {
                try
                {
                    ran = MainThread.RunPending();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        private static void Wait(double seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            for (var left = until - DateTime.UtcNow; left > TimeSpan.Zero; left = until - DateTime.UtcNow)
            {
                MainThread.WaitForWork((int)Math.Ceiling(left.TotalMilliseconds));
                Pump();
            }
        }

        #region commands

        private static void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var name = rest.Split(' ')[0];
            var value = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";

            switch (command)
            {
                case "show":
                    break;
                case "tab":
                    SelectTab(rest);
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    switch (FindInput(name))
                    {
                        case Entry entry: entry.Focus(); entry.Text = value; break;
                        case Editor editor: editor.Focus(); editor.Text = value.Replace("\\n", "\n"); break;
                        case null: NotFound(name); break;
                        default: Console.WriteLine(name + " is not an Entry or Editor"); break;
                    }
                    break;
                case "done":
                    switch (FindInput(name))
                    {
                        case Entry entry: entry.SendCompleted(); break;
                        case Editor editor: editor.SendCompleted(); break;
                        case null: NotFound(name); break;
                        default: Console.WriteLine(name + " is not an Entry or Editor"); break;
                    }
                    break;
                case "pick":
                    Pick(name, value);
                    break;
                case "select":
                    if (Find(name) is ListView listView)
                    {
                        var items = Rows(listView).Where(r => !r.isHeading).Select(r => r.item).ToList();
                        if (!int.TryParse(value, out var n) || n < 1 || n > items.Count)
                            Console.WriteLine(name + " has no item " + value);
                        else
                            listView.SendItemTapped(items[n - 1]);
                    }
                    else
                        NotFound(name);
                    break;
                case "wait":
                    Wait(double.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
        }

        private static void NotFound(string name) => Console.WriteLine("no element named \"" + name + "\" on the screen");

        private static void SelectTab(string title)
        {
            if (!(Application.Current?.MainPage is TabbedPage tabs))
            {
                Console.WriteLine("no tabs on the screen");
                return;
            }
            var page = tabs.Children.FirstOrDefault(p => string.Equals(p.Title, title, StringComparison.OrdinalIgnoreCase))
                ?? tabs.Children.FirstOrDefault(p => p.Title != null && p.Title.StartsWith(title, StringComparison.OrdinalIgnoreCase));
            if (page == null)
                Console.WriteLine("no tab titled \"" + title + "\"");
            else
                tabs.CurrentPage = page;
        }

        private static void Tap(string nameOrText)
        {
            var page = ScreenPage();
            var toolbarItem = page == null ? null : page.ToolbarItems.FirstOrDefault(t => t.StyleId == nameOrText)
                ?? page.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, nameOrText, StringComparison.OrdinalIgnoreCase));
            var buttons = Visible(page).OfType<Button>().ToList();
            var button = buttons.FirstOrDefault(b => b.StyleId == nameOrText)
                ?? buttons.FirstOrDefault(b => string.Equals(b.Text, nameOrText, StringComparison.OrdinalIgnoreCase));

            if (toolbarItem != null && (button == null || toolbarItem.StyleId == nameOrText))
                toolbarItem.Activate();
            else if (button == null)
                Console.WriteLine("no button or toolbar item \"" + nameOrText + "\" on the screen");
            else if (!button.IsEnabled)
                Console.WriteLine(nameOrText + " is disabled");
            else
                button.SendClicked();
        }

        private static void Pick(string name, string value)
        {
            var on = value == "on" || value == "true";
            var element = Find(name) ?? Focused(name, ScreenPage());
            (element as VisualElement)?.Focus();
            switch (element)
            {
                case Picker picker:
                    var index = picker.Items.ToList().FindIndex(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                        Console.WriteLine(name + " has no item \"" + value + "\"");
                    else
                        picker.SelectedIndex = index;
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.ParseExact(value, @"h\:mm", CultureInfo.InvariantCulture);
                    break;
                case Switch toggle:
                    toggle.IsToggled = on;
                    break;
                case null:
                    NotFound(name);
                    break;
                default:
                    Console.WriteLine(name + " is not a Picker, DatePicker, TimePicker or Switch");
                    break;
            }
            (element as VisualElement)?.Unfocus();
        }

        #endregion

        #region the screen

        /// <summary>The top modal page, else the selected tab's page (through NavigationPages).</summary>
        private static Page ScreenPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            var page = main.Navigation.ModalStack.Count > 0 ? main.Navigation.ModalStack[main.Navigation.ModalStack.Count - 1] : main;
            return Shown(page);
        }

        private static Page Shown(Page page)
        {
            while (true)
            {
                if (page is TabbedPage tabs && tabs.CurrentPage != null)
                    page = tabs.CurrentPage;
                else if (page is NavigationPage nav && nav.CurrentPage != null)
                    page = nav.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>The visible elements of the screen in order, with the views of ListView rows.</summary>
        private static IEnumerable<Element> Visible(Element root)
        {
            if (root == null || root is VisualElement v && !v.IsVisible)
                yield break;
            yield return root;
            foreach (var child in ElementTree.Children(root))
                foreach (var e in Visible(child))
                    yield return e;
            if (root is ListView listView)
                foreach (var row in Rows(listView).Where(r => !r.isHeading))
                    foreach (var e in Visible(listView.GetItemView(row.item)))
                        yield return e;
        }

        // an Entry or Editor first where a view and the editor inside it share the name
        private static Element FindInput(string name) =>
            Visible(ScreenPage()).FirstOrDefault(e => e.StyleId == name && (e is Entry || e is Editor)) ?? Find(name);

        // a hidden picker that a button has opened (focused), as the Mac shows its pop-up
        private static Element Focused(string name, Element root) => root == null ? null : root.StyleId == name && root is VisualElement { IsFocused: true } ? root
            : ElementTree.Children(root).Select(c => Focused(name, c)).FirstOrDefault(e => e != null);

        private static Element Find(string name) => name.Length == 0 ? null : Visible(ScreenPage()).FirstOrDefault(e => e.StyleId == name);

        private static IEnumerable<(object item, bool isHeading)> Rows(ListView listView)
        {
            if (listView.ItemsSource == null)
                yield break;
            foreach (var item in listView.ItemsSource)
            {
                if (listView.IsGroupingEnabled && item is IEnumerable group)
                {
                    yield return (item, true);
                    foreach (var groupItem in group)
                        yield return (groupItem, false);
                }
                else
                    yield return (item, false);
            }
        }

        private static void PrintScreen()
        {
            Console.WriteLine("----");
            try
            {
                var main = Application.Current?.MainPage;
                if (main == null)
                {
                    Console.WriteLine("(no page)");
                    return;
                }
                if (main.Navigation.ModalStack.Count == 0 && main is TabbedPage tabs)
                    Console.WriteLine("Tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
                PrintPage(ScreenPage());
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
        }

        private static void PrintPage(Page page)
        {
            Console.WriteLine(Line(page, 0));
            foreach (var item in page.ToolbarItems)
                Console.WriteLine("  ToolbarItem" + (string.IsNullOrEmpty(item.StyleId) ? "" : " " + item.StyleId) + Quote(item.Text));
            foreach (var child in ElementTree.Children(page))
                PrintElement(child, 1);
        }

        private static void PrintElement(Element element, int depth)
        {
            if (element is VisualElement v && !v.IsVisible)
                return;
            Console.WriteLine(Line(element, depth));
            foreach (var child in ElementTree.Children(element))
                PrintElement(child, depth + 1);
            if (element is ListView listView)
            {
                var n = 0;
                var indent = new string(' ', 2 * (depth + 1));
                foreach (var (item, isHeading) in Rows(listView))
                {
                    if (isHeading)
                        Console.WriteLine(indent + "Group" + Quote(listView.GetGroupHeading(item)));
                    else
                        Console.WriteLine(indent + (listView.IsGroupingEnabled ? "  " : "") + "Item " + (++n) + Quote(listView.GetItemText(item)));
                }
            }
        }

        private static string Line(Element element, int depth)
        {
            var line = new string(' ', 2 * depth) + element.GetType().Name;
            if (!string.IsNullOrEmpty(element.StyleId))
                line += " " + element.StyleId;
            line += Quote(Text(element));
            if (element is Entry entry && string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder))
                line += " (placeholder" + Quote(entry.Placeholder) + ")";
            if (element is VisualElement visual && !visual.IsEnabled)
                line += " (disabled)";
            return line;
        }

        private static string Quote(string text) => text == null ? "" : " \"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"";

        private static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text;
                case Button button: return button.Text;
                case Entry entry: return entry.Text;
                case Editor editor: return editor.Text;
                case DatePicker datePicker: return datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case TimePicker timePicker: return timePicker.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case Picker picker:
                    return picker.SelectedItem?.ToString()
                        ?? (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null);
                case Page page: return page.Title;
                default: return null;
            }
        }

        #endregion
    }
}
