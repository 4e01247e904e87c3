using System;

namespace Engage.Reporter.Core
{
    public static class Helpers
    {
        /// <summary>
        /// Threshold for switching to the day format; from exactly one day (86400 seconds) on the
        /// days show, since hh:mm:ss would wrap to 00:00:00.
        /// </summary>
        const int DayInSeconds = 24 * 60 * 60;
        public static String FormatTimeSpan(double timespent, string dayAbbreviation) {
            var timespan = TimeSpan.FromSeconds(timespent);
            // From one day on the hours wrap, so 90000 seconds prints as "1d01:00" with
            // dayAbbreviation "d" instead of losing the day.
            if (timespent >= DayInSeconds)
            {
                return timespan.ToString($@"d'{dayAbbreviation}'hh\:mm");
            }
            return timespan.ToString(@"hh\:mm\:ss");
        }
    }
}
