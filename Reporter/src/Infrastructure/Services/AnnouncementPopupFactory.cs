/*
 * Builds the popup model from an API announcement, turning its hex colour strings into
 * Xamarin.Forms colours with Color.FromHex.
 */
using Engage.Reporter.Core.Models.Api;
using Reporter.Infrastructure.Models;
using Xamarin.Forms;

namespace Reporter.Infrastructure.Services
{
    public static class AnnouncementPopupFactory
    {
        /// <summary>
        /// VersionAnnouncement hides the base colours with `new`, so they are read through a
        /// VersionAnnouncement reference.
        /// </summary>
        public static AnnouncementPopupModel Create(Announcement announcement)
        {
            // as gives null for a plain Announcement, and then each ?? falls back to the base
            // colour; the base colour is also used when a VersionAnnouncement's own value is null.
            var versionAnnouncement = announcement as VersionAnnouncement;
            return new AnnouncementPopupModel
            {
                Subject = announcement.Subject,
                Message = announcement.Message,
                BackgroundColor = Color.FromHex(versionAnnouncement?.BackgroundColorHex ?? announcement.BackgroundColorHex),
                FontColor = Color.FromHex(versionAnnouncement?.FontColorHex ?? announcement.FontColorHex),
                IsVersionAnnouncement = versionAnnouncement != null
            };
        }
    }
}
