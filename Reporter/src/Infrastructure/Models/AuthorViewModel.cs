/*
 * Flattens an AuthorViewResponse into read-only display figures, all computed once in the
 * constructor.
 */
using Engage.Reporter.Core.Models.Api;

namespace Reporter.Infrastructure.Models
{
    /// <summary>
    /// The overview figures of one author view; totals are logged-in plus anonymous.
    /// </summary>
    public class AuthorViewModel
    {
        /// <summary>
        /// A null response throws NullReferenceException at the first property read.
        /// </summary>
        public AuthorViewModel(AuthorViewResponse response)
        {
            Engagement = response.Engagement;
            ViewType = response.Type;
            // ToShortDateString follows the current culture, so the same date reads differently
            // under different device locales.
            ViewDate = response.ViewDate.ToShortDateString();
            // For example, 120 logged-in and 30 anonymous page views give a TotalViews of 150.
            TotalViews = response.PageViewsLoggedIn + response.PageViewsAnonymous;
            Purchases = response.Purchases;
            // Reads are summed the same way; of the split parts, only anonymous reads and
            // logged-in page views are kept.
            TotalReads = response.ReadsLoggedIn + response.ReadsAnonymous;
            ReadsAnonymous = response.ReadsAnonymous;
            PageViewsLoggedIn = response.PageViewsLoggedIn;
            Interactions = response.Interactions;
            TotalTimeSpent = response.TotalTimeSpent;
        }

        public Engagement Engagement { get; }

        public string ViewType { get; }

        public string ViewDate { get; }

        public float TotalViews { get; }

        public int Purchases { get; }

        public float TotalReads { get; }

        public float ReadsAnonymous { get; }

        public float PageViewsLoggedIn { get; }

        public int Interactions { get; }

        public float TotalTimeSpent { get; }
    }
}
