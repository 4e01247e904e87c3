/*
 * Bootstraps the Xamarin.Forms application: it registers services in the SimpleIoc container,
 * configures OneSignal push, picks the first page depending on whether a saved user exists, and
 * starts an asynchronous version check. The constructor's order matters: services are registered
 * before anything is resolved, settings are initialized before CurrentUser is inspected, and the
 * navigation service receives the root page before it becomes MainPage. Static properties hold
 * process-wide state shared by every page, including lazily created helpers and an HTML chart
 * template read once from embedded resources and cached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models.Api;
using Engage.Reporter.Core.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using Reporter.Localized;
using Reporter.Pages;
using Reporter.Partials;
using DewCore.Xamarin.Localization;
using LazyCache;
using LazyCache.Providers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using Reporter.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter
{
    public partial class App : Application
    {
        /// <summary>
        /// Nothing here assigns it, so it stays null until some caller sets it.
        /// </summary>
        public static PeriodSelector PeriodSelector { get; set; }

        /// <summary>
        /// Process-wide, so every page reads and changes the same selection, starting from "daily".
        /// </summary>
        public static string ActivePeriodSelection { get; set; } = "daily";

        public static AppPages ActiveAppPage { get; set; } = AppPages.StartDetail;

        private static ViewModelLocator _locator;
        /// <summary>
        /// Created on first read and reused for the rest of the process.
        /// </summary>
        public static ViewModelLocator Locator => 
            _locator ?? (_locator = new ViewModelLocator());

        private static IAnalyticsService _analytics;
        /// <summary>
        /// Resolved from the container on first read, so it must not be read before
        /// ConfigureServices has registered IAnalyticsService; the resolved instance is then kept
        /// here.
        /// </summary>
        public static IAnalyticsService Analytics =>
            _analytics ?? (_analytics = SimpleIoc.Default.GetInstance<IAnalyticsService>());

        public App()
        {
            InitializeComponent();
            
            _.DefaultCulture = "en-us";

            // Consent is required before initialization, and location sharing is switched off
            // right after it.
            OneSignal.Current.SetRequiresUserPrivacyConsent(true);
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .EndInit();
            
            OneSignal.Current.SetLocationShared(false);

            // Must run before any GetInstance call below; it returns the navigation service,
            // either newly built or already registered.
            var navigationService = ConfigureServices();

            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            // The branch below depends on CurrentUser, so Initialize has to come first.
            settingsService.Initialize();

            NavigationPage mainPage;

            if (settingsService.CurrentUser != null)
            {
                // Locale must be a valid culture name such as "en-GB", otherwise the CultureInfo
                // constructor throws CultureNotFoundException.
                var ci = new CultureInfo(settingsService.CurrentUser.Organisation.Locale);

                // Set the Thread and UI culture to user preferred locale
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;

                //Set the Reporter app language based on the user Organisation saved rule
                _.CultureStringOverride = settingsService.CurrentUser.Organisation.Language;
                _.LoadDictionary();

                mainPage = new NavigationPage(new Start());
            }
            else
            {
                //Default to app based on culture
                _.CultureStringOverride = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().ToString().ToLower();
                // Without a saved user the device culture name is lowercased, e.g. "en-GB" becomes
                // "en-gb", and the app opens on the login page.
                mainPage = new NavigationPage(new LoginPage());
            }

            // The navigation service gets the root NavigationPage before it is shown, so later
            // navigation pushes onto it.
            navigationService.Initialize(mainPage);
            MainPage = mainPage;

            // check for an available version update and announce it
            StartupCheck();
        }

        /// <summary>
        /// The five registrations run unconditionally, while the cache and navigation registrations
        /// first check IsRegistered.
        /// </summary>
        private INavigationService ConfigureServices()
        {
            SimpleIoc.Default.Register<IUserService, UserService>();
            SimpleIoc.Default.Register<ISettingsService, SettingsService>();
            SimpleIoc.Default.Register<IGravatarService, GravatarService>();
            SimpleIoc.Default.Register<IStartupService, StartupService>();
            SimpleIoc.Default.Register<IAnalyticsService, AnalyticsService>();

            RegisterCurrentUserServices();

            // Cache service
            if (!SimpleIoc.Default.IsRegistered<IAppCache>())
            {
                // The factory closure captures this one provider, so every CachingService it
                // creates wraps the same MemoryCache.
                var cacheProvider =
                    new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()));

                SimpleIoc.Default.Register<IAppCache>(() =>
                    new CachingService(cacheProvider));
            }

            return GetNavigationService();
        }

        /// <summary>
        /// Register services when user is logged in
        /// </summary>
        public static void RegisterCurrentUserServices()
        {
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();

            if (settingsService.CurrentUser != null)
            {
                SimpleIoc.Default.Register<IApiService, ApiService>();
                SimpleIoc.Default.Register<ICacheService, CacheService>();
            }
        }

        /// <summary>
        /// Page mappings are configured only on the first call; later calls return the instance
        /// already in the container.
        /// </summary>
        private INavigationService GetNavigationService()
        {
            INavigationService navigationService;

            if (!SimpleIoc.Default.IsRegistered<INavigationService>())
            {
                navigationService = new NavigationService();

                navigationService.Configure(AppPages.App, typeof(App));
                navigationService.Configure(AppPages.LoginPage, typeof(LoginPage));
                navigationService.Configure(AppPages.UserPreferences, typeof(UserPreferences));
                navigationService.Configure(AppPages.InAppBrowser, typeof(InAppBrowser));
                navigationService.Configure(AppPages.Start, typeof(Start));
                navigationService.Configure(AppPages.About, typeof(About));
                navigationService.Configure(AppPages.StartDetail, typeof(StartDetail));
                navigationService.Configure(AppPages.ArticleTopList, typeof(ArticleTopList));
                navigationService.Configure(AppPages.Article, typeof(Pages.Article));

                // The factory returns the captured instance, so the container hands back this same
                // configured object.
                SimpleIoc.Default.Register<INavigationService>(() => navigationService);
            }
            else
            {
                navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            }

            return navigationService;
        }

        /// <summary>
        /// Starts App Center with crash reporting, with the keys for both platforms in one string.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" + "android=YOUR_ANDROID_APP_SECRET",
                typeof(Crashes));
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Takes the resource prefix from the first manifest resource name's first two
        /// dot-separated segments, e.g. "Reporter.Core.Html.LineChart.html" gives "Reporter.Core",
        /// then requests "{prefix}.{sharedFilePath}".
        /// </summary>
        private static string LoadSharedFile(string sharedFilePath)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            var assemblyName = string.Empty;

            foreach (var res in assembly.GetManifestResourceNames())
            {
                var splitted = res.Split('.');
                assemblyName = splitted[0] + "." + splitted[1];
                break;
            }

            var result = string.Empty;
            // GetManifestResourceStream returns null for an unknown name, which makes StreamReader
            // throw; such failures are written to the console and an empty string is returned.
            try
            {
                using (var stream = new StreamReader(assembly.GetManifestResourceStream($"{assemblyName}.{sharedFilePath}")))
                {
                    result = stream.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return result;
        }


        private static string _lineChartHtml;
        public static string LineChartHtml
        {
            get
            {
                // An empty string counts as not loaded, so a failed load is retried on the next
                // read.
                if (!string.IsNullOrEmpty(_lineChartHtml))
                {
                    return _lineChartHtml;
                }
                
                _lineChartHtml = LoadSharedFile("Html.LineChart.html");

                return _lineChartHtml;
            }
            // Assigning null or an empty string makes the next read load the resource again.
            set => _lineChartHtml = value;
        }

        /// <summary>
        /// Fire-and-forget: the continuation runs off the UI thread, so the popup push is
        /// marshalled to the main thread; BuildString must parse as an integer.
        /// </summary>
        public static void StartupCheck()
        {
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            var startupService = SimpleIoc.Default.GetInstance<IStartupService>();
            startupService.GetStartupConfigurationAsync(settingsService.Platform, 
                    int.Parse(AppInfo.BuildString))
                .ContinueWith(task =>
                {
                    try
                    {
                        // Result rethrows a faulted task's exception wrapped in
                        // AggregateException, which the catch below handles.
                        var startupconfig = task.Result;
                        
                        // The announcement is shown only when an update is reported and no other
                        // popup is open, so it never stacks over another popup.
                        if (startupconfig?.VersionUpdate != null && PopupNavigation.Instance.PopupStack.Count == 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PopupNavigation.Instance.PushAsync(
                                    new AnnouncementPopup(startupconfig.VersionUpdate));
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only written to the console; the user sees nothing.
                        Console.WriteLine($"Error => {e}");
                    }
                });
        }
    }
}
