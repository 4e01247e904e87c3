/*
 * Drives the app end to end against a local Engage server built from the server's default data
 * file, covering online sign-in, server figures, the no-data banner, push registration and logout.
 * Each test instance starts its own server in the constructor, hands its first URL to the harness,
 * and stops it in Dispose after the harness is disposed. Network loss is simulated through
 * ENGAGE_NETWORK_ACCESS, which the tests reset to null so that later steps reach the server again.
 */
using System;
using System.IO;
using System.Linq;
using ConsolePlatform;
using Engage.Reporter.Core.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace EngageReporter.Tests.App
{
    /// <summary>
    /// The app's online jobs against the stand-in Engage server on a free loopback port, whose data
    /// file's latest build is the one the test host reports, so no version announcement shows.
    /// </summary>
    public class OnlineJobsTests : AppHarness
    {
        /// <summary>
        /// Sign-in address used by most tests; with password engage123 the sign-in succeeds, and it
        /// leads to a single organisation.
        /// </summary>
        private const string Anna = "anna.lind@engage-news.example";
        private readonly WebApplication _server;

        /// <summary>
        /// Starts the server before the harness exists by chaining to the private constructor, with
        /// the latest build set to the host's own build.
        /// </summary>
        public OnlineJobsTests() : this(StartServer(Xamarin.Essentials.AppInfo.BuildString))
        {
        }

        /// <summary>
        /// The base gets the first listening URL, which is only known once the server has started.
        /// </summary>
        private OnlineJobsTests(WebApplication server) : base(server.Urls.First())
        {
            _server = server;
        }

        private static WebApplication StartServer(string latestBuild)
        {
            var data = Path.GetTempFileName();
            // Copies the default data file to a temp file and rewrites the android build entry; if
            // the exact text "\"android\": 42" is absent, Replace changes nothing and the file
            // keeps its own value.
            File.WriteAllText(data, File.ReadAllText(EngageServer.Server.DefaultDataFile).Replace("\"android\": 42", "\"android\": " + latestBuild));
            // Port 0 lets the system pick a free port, and waiting on StartAsync makes the URL
            // usable before the constructor reads it.
            var server = EngageServer.Server.Create(data, 0);
            server.StartAsync().Wait();
            return server;
        }

        [Fact]
        public void StartBelowLatestBuildShowsVersionAnnouncement()
        {
            // A latest build one above the host's, e.g. host build 57 gives 58, so the app sees
            // itself as outdated; the build string must parse as an integer.
            var server = StartServer((int.Parse(Xamarin.Essentials.AppInfo.BuildString) + 1).ToString());
            // Points the app's auth API base at this second server instead of the constructor's,
            // before Start reads it.
            Environment.SetEnvironmentVariable("ENGAGE_AUTH_API_BASE", server.Urls.First());

            var start = Start();

            Assert.Contains("Popup: AnnouncementPopup", start);
            Assert.Contains("Label: New version available", start);
            server.StopAsync().Wait();
        }

        [Fact]
        public void OnlineSignInFindsOrganisationAndReportsFailures()
        {
            Start();
            Type("E-mail", "nobody@engage-news.example");
            // An unknown address gets the not-found label and stays on the e-mail step.
            Assert.Contains("Label: No organisation found for this e-mail.", Tap("Continue"));

            Type("E-mail", Anna);
            // "None" makes the app see no network, so Continue reports that instead of calling the
            // server; setting null restores access.
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", "None");
            Assert.Contains("Label: No network. Enable network to continue.", Tap("Continue"));
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", null);

            var found = Tap("Continue");
            // The address maps to one organisation, so no picker is offered.
            Assert.DoesNotContain("Picker", found);
            Type("Password", "wrong-password");
            Assert.Contains("Label: Login failed. Check your password and try again.", Tap("\"OK\""));

            Type("Password", "engage123");
            // The correct password signs in, and the "64" label comes from the server's data.
            Assert.Contains("Label: 64", Tap("\"OK\""));
        }

        [Fact]
        public void OverviewTopListAndArticleShowServerFigures()
        {
            Assert.Contains("Label: Anna Lind", SignIn(Anna, "engage123"));
            // The overview renders the views tile with the server's total.
            Assert.Contains("Tap: 2460 | VIEWS |", ConsoleScreen.Render());

            var topList = Tap("| VIEWS |");
            // Row [4] of the views top list carries this article and its count.
            Assert.Contains("[4] Row: Ny bro över älven klar i höst | 940", topList);

            // Opening the row shows the article page under the same title.
            Assert.Contains("Label: Ny bro över älven klar i höst", Tap("Row: Ny bro"));
        }

        [Fact]
        public void MissingFiguresShowTheNoDataBanner()
        {
            // This account's figures are missing, so the yesterday tab must show the banner.
            SignIn("mikko.virtanen@uutiset.example", "engage456");

            Assert.Contains("No data available right now. Pull to refresh.", Tap("Tap: Yesterday"));
            var topList = Tap("| VIEWS |");
            Assert.Contains("No articles found for this period.", topList);
            // No error line means missing figures are handled as empty, not as a failure.
            Assert.DoesNotContain("error:", topList);
        }

        [Fact]
        public void PushPlayerIsRegisteredAndPreferencesAreKeptOnTheServer()
        {
            SignIn(Anna, "engage123");
            // Push registration finishes after sign-in, so the UI loop is pumped for up to 10
            // seconds until a fresh SettingsService sees a stored player id.
            Assert.True(ConsoleScreen.PumpUntil(() => new SettingsService().CurrentUser.PushPlayerId != null, TimeSpan.FromSeconds(10)));

            var preferences = Tap("(CircleImage)");
            Assert.Contains("Switch: on", preferences);
            // Toggles the switch found on the preferences page, then picks index 3 of the time
            // picker.
            Do($"toggle {Find("Switch")}");
            Pick("Select a time", 3);
            Tap("\\uE960");

            // Reopening reads the preferences back, so off and the evening time show only if they
            // were kept; the output must also log the disabled-push tracker event.
            preferences = Tap("(CircleImage)");
            Assert.Contains("Switch: off", preferences);
            Assert.Contains(": Evening (18:00)", preferences);
            Assert.Contains("tracker: PushSettings.Disabled", Output.ToString());
        }

        [Fact]
        public void PreferencesOpenedWithoutNetworkAreNotLeftBusy()
        {
            SignIn(Anna, "engage123");
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", "None");

            // Opening preferences offline must not leave the busy indicator showing.
            Assert.DoesNotContain("Busy", Tap("(CircleImage)"));
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", null);
            // With network back, leaving preferences returns to the overview page without error.
            var overview = Tap("\\uE960");

            Assert.Contains("Page: StartDetail", overview);
            Assert.DoesNotContain("error:", overview);
        }

        [Fact]
        public void LogoutRemovesThePushPlayerOnTheServer()
        {
            SignIn(Anna, "engage123");
            var settings = new SettingsService();
            // Waits for the player id as above, then asks the server directly through a separate
            // ApiService to confirm the player is registered.
            Assert.True(ConsoleScreen.PumpUntil(() => settings.CurrentUser.PushPlayerId != null, TimeSpan.FromSeconds(10)));
            var user = settings.CurrentUser;
            var api = new ApiService(settings);
            Assert.NotNull(api.GetPushSettings(user.Organisation.Id, user.Email, user.PushPlayerId).Result);

            // Logs out through the menu icon, the Logout row and the Yes confirmation.
            Tap("\\uE98F");
            Tap("Row: Logout");
            Assert.Contains("Page: LoginPage", Tap("Yes"));

            // Removal may finish after the login page shows, so the server is polled until it
            // answers null for this player.
            Assert.True(ConsoleScreen.PumpUntil(() => api.GetPushSettings(user.Organisation.Id, user.Email, user.PushPlayerId).Result == null, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void OnlineSignInAfterDemoLogoutShowsServerFigures()
        {
            // A demo session is signed in and logged out first, and the later online sign-in must
            // still show the server figure.
            SignInDemo();
            Tap("\\uE98F");
            Tap("Row: Logout");
            Tap("Yes");

            Type("E-mail", Anna);
            Tap("Continue");
            Type("Password", "engage123");

            Assert.Contains("Label: 64", Tap("\"OK\""));
        }

        public override void Dispose()
        {
            // The harness is disposed before the server stops.
            base.Dispose();
            _server.StopAsync().Wait();
        }
    }
}
