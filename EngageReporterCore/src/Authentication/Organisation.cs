/*
 * Models the signed-in reporter, their organisation and its Cognito pool. The organisation derives
 * a language, a time zone and a day-month date pattern from its locale string, which is expected
 * in "language-REGION" form, e.g. "sv-SE". CurrentReporterUser adds the push player id and the
 * demo check.
 */
using System.Globalization;

namespace Engage.Reporter.Core.Authentication
{
    public class Cognito
    {
        public string PoolId { get; set; }
    }

    public class Organisation
    {
        public Organisation(string id, string locale)
        {
            Id = id;
            Locale = locale;
        }

        public string Id { get; set; }

        public string Locale { get; set; }

        /// <summary>
        /// For example, "sv-SE" gives "sv". A locale without a hyphen returns the whole string
        /// lowercased.
        /// </summary>
        public string Language => Locale.Split('-')[0].ToLower();

        public string TimeZone
        {
            get
            {
                string timeZoneId = "GMT";

                // Reads the part after the first hyphen, so a locale without one throws
                // IndexOutOfRangeException. Only SE and FI map to named zones; anything else, e.g.
                // "en-GB", stays "GMT".
                switch (Locale.Split('-')[1])
                {
                    case "SE":
                        timeZoneId = "Europe/Stockholm";
                        break;

                    case "FI":
                        timeZoneId = "Europe/Helsinki";
                        break;
                }

                return timeZoneId;
            }
        }

        /// <summary>
        /// Caches the derived pattern after the first read. It is not reset if Locale changes
        /// later.
        /// </summary>
        private string _dayMonthDateFormat;

        public string DayMonthDateFormat
        {
            get
            {
                if (!string.IsNullOrEmpty(_dayMonthDateFormat))
                {
                    return _dayMonthDateFormat;
                }

                DateTimeFormatInfo formatInfo = CultureInfo.CreateSpecificCulture(Locale).DateTimeFormat;
                // Removes the year together with the separator next to it, on whichever side it
                // sits. For example, "dd/MM/yyyy" with separator "/" becomes "dd/MM". A pattern
                // without "yyyy" is left unchanged.
                _dayMonthDateFormat = formatInfo.ShortDatePattern.Replace(formatInfo.DateSeparator + "yyyy", string.Empty).Replace("yyyy" + formatInfo.DateSeparator, string.Empty);

                return _dayMonthDateFormat;
            }
        }

        public Cognito Cognito { get; set; }
    }

    public class ReporterUser
    {
        public Organisation Organisation { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public string ReporterId { get; set; }
    }

    public class CurrentReporterUser : ReporterUser
    {
        public string PushPlayerId { get; set; }

        /// <summary>
        /// Demo users are recognised by the "demo-" prefix on the organisation id, which matches
        /// the ids UserService uses for demo logins.
        /// </summary>
        public bool IsDemoUser => Organisation.Id.StartsWith("demo-");
    }
}
