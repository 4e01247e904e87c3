using System;
using System.Globalization;
using ConsolePlatform;
using Reporter.Interfaces;
using Reporter.Localized;
using Xamarin.Forms;

namespace Reporter.Host
{
    /// <summary>
    /// The app's start on this machine, doing what its phone platform project does: starts the
    /// console platform, registers the app's platform services, creates the App and sends it start.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Start();
            ConsoleScreen.Run(Console.In, Console.Out);
        }

        public static App Start()
        {
            ConsoleScreen.Init();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IWebViewBaseUrl, WebViewBaseUrl>();
            var app = new App();
            app.SendStart();
            return app;
        }

        private class Localize : ILocalize
        {
            public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentCulture;
        }

        private class WebViewBaseUrl : IWebViewBaseUrl
        {
            public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
        }
    }
}
