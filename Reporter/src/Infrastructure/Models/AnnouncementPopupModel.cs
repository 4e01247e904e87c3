/*
 * Popup display data that AnnouncementPopupFactory fills from an announcement: text, resolved
 * colours and a version-announcement flag.
 */
using Xamarin.Forms;

namespace Reporter.Infrastructure.Models
{
    public class AnnouncementPopupModel
    {
        public string Subject { get; set; }

        public string Message { get; set; }

        public Color BackgroundColor { get; set; }

        public Color FontColor { get; set; }

        public bool IsVersionAnnouncement { get; set; }
    }
}
