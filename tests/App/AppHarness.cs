/*
 * Each test gets its own temporary preferences file and points both API base addresses at
 * serverAddress through process-wide environment variables, then redirects standard output into
 * Output. Because those variables, the console and the app's statics are shared by the whole
 * process, the assembly attribute below runs tests one at a time. Start is the call that launches
 * the app; it may be called several times in one test, and each call resets the screen, popup
 * stack, container and App statics but keeps the preferences file. The helpers find a control by
 * its text and send a console command to it. Dispose undoes the environment and output changes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using ConsolePlatform;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EngageReporter.Tests.App
{
    /// <summary>
    /// Starts the app as the start program does, on the console platform, with a fresh preferences
    /// file and container, and drives it through its controls. Tracker lines are captured.
    /// </summary>
    public abstract class AppHarness : IDisposable
    {
        /// <summary>
        /// Read once, when the type loads, so each Start can put back the culture that an earlier
        /// sign-in switched, for example to sv-SE.
        /// </summary>
        private static readonly CultureInfo StartCulture = CultureInfo.CurrentCulture;
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();
        protected readonly string Preferences = Path.Combine(Path.GetTempPath(), "engage-app-" + Guid.NewGuid() + ".json");

        /// <summary>
        /// The environment variables are set before any Start, so every launch in this test reads
        /// this preferences file and this server address.
        /// </summary>
        protected AppHarness(string serverAddress = "http://127.0.0.1:1")
        {
            Environment.SetEnvironmentVariable("ENGAGE_PREFERENCES_FILE", Preferences);
            Environment.SetEnvironmentVariable("ENGAGE_AUTH_API_BASE", serverAddress);
            Environment.SetEnvironmentVariable("ENGAGE_API_BASE", serverAddress);
            // From here on, all standard output, including the tracker stub's lines, goes to
            // Output until Dispose puts the saved writer back.
            Console.SetOut(Output);
        }

        /// <summary>A restart: the container and the app's statics are new, the preferences stay.</summary>
        protected string Start()
        {
            ConsoleScreen.Init();
            ConsoleScreen.Quiet = TimeSpan.FromSeconds(2);
            // PopupNavigation.Instance is static and the stub offers no way to clear it, so its
            // private _stack list is emptied by reflection; otherwise popups from an earlier Start
            // would still be drawn over the new screen.
            var popups = typeof(PopupNavigation).GetField("_stack", BindingFlags.NonPublic | BindingFlags.Instance);
            ((System.Collections.IList)popups.GetValue(PopupNavigation.Instance)).Clear();
            SimpleIoc.Default.Reset();
            // These private static fields of App are set to null so that they do not carry over
            // from an earlier Start in the same process.
            foreach (var name in new[] { "_locator", "_analytics" })
            {
                typeof(Reporter.App).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            // The period choice is static, so it goes back to daily here; otherwise a test that
            // tapped Weekly would start the next launch on the weekly view.
            Reporter.App.ActivePeriodSelection = "daily";
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = StartCulture;
            Reporter.Host.Program.Start();
            ConsoleScreen.Settle();
            return ConsoleScreen.Render();
        }

        protected static string Do(string command) => ConsoleScreen.Execute(command);

        /// <summary>
        /// When no control matches, the test fails with the whole rendered screen in the message; a
        /// result of zero or less counts as no match.
        /// </summary>
        protected static int Find(string text)
        {
            var number = ConsoleScreen.Find(text);
            Assert.True(number > 0, $"no control with \"{text}\" on:\n{ConsoleScreen.Render()}");
            return number;
        }

        /// <summary>
        /// Each helper turns a control's text into its number and sends a command such as "tap 3"
        /// or "type 2 secret1", returning the screen that follows.
        /// </summary>
        protected static string Tap(string text) => Do($"tap {Find(text)}");

        protected static string Type(string text, string value) => Do($"type {Find(text)} {value}");

        protected static string Pick(string text, int index) => Do($"pick {Find(text)} {index}");

        protected string SignIn(string email, string password)
        {
            Start();
            Type("E-mail", email);
            var screen = Tap("Continue");
            // The organisation choice appears only when the demo organisations are listed; index 1
            // is demo-swedish, by the order 0 demo-english, 1 demo-swedish, 2 demo-finnish that
            // the tests check.
            if (screen.Contains("demo-english"))
            {
                Pick("Choose organisation", 1);
            }
            Type("Password", password);
            // The quotes match the button text "OK" exactly, not any control whose text merely
            // contains OK.
            return Tap("\"OK\"");
        }

        protected string SignInDemo() => SignIn("demo@demo.com", "secret1");

        public virtual void Dispose()
        {
            Console.SetOut(_console);
            // A test may set ENGAGE_NETWORK_ACCESS to None to act as if offline; the Connectivity
            // stub reads it on each access, so it is cleared here to keep later tests online.
            Environment.SetEnvironmentVariable("ENGAGE_NETWORK_ACCESS", null);
            File.Delete(Preferences);
        }
    }
}
