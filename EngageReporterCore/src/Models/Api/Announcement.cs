/*
 * Announcement data with fixed hex colour strings for display. VersionAnnouncement hides both
 * colour properties with new, so the value returned depends on the static type through which the
 * object is read.
 */
using System;

namespace Engage.Reporter.Core.Models.Api
{
    public class Announcement
    {
        public int Id { get; set; }

        public DateTime PublishDate { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public string BackgroundColorHex => "d9edf7";

        public string FontColorHex => "31708f";
    }

    public class VersionAnnouncement : Announcement
    {
        public new string BackgroundColorHex => "fcf8e3";

        public new string FontColorHex => "8a6d3b";
    }
}
