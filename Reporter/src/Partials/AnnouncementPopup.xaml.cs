/*
 * Shows an announcement in a popup whose bindings come from a view model built by a factory. For a
 * version announcement, the popup reveals the update button and disables dismissal by background
 * tap. Tapping update picks a store address for the running platform and opens it on the main
 * thread.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Announcement = Engage.Reporter.Core.Models.Api.Announcement;

namespace Reporter.Partials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementPopup
    {
        public AnnouncementPopup(Announcement announcement)
        {
            // This must run first, because it creates named elements such as UpdateButton that the
            // code below uses.
            InitializeComponent();
            var model = Infrastructure.Services.AnnouncementPopupFactory.Create(announcement);
            BindingContext = model;

            // force people to upgrade if this is the version announcement
            if (model.IsVersionAnnouncement)
            {
                UpdateButton.IsVisible = true;
                // Otherwise a tap outside the popup would dismiss it and skip the update prompt.
                CloseWhenBackgroundIsClicked = false;
            }
        }

        void OnOpenStoreClick(object sender, EventArgs e)
        {
            var url = "";
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    url = "itms-apps://itunes.apple.com/us/app/cymeria-engage-reporter/id1447103746?mt=8";
                    break;
                case Device.Android:
                    url = "https://play.google.com/store/apps/details?id=com.cymeria.engage.reporter";
                    break;
            }
            // On platforms other than iOS and Android, url stays empty and the click does nothing.
            if (!string.IsNullOrEmpty(url))
            {
                Device.BeginInvokeOnMainThread(() => { Device.OpenUri(new System.Uri(url)); });
            }
        }
    }
}
