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
            static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/dynamodb"));
            const string PidFile = "/tmp/pursuit-cloudtests-dynamodb.pid";
            readonly bool started;

            public LocalCloud()
            {
                Environment.SetEnvironmentVariable("PURSUIT_COGNITO_FILE", Path.Combine(Path.GetTempPath(), "pursuit-cloudtests-" + Guid.NewGuid().ToString("N") + ".json"));
                if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB") != null)
                    return;
                foreach (Match m in Regex.Matches(Script("start.sh"), @"export (\w+)=(\S+)"))
                    Environment.SetEnvironmentVariable(m.Groups[1].Value, m.Groups[2].Value);
                started = true;
            }

            static string Script(string name)
            {
                var start = new ProcessStartInfo("bash", Path.Combine(Stubs, name)) { RedirectStandardOutput = true, UseShellExecute = false };
                start.Environment["DYNAMODB_PORT"] = "8047";
                start.Environment["DYNAMODB_PIDFILE"] = PidFile;
                using var process = Process.Start(start);
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }

            public void Dispose()
            {
                if (started)
                    Script("stop.sh");
            }
        }

        class NoScreen : IUIManager { public void OnSessionEvent(SessionEvent sessionEvent) { } }

        static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.com";

        static string LastCode(string output) => Regex.Matches(output, @"confirmation code for \S+: (\d+)").Last().Groups[1].Value;

        // The sync rules: records that can't be sent yet (an end with no cloud id, no wob) wait and the sync ends;
        // an expired login token logs in again and the sync goes on.
        [Fact]
        public async Task A_sync_ends_while_records_wait_and_logs_in_again_when_the_token_expired()
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var console = Console.Out;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "pursuit-cloud-" + Guid.NewGuid().ToString("N")));
            try
            {
                var device = new Pursuit.macOS.DeviceAdapter();
                var link = new Pursuit.macOS.CloudLinkAdapter();
                AppCore.Initialize(DateTime.Today, device, new NoScreen(), link);
                device.CreateNewDataFile();
                AppCore.DeviceStore.InitializeNewDataStore();
                AppCore.DeviceStore.SeedNewDataStore();
                AppCore.LoadDataFile();

                var email = NewEmail();
                var printed = new StringWriter();
                Console.SetOut(printed);
                Assert.Equal(AuthResult.SignUpSuccessful, await link.SignUpAccountAsync(email, "password1"));
                Console.SetOut(console);
                Assert.Equal(AuthResult.ConfirmationSuccessful, await link.ConfirmAccountAsync(email, LastCode(printed.ToString())));
                Assert.Equal(AuthResult.AuthenticationSuccessful, await link.AuthenticateAccountAsync(email, "password1"));
                await AppCore.SetUpCloudLinkAsync();

                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                {
                    db.Insert(new LocalWobRelation { State = RelationState.Available, SourceWobID = 2, TargetWobID = 99, LocalVersion = 1 });
                    db.Insert(new LocalWobPlanItem { Type = WorkPlanItemType.DueDate, State = WorkPlanItemState.Available, WobID = null, Date = DateTime.UtcNow.Date, LocalVersion = 1 });
                }
                await AppCore.CloudSyncAsync().WaitAsync(TimeSpan.FromSeconds(60));
                Assert.Equal(CloudLinkState.LoggedIn, AppCore.CloudLinkState);
                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                {
                    Assert.DoesNotContain(db.Table<LocalWob>().Where(w => w.ID != 1).ToList(), w => w.CloudID == null);
                    Assert.Equal(99, db.Table<LocalWobRelation>().Where(r => r.CloudID == null).Single().TargetWobID);

                    var file = Environment.GetEnvironmentVariable("PURSUIT_COGNITO_FILE");
                    var store = JsonNode.Parse(File.ReadAllText(file));
                    foreach (var token in store["Tokens"].AsObject())
                        token.Value["Expires"] = DateTime.UtcNow.AddMinutes(-1);
                    File.WriteAllText(file, store.ToJsonString());
                    var area = db.Table<LocalWob>().First(w => w.Title == "Unnamed Area");
                    area.LocalVersion++;
                    db.Update(area);
                }
                await AppCore.CloudSyncAsync().WaitAsync(TimeSpan.FromSeconds(60));
                Assert.Equal(CloudLinkState.LoggedIn, AppCore.CloudLinkState);
                using (var db = new SQLiteConnection(device.OpenDataFilePathName))
                    Assert.Equal(1, db.Table<LocalWob>().First(w => w.Title == "Unnamed Area").CloudVersion);
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                AppCore.CloudLink.ClearAccountCredentials();
            }
        }
    }
}
