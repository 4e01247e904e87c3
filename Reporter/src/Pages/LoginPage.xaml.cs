/*
 * Login screen bound to the login view model shared through App.Locator; it blanks that model's
 * fields when built and, while shown, sends orientation messages through MessagingCenter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = App.Locator.LoginViewModel;
            // The view model is shared, so fields left from an earlier page would otherwise show;
            // each new page sets them to empty strings.
            App.Locator.LoginViewModel.Organisation = "";
            App.Locator.LoginViewModel.Email = "";
            App.Locator.LoginViewModel.Password = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, "preventLandScape");
            // Runs on every appearance, not only the first.
            App.Analytics.Initialize();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the message sent in OnAppearing.
            MessagingCenter.Send(this, "allowLandScapePortrait");
        }
    }
}
