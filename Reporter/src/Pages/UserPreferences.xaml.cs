/*
 * Settings page bound to a view model from App.Locator: push settings load when the page is built,
 * save whenever it disappears, and each appearance logs a page-view event.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Reporter.ViewModels;

namespace Reporter.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserPreferences : ContentPage
    {
        UserPreferencesViewModel _VM => App.Locator.UserPreferencesViewModel;

        public UserPreferences()
        {
            InitializeComponent();
            BindingContext = _VM;
            // Runs once per page instance, so showing the page again does not reload the settings.
            _VM.FetchPushSettings();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _VM.SavePushSettings();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Analytics.TrackEvent("PageView.Settings");
        }

    }
}
