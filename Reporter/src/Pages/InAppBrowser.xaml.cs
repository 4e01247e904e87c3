/*
 * Binds this Xamarin.Forms page to the browser view model from App.Locator and logs a page-view
 * analytics event, tagged with that model's page title, each time the page appears.
 */
using Reporter.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppBrowser : ContentPage
    {
        /// <summary>
        /// Expression-bodied, so App.Locator is read again on every access.
        /// </summary>
        private InAppBrowserViewModel _vm => App.Locator.InAppBrowserViewModel;
	    public InAppBrowser ()
		{
			InitializeComponent ();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The title is read when the page appears, so the event carries its current value.
            App.Analytics.TrackEvent("PageView.Browser", new Dictionary<string, object> { { "Page", _vm.WebviewPageTitle } });
        }
    }
}
