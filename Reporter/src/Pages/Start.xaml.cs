/*
 * Hosts a master-detail shell that turns menu taps into page keys for the detail navigation, and
 * registers the device for OneSignal push when constructed. The menu ids "start" and "about" map
 * to pages. "logout" asks for confirmation and returns no page, so the selection and the detail
 * page stay as they are. When OneSignal reports its ids, the player id is sent to the API, and it
 * is saved on the current user only after that call succeeds.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using Reporter.Infrastructure.Services;
using Reporter.Infrastructure.Enums;
using Engage.Reporter.Core.Authentication;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Services;
using Device = Xamarin.Forms.Device;
using DewCore.Xamarin.Localization;
using Xamarin.Essentials;
using Com.OneSignal;
using Engage.Reporter.Core.Models.Api;

namespace Reporter.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Start : MasterDetailPage
    {
        /// <summary>
        /// Resolved from the IoC container on every access rather than cached in a field.
        /// </summary>
        private INavigationService NavigationService { get => SimpleIoc.Default.GetInstance<INavigationService>(); }

        public Start()
		{
            InitializeComponent();

            // This has to follow InitializeComponent, which creates MasterPage.
            MasterPage.ListView.ItemTapped += ListViewOnItemTapped;

            OneSignal.Current.UserDidProvidePrivacyConsent(true);
            // Privacy consent is granted before the ids are requested.
            OneSignal.Current.IdsAvailable((playerId, pushToken) => UpdatePushSettings(playerId, pushToken));
        }

        void ListViewOnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a StartMenuItem are ignored.
            if (!(e.Item is StartMenuItem item))
                return;

            var key = GetPageKey(item.Id);
            if (key != AppPages.NoAppPage)
            {
                MasterPage.ChangeSelection(item);
                NavigationService.NavigateDetail(key);
            }
        }

        AppPages GetPageKey(string pageId)
        {
            switch (pageId)
            {
                case "start":
                    return AppPages.StartDetail;
                case "logout":
                    // The alert is not awaited. Its continuation can run off the UI thread, so
                    // logout is marshalled back to the main thread, while this method falls
                    // through to NoAppPage at once.
                    Application.Current.MainPage.DisplayAlert(_.GetString("Logout"), _.GetString("Do you wish to logout?"), _.GetString("Yes"), _.GetString("No"))
                        .ContinueWith(answer =>
                        {
                            if (answer.Result)
                                Device.BeginInvokeOnMainThread(() => { App.Locator.LoginViewModel.LogoutExecute(""); });
                        });
                    break;
                case "about":
                    return AppPages.About;
            }

            return AppPages.NoAppPage;
        }

        private void UpdatePushSettings(string playerId, string pushToken)
        {
            var settings = SimpleIoc.Default.GetInstance<ISettingsService>();

            var user = settings.CurrentUser;
            var pushIsEnabled = settings.PushEnabled;

            // Skips demo users, devices without internet access, and player ids that are already
            // stored on the user, so an unchanged id makes no API call.
            if (user.IsDemoUser || Connectivity.NetworkAccess != NetworkAccess.Internet || (!string.IsNullOrEmpty(user.PushPlayerId) && user.PushPlayerId.Equals(playerId))) return;

            var api = SimpleIoc.Default.GetInstance<IApiService>();

            api.UpdatePushSettings(new PushSettings
            {
                Enabled = pushIsEnabled,
                PlayerId = playerId,
                OrganisationId = user.Organisation.Id,
                Email = user.Email
            }).ContinueWith(task =>
            {
                // The user is saved only on success, so a failed call leaves PushPlayerId
                // unchanged and a later ids callback will try again.
                if (task.IsCompletedSuccessfully)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        user.PushPlayerId = playerId;
                        settings.PushEnabled = pushIsEnabled;
                        settings.SaveCurrentUser(user);
                    });
            });
        }
    }
}
