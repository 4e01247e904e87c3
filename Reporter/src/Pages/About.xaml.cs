/*
 * Shows the app version and opens documentation, terms or support links in the in-app browser
 * page. Each command loads a settings URL and a localized title into the shared browser view
 * model, then navigates to that page.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using Engage.Reporter.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using static DewCore.Xamarin.Localization._;

namespace Reporter.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private INavigationService _navigationService => SimpleIoc.Default.GetInstance<INavigationService>();
        private ISettingsService _settingsService => SimpleIoc.Default.GetInstance<ISettingsService>();

        public About()
        {
            InitializeComponent();
            // The page binds to itself, so XAML binds directly to Appversion and the commands.
            BindingContext = this;
        }

        public string Appversion => $"Application version: {AppInfo.VersionString} ({AppInfo.BuildString})";

        /// <summary>
        /// A new Command is created each time the property is read.
        /// </summary>
        public ICommand OpenDocumentationCommand => new Command(() =>
        {
            // Populate runs before navigation so the browser page has its URL and title when it
            // opens.
            App.Locator.InAppBrowserViewModel.Populate(_settingsService.DocumentationUrl, GetString(nameof(Translations.Documentation)));
            OpenInAppBrowser();
            return;
        });

        public ICommand OpenTermsCommand => new Command(() =>
        {
            App.Locator.InAppBrowserViewModel.Populate(_settingsService.TermsUrl, GetString(nameof(Translations.Terms)));
            OpenInAppBrowser();
            return;
        });

        public ICommand OpenSupportCommand => new Command(() =>
        {
            App.Locator.InAppBrowserViewModel.Populate(_settingsService.SupportUrl, GetString(nameof(Translations.Support)));
            OpenInAppBrowser();
            return;
        });

        private void OpenInAppBrowser()
        {
	        _navigationService.NavigateTo(AppPages.InAppBrowser);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Logs a page view every time the page appears, not just on first creation.
            App.Analytics.TrackEvent("PageView.About");
        }
    }
}
