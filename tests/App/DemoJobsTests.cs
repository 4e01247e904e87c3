/*
 * Each test launches the app through AppHarness, usually signed in as the demo user, and drives
 * the console screen by the text of its controls. Assertions search the rendered screen text, such
 * as "Page: X" markers, labels, buttons marked "(disabled)", list rows and the chart's populate
 * script call. Some tests also search Output for the lines the tracker stub writes. A second Start
 * within one test keeps the preferences file, so it shows what the app keeps across a restart.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EngageReporter.Tests.App
{
    /// <summary>
    /// The app's jobs with the demo organisations, driven through its pages as a user would.
    /// </summary>
    public class DemoJobsTests : AppHarness
    {
        [Fact]
        public void StartShowsLoginWithoutUserAndOverviewWithSavedUser()
        {
            // The new preferences file holds no user, so the login page comes first; the second
            // Start keeps the file that sign-in wrote and goes straight to the overview.
            Assert.Contains("Page: LoginPage", Start());
            SignInDemo();

            var restarted = Start();

            Assert.Contains("Page: StartDetail", restarted);
        }

        [Fact]
        public void DemoSignInChecksInputAndOpensOverviewInOrganisationCulture()
        {
            Start();
            // An address with nothing after the dot-less domain leaves Continue disabled, and
            // tapping it anyway stays on a screen where it is still disabled.
            Assert.Contains("Button \"Continue\" (disabled)", Type("E-mail", "demo@demo"));
            var organisations = Tap("Continue");
            Assert.Contains("Button \"Continue\" (disabled)", organisations);

            // Joining the two renders lets one Contains search both the screen after typing and
            // the screen after tapping.
            organisations = Type("E-mail", "demo@demo.com") + Tap("Continue");
            Assert.Contains("0 demo-english, 1 demo-swedish, 2 demo-finnish", organisations);
            Pick("Choose organisation", 1);
            // Worked case: a five-character password leaves OK disabled, while a six-character one
            // lets the tap through to the overview.
            Assert.Contains("Button \"OK\" (disabled)", Type("Password", "12345"));
            var overview = Type("Password", "123456") + Tap("\"OK\"");

            Assert.Contains("Page: StartDetail", overview);
            // Picking demo-swedish switches the current culture, so the date label must use the
            // Swedish short date, and the Login tracker line carries the organisation in its site.
            Assert.Equal("sv-SE", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Label: " + DateTime.Now.ToString("d", new CultureInfo("sv-SE")), overview);
            Assert.Contains("tracker: Login user=demo.user@example.com site=app:reporter:demo-swedish", Output.ToString());
        }

        [Fact]
        public void OverviewShowsFiguresChartAndTilesAndRefreshes()
        {
            var overview = SignInDemo();

            Assert.Contains("Label: Engagement today", overview);
            // The first chart label 00:00 matches the default daily period that Start sets.
            Assert.Contains("script: populate('{\"labels\":[\"00:00\"", overview);
            // Six KPI tiles are expected, each a tap target whose text has its caption between " |
            // " separators.
            Assert.Equal(6, Regex.Matches(overview, @"\] Tap: .* \| (PURCHASES|VIEWS|USER VIEWS|READS VS VIEWS|INTERACTIONS|TIME SPENT) \|").Count);
            // Page views are counted before the refresh, so the check holds however many the
            // sign-in already logged; Refresh must log exactly one more.
            var views = Count("tracker: PageView.Overview");

            Tap("Refresh");

            Assert.Equal(views + 1, Count("tracker: PageView.Overview"));
        }

        [Fact]
        public void PeriodTabsReloadTheOverview()
        {
            SignInDemo();

            // The "Tap: " prefix picks the tab's tap target rather than a label with the same
            // word.
            var weekly = Tap("Tap: Weekly");
            Assert.Contains("Label: Engagement last seven days", weekly);
            // For the weekly period the chart's first label is the date seven days back in MM-dd
            // form.
            Assert.Contains("populate('{\"labels\":[\"" + DateTime.Now.AddDays(-7).ToString("MM-dd"), weekly);

            Assert.Contains("Label: Engagement yesterday", Tap("Tap: Yesterday"));
        }

        [Fact]
        public void KpiTileOpensRankedTopListAndArticleAndBack()
        {
            SignInDemo();

            var topList = Tap("| VIEWS |");
            Assert.Contains("Page: ArticleTopList", topList);
            Assert.Contains("Label: VIEWS", topList);
            // Every row ends with its view count after a pipe; there must be more than one row,
            // sorted from most to fewest views.
            var views = Regex.Matches(topList, @"Row: .* \| (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.True(views.Count > 1);
            Assert.Equal(views.OrderByDescending(v => v), views);
            // The greedy group takes the first row's text up to its last " | ", which is the
            // article title used to open it.
            var title = Regex.Match(topList, @"Row: (.*) \| ").Groups[1].Value;

            var article = Tap("Row: " + title);
            Assert.Contains("Page: Article", article);
            Assert.Contains("Label: " + title, article);
            Assert.Contains("script: populate('{\"labels\":", article);
            Assert.Contains("Label: VIEWS", article);

            // The escaped glyph codes are the icon texts as the screen shows them; by this test
            // the first leads back to the top list and the second back to the overview.
            Assert.Contains("Page: ArticleTopList", Tap("\\uE801"));
            Assert.Contains("Page: StartDetail", Tap("\\uE960"));
        }

        [Fact]
        public void MenuOpensAboutAndOverviewAndAvatarOpensPreferences()
        {
            SignInDemo();

            // This glyph opens the side menu, whose rows include Overview, About and Logout.
            var menu = Tap("\\uE98F");
            Assert.Contains("Row: Overview", menu);
            Assert.Contains("Row: Logout", menu);
            var about = Tap("Row: About");
            Assert.Contains("Page: About", about);
            Assert.Contains("Label: Application version: ", about);

            Tap("\\uE98F");
            Assert.Contains("Page: StartDetail", Tap("Row: Overview"));
            // The avatar has no text of its own, so it is found by the "(CircleImage)" text the
            // screen shows for it.
            Assert.Contains("Page: UserPreferences", Tap("(CircleImage)"));
        }

        [Fact]
        public void PreferencesAreKeptOnLeaving()
        {
            SignInDemo();
            Tap("(CircleImage)");

            // After one toggle the single switch must read off once the page is left and reopened,
            // so the change was saved on leaving.
            Do($"toggle {Find("Switch")}");
            Tap("\\uE960");

            Assert.Contains("Switch: off", Tap("(CircleImage)"));
            Assert.Contains("tracker: PageView.Settings", Output.ToString());
        }

        [Fact]
        public void AboutLinksOpenTheInAppBrowser()
        {
            SignInDemo();
            Tap("\\uE98F");
            Tap("Row: About");

            var browser = Tap("Documentation");

            Assert.Contains("Label: Documentation", browser);
            Assert.Contains("WebView: https://docs.example/engage/reporter/", browser);
            // This glyph closes the in-app browser and returns to the page that opened it.
            Assert.Contains("Page: About", Tap("\\uE82C"));
        }

        [Fact]
        public void TermsOnLoginPageOpensTheInAppBrowser()
        {
            Start();
            Type("E-mail", "demo@demo.com");
            Tap("Continue");

            var browser = Tap("terms of use");

            Assert.Contains("WebView: https://docs.example/engage/reporter/terms/", browser);
            // Closing the browser here must return to the login page, not to the overview.
            Assert.Contains("Page: LoginPage", Tap("\\uE82C"));
        }

        [Fact]
        public void LogoutAsksAndReturnsToLogin()
        {
            SignInDemo();
            Tap("\\uE98F");
            var alert = Tap("Row: Logout");
            Assert.Contains("Do you wish to logout?", alert);
            // Answering No must close the alert and leave no other alert on screen.
            Assert.DoesNotContain("Alert:", Tap("No"));

            Tap("Row: Logout");
            Assert.Contains("Page: LoginPage", Tap("Yes"));
            Assert.Contains("tracker: Logout", Output.ToString());
            // A restart after Yes still lands on login, so logging out also removed the saved user
            // from the preferences file.
            Assert.Contains("Page: LoginPage", Start());
        }

        [Fact]
        public void ChartTemplateLoads()
        {
            // Read without calling Start; the template must still hold the line border colour
            // placeholder at this point.
            var html = Reporter.App.LineChartHtml;

            Assert.Contains("function populate(dataJson, optionsJson)", html);
            Assert.Contains("{ENGAGE.CHART.LINEBORDERCOLOR}", html);
        }

        /// <summary>
        /// Counts literal matches in everything captured so far; Regex.Escape keeps the dots in the
        /// text from matching any character.
        /// </summary>
        private int Count(string text) => Regex.Matches(Output.ToString(), Regex.Escape(text)).Count;
    }
}
