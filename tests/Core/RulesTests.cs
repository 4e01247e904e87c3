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
            var organisation = new Organisation("demo-english", locale);

            Assert.Equal(language, organisation.Language);
            Assert.Equal(timeZone, organisation.TimeZone);
            Assert.Equal(dayMonth, organisation.DayMonthDateFormat);
        }

        // Exactly one day still prints as hours, which wrap to 00:00:00; past a day the days show.
        [Theory]
        [InlineData(3661, "01:01:01")]
        [InlineData(86400, "00:00:00")]
        [InlineData(90000, "1d01:00")]
        public void FormatTimeSpanSwitchesToDaysPastOneDay(double seconds, string expected)
        {
            Assert.Equal(expected, Helpers.FormatTimeSpan(seconds, "d"));
        }
    }
}
