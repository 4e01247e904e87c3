/*
 * Checks the settings an organisation derives from its locale and how Helpers.FormatTimeSpan
 * renders a number of seconds.
 */
using Engage.Reporter.Core;
using Engage.Reporter.Core.Authentication;
using Xunit;

namespace EngageReporter.Tests.Core
{
    public class RulesTests
    {
        [Theory]
        [InlineData("sv-SE", "sv", "Europe/Stockholm", "MM-dd")]
        [InlineData("fi-FI", "fi", "Europe/Helsinki", "d.M")]
        [InlineData("en-GB", "en", "GMT", "dd/MM")]
        public void OrganisationLocaleGivesLanguageTimeZoneAndDayMonthFormat(string locale, string language, string timeZone, string dayMonth)
        {
            // Language, time zone and day-month format all come from the locale.
            var organisation = new Organisation("demo-english", locale);

            Assert.Equal(language, organisation.Language);
            Assert.Equal(timeZone, organisation.TimeZone);
            Assert.Equal(dayMonth, organisation.DayMonthDateFormat);
        }

        // Below one day the hours show; from exactly one day on the days show.
        [Theory]
        [InlineData(3661, "01:01:01")]
        [InlineData(86400, "1d00:00")]
        [InlineData(90000, "1d01:00")]
        public void FormatTimeSpanSwitchesToDaysFromOneDay(double seconds, string expected)
        {
            // 3661 s is 1 h 1 min 1 s, which gives "01:01:01"; 86400 s is exactly one day, which
            // gives "1d00:00"; 90000 s is one day plus one hour, which gives "1d01:00"; "d" is the
            // text placed after the day count.
            Assert.Equal(expected, Helpers.FormatTimeSpan(seconds, "d"));
        }
    }
}
