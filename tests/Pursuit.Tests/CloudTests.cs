/*
 * Runs the account and sync flows against a local DynamoDB. The server is either one already named
 * by AWS_ENDPOINT_URL_DYNAMODB or one the LocalCloud fixture starts from the stub scripts. Each
 * test signs up a new email and reads the confirmation code from console output: the child
 * program's through ConsoleApp, or this process's through a swapped Console.Out. Two tests act
 * only as a user through ConsoleApp. The third calls AppCore, CloudLinkAdapter and the SQLite file
 * directly, pointing the endpoint at an address it expects to fail and expiring tokens in the
 * sign-in file. AppCore is static and tests don't run in parallel, so that test resets the link
 * state and credentials at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Pursuit.Cloud;
using Pursuit.Core;
using Pursuit.Core.LocalDBSchema;
using SQLite;
using Xunit;

namespace Pursuit.Tests
{
    /// <summary>Jobs 2 and 3: the cloud account (Cognito stand-in) and the sync with the local DynamoDB.</summary>
    public class CloudTests : IClassFixture<CloudTests.LocalCloud>
    {
        /// <summary>The local DynamoDB as .ci/run starts it (started here on a port of its own when it isn't), and a sign-in file of these tests.</summary>
        public class LocalCloud : IDisposable
        {
            /// <summary>
            /// Climbs five levels from the test binaries to the stubs folder, so this depends on
            /// the build output layout.
            /// </summary>
            static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/dynamodb"));
            /// <summary>
            /// Both script calls are given this same pid file path.
            /// </summary>
            const string PidFile = "/tmp/pursuit-cloudtests-dynamodb.pid";
            /// <summary>
            /// True only when this fixture ran start.sh, so Dispose stops only a server it started.
            /// </summary>
            readonly bool started;

            public LocalCloud()
            {
                // Set before the early return, so every fixture (xUnit makes one per class) gets a
                // new sign-in file even when a server is already running.
                Environment.SetEnvironmentVariable("PURSUIT_COGNITO_FILE", Path.Combine(Path.GetTempPath(), "pursuit-cloudtests-" + Guid.NewGuid().ToString("N") + ".json"));
                // An endpoint already in the environment means a server is up, so nothing is
                // started.
                if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB") != null)
                    return;
                // Each "export NAME=VALUE" line that start.sh prints is set in this process. From
                // here the values reach the adapters and, by inheritance, the child programs.
                foreach (Match m in Regex.Matches(Script("start.sh"), @"export (\w+)=(\S+)"))
                    Environment.SetEnvironmentVariable(m.Groups[1].Value, m.Groups[2].Value);
                started = true;
            }

            static string Script(string name)
            {
                // Runs the script with bash, passing the fixed port and the pid file in its
                // environment. Only stdout is captured.
                var start = new ProcessStartInfo("bash", Path.Combine(Stubs, name)) { RedirectStandardOutput = true, UseShellExecute = false };
                start.Environment["DYNAMODB_PORT"] = "8047";
                start.Environment["DYNAMODB_PIDFILE"] = PidFile;
                using var process = Process.Start(start);
                // stdout is read to the end before WaitForExit, so a full pipe can't block the
                // script.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }

            public void Dispose()
            {
                // Runs stop.sh only for a server this fixture started.
                if (started)
                    Script("stop.sh");
            }
        }

        /// <summary>
        /// An IUIManager that ignores session events, for the in-process test, which has no screen.
        /// </summary>
        class NoScreen : IUIManager { public void OnSessionEvent(SessionEvent sessionEvent) { } }

        /// <summary>
        /// Eight random hex digits keep every account new on a shared server.
        /// </summary>
        static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.com";

        /// <summary>
        /// Takes the code from the last "confirmation code for" line, so after a resend the newest
        /// code is used.
        /// </summary>
        static string LastCode(string output) => Regex.Matches(output, @"confirmation code for \S+: (\d+)").Last().Groups[1].Value;

        /// <summary>
        /// Returns the non-empty MessageValue texts in order of first appearance. The label stays
        /// up across screens, so Distinct lists each message once.
        /// </summary>
        static string[] Messages(string output) =>
            Regex.Matches(output, "Label MessageValue \"(.*)\"").Select(m => m.Groups[1].Value).Where(m => m.Length > 0).Distinct().ToArray();

        // Job 2 from the Account tab: sign up (empty email, short password), a wrong code, resend; on the next start confirm
        // (logs in, registers, syncs), log out, a wrong password, log in again, an email already used, cancel.
        [Fact]
        public void Account_tab_signs_up_confirms_logs_in_and_out_with_a_message_for_each_mistake()
        {
            var app = new ConsoleApp();
            var email = NewEmail();
            // In the first run, an empty email and then a short password are rejected, a valid
            // password creates the account, a wrong code is refused, and Resend sends a second
            // code.
            var first = app.Run("tap Start without an account", "tap Start Pursuit!", "wait 1", "tab Offline",
                "tap Create Account", "type EmailAddressInput " + email, "type PasswordInput short", "tap Create Account", "wait 1",
                "type PasswordInput password1", "tap Create Account", "wait 1",
                "type ConfirmationCodeInput 12345", "tap Confirm Account", "wait 1", "tap Resend Code", "wait 1");
            Assert.Equal(new[] { "Enter your email address.",
                "This email address or password is not acceptable. Use a valid email address and a longer password.",
                "Account created. Enter the confirmation code sent to your email address.",
                "The confirmation code doesn't match. Check it and try again.",
                "A new confirmation code was sent to your email address." }, Messages(first));
            // One code at sign-up and one at resend. LastCode below uses the resent one.
            Assert.Equal(2, Regex.Matches(first, "confirmation code for ").Count);

            // The password is typed again because confirming also logs in.
            var output = app.Run("wait 1", "tab Offline", "type ConfirmationCodeInput " + LastCode(first), "type PasswordInput password1",
                "tap Confirm Account", "wait 4", "show", "tap Log Out",
                "type EmailAddressInput " + email, "type PasswordInput password2", "tap Log In", "wait 1",
                "type PasswordInput password1", "tap Log In", "wait 4", "show", "tap Log Out",
                "type EmailAddressInput " + email, "type PasswordInput password1", "tap Create Account", "wait 1",
                "type EmailAddressInput " + NewEmail(), "tap Create Account", "wait 1", "tap Cancel");
            var screens = output.Split("----\n");
            // Because of Distinct, the second "Logged in." and "Logged out." are not listed again.
            // The final "Account created." comes from the new email typed after the used one.
            Assert.Equal(new[] { "Logged in.", "Logged out.", "Incorrect email address or password.",
                "An account already exists for this email address. Log in instead.",
                "Account created. Enter the confirmation code sent to your email address." }, Messages(output));
            // These are the screens shown after each successful log-in.
            foreach (var loggedIn in new[] { screens[8], screens[17] })
            {
                Assert.Contains("[Online]", loggedIn);
                Assert.Contains("Label \"Status: Online\"", loggedIn);
                Assert.Contains("Label \"Last sync: Today, ", loggedIn);
            }
            // This is the screen right after the first log-out.
            Assert.Contains("[Offline]", screens[9]);
            Assert.Contains("Button \"Cancel\"", screens[25]);
            // After Cancel, the confirm step is gone and the message is cleared.
            Assert.DoesNotContain("Button \"Confirm Account\"", screens[26]);
            Assert.Contains("Label MessageValue \"\"", screens[26]);
            Assert.DoesNotContain("error", output);
        }

        // Job 3: install A logs in in onboarding (the data file made and seeded by the first sync) and makes a card with a
        // due date; its next start logs in in the background and sends it; install B logs in, receives and shows it,
        // edits it; A's next sync shows the edit.
        [Fact]
        public async Task Two_installs_of_one_account_send_and_receive_each_others_cards()
        {
            var email = NewEmail();
            var link = new Pursuit.macOS.CloudLinkAdapter();
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            // SignUpAccountAsync prints the code to Console.Out. The writer is swapped to capture
            // it and restored in finally, even if sign-up throws.
            try { await link.SignUpAccountAsync(email, "password1"); } finally { Console.SetOut(console); }
            await link.ConfirmAccountAsync(email, LastCode(printed.ToString()));
            var due = DateTime.Today.AddDays(3);
            // Both installs run the same steps: log in during onboarding, wait for the first sync,
            // then start.
            string[] logIn = { "type EmailAddressInput " + email, "type PasswordInput password1", "tap Log In", "wait 4", "tap Start Pursuit!" };

            var a = new ConsoleApp();
            // A's first run makes its data file through that sync, then adds a card with a due
            // date.
            a.Run(logIn.Concat(new[] { "tab Notes", "tap New Card", "type CanvasEditor Seeds to buy\\ntomatoes", "done CanvasEditor",
                "tap DueDateButton", "pick DatePicker " + due.ToString("yyyy-MM-dd"), "tap Done", "tap Close" }).ToArray());
            // On A's next run, after the wait, the Online tab must show it logged in.
            Assert.Contains("[Online]", ConsoleApp.LastScreen(a.Run("wait 4", "tab Online")));
            // A's settings file must not hold the password.
            Assert.DoesNotContain("password1", File.ReadAllText(Path.Combine(a.Home, ".local", "share", "Plugin.Settings.json")));

            var b = new ConsoleApp();
            // B has its own Home. The first Notes item must be A's card, which B opens, edits and
            // closes.
            var received = b.Run(logIn.Concat(new[] { "tab Notes", "select listAssortment 1",
                "type CanvasEditor Seeds to buy now\\ntomatoes and beans", "done CanvasEditor", "tap Close" }).ToArray()).Split("----\n");
            // Screens are counted from the end, so the log-in screens don't shift them. This one
            // is the Notes list before the card opens.
            Assert.Contains("Item 1 \"📝 | Seeds to buy | " + due.ToStringUserFriendlyShort() + "\"", received[received.Length - 5]);
            var card = received[received.Length - 4];
            Assert.Contains("Editor CanvasEditor \"Seeds to buy\\ntomatoes", card);
            Assert.Contains("Button ContainerPickerButton \"Unnamed Folder\"", card);
            Assert.Contains("Button DueDateButton \"" + due.ToStringUserFriendlyShort() + "\"", card);
            // A further run of B gives it time to send the edit before A checks.
            b.Run("wait 4");

            var screen = ConsoleApp.LastScreen(a.Run("wait 4", "tab Notes", "select listAssortment 1"));
            // A's next sync brings in B's edit.
            Assert.Contains("Editor CanvasEditor \"Seeds to buy now\\ntomatoes and beans", screen);
        }

        /// <summary>
        /// Sets every token's Expires in the sign-in file one minute in the past and writes the
        /// whole file back, so the next cloud call finds them expired.
        /// </summary>
        static void ExpireTokens()
        {
            var file = Environment.GetEnvironmentVariable("PURSUIT_COGNITO_FILE");
            var store = JsonNode.Parse(File.ReadAllText(file));
            foreach (var token in store["Tokens"].AsObject())
                token.Value["Expires"] = DateTime.UtcNow.AddMinutes(-1);
            File.WriteAllText(file, store.ToJsonString());
        }

        // The sync rules: the session timer registers the install, and runs on after a registration that failed; records
        // that can't be sent yet (an end with no cloud id, no wob) wait and the sync ends; an expired login token logs in
        // again and the sync goes on, with a wob that has no title, or ends on an error.
        [Fact]
        public async Task A_sync_ends_while_records_wait_and_logs_in_again_when_the_token_expired()
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var console = Console.Out;
            // DeviceAdapter makes its data file under a fresh XDG_DATA_HOME. The old value is put
            // back in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "pursuit-cloud-" + Guid.NewGuid().ToString("N")));
            try
            {
                var device = new Pursuit.macOS.DeviceAdapter();
                var link = new Pursuit.macOS.CloudLinkAdapter();
                AppCore.Initialize(DateTime.Today, device, new NoScreen(), link);
                // Same order as a first start: create the file, set up and seed the store, then
                // load it into AppCore.
                device.CreateNewDataFile();
                AppCore.DeviceStore.InitializeNewDataStore();
                AppCore.DeviceStore.SeedNewDataStore();
                AppCore.LoadDataFile();
                Assert.Null(link.GetCloudWobID(2)); // no cloud id before any sync

                var email = NewEmail();
                var printed = new StringWriter();
                Console.SetOut(printed);
                Assert.Equal(AuthResult.SignUpSuccessful, await link.SignUpAccountAsync(email, "password1"));
                // Output is restored right away so the code can be read; finally restores it again
                // if sign-up throws.
                Console.SetOut(console);
                Assert.Equal(AuthResult.ConfirmationSuccessful, await link.ConfirmAccountAsync(email, LastCode(printed.ToString())));
                Assert.Equal(AuthResult.AuthenticationSuccessful, await link.AuthenticateAccountAsync(email, "password1"));

                // The session timer logs in and registers this install; a registration that fails leaves the timer running.
                var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB");
                // With the endpoint pointed where the test expects calls to fail, the timer's
                // registration must throw. The real endpoint is put back in finally.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", "http://127.0.0.1:9");
                try { await Assert.ThrowsAnyAsync<Exception>(AppCore.OnTaskSchedulerTimerAsync); }
                finally { Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", endpoint); }
                // Resets the link state before the next tick.
                AppCore.SetCloudLinkState(CloudLinkState.Unknown);
                // The next tick, with the real endpoint, must register the install. WaitAsync
                // fails the test after 60 seconds instead of hanging.
                await AppCore.OnTaskSchedulerTimerAsync().WaitAsync(TimeSpan.FromSeconds(60));
                Assert.NotEqual(0, link.ClientID);

                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                {
                    // A relation to wob 99 and a due date with no wob are written straight into
                    // the file. The sync must leave them waiting and still end.
                    db.Insert(new LocalWobRelation { State = RelationState.Available, SourceWobID = 2, TargetWobID = 99, LocalVersion = 1 });
                    db.Insert(new LocalWobPlanItem { Type = WorkPlanItemType.DueDate, State = WorkPlanItemState.Available, WobID = null, Date = DateTime.UtcNow.Date, LocalVersion = 1 });
                }
                // The sync must end logged in despite the waiting records.
                await AppCore.CloudSyncAsync().WaitAsync(TimeSpan.FromSeconds(60));
                Assert.Equal(CloudLinkState.LoggedIn, AppCore.CloudLinkState);
                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                {
                    // Every wob except ID 1 has a cloud id, while the relation to 99 is still
                    // unsent.
                    Assert.DoesNotContain(db.Table<LocalWob>().Where(w => w.ID != 1).ToList(), w => w.CloudID == null);
                    Assert.Equal(99, db.Table<LocalWobRelation>().Where(r => r.CloudID == null).Single().TargetWobID);

                    // The tokens expire before the next sync. Both wobs get a higher LocalVersion
                    // so that sync sends them.
                    ExpireTokens();
                    var area = db.Table<LocalWob>().First(w => w.Title == "Unnamed Area");
                    area.LocalVersion++;
                    db.Update(area);
                    var folder = db.Table<LocalWob>().First(w => w.Title == "Unnamed Folder");
                    folder.Title = null; // an update with no title
                    folder.LocalVersion++;
                    db.Update(folder);
                }
                await AppCore.CloudSyncAsync().WaitAsync(TimeSpan.FromSeconds(60));
                Assert.Equal(CloudLinkState.LoggedIn, AppCore.CloudLinkState);
                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                {
                    // Both updates were sent after logging in again, including the one with a null
                    // title.
                    Assert.Equal(1, db.Table<LocalWob>().First(w => w.Title == "Unnamed Area").CloudVersion);
                    Assert.Equal(1, db.Table<LocalWob>().First(w => w.Title == null).CloudVersion);
                }

                // Logged in again after the token expired, a sync that fails ends with a network error.
                ExpireTokens();
                // The tokens are expired again and the endpoint fails. The sync must end in
                // NetworkError without throwing, since nothing here catches.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", "http://127.0.0.1:9");
                try { await AppCore.CloudSyncAsync().WaitAsync(TimeSpan.FromSeconds(60)); }
                finally { Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", endpoint); }
                Assert.Equal(CloudLinkState.NetworkError, AppCore.CloudLinkState);
            }
            finally
            {
                // Resets output, credentials, link state and data home, so later tests in this
                // process don't inherit this account.
                Console.SetOut(console);
                AppCore.CloudLink.ClearAccountCredentials();
                AppCore.SetCloudLinkState(CloudLinkState.Unknown);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            }
        }
    }
}
