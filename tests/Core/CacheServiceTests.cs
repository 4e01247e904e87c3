/*
 * Checks CacheService: demo organisations get generated author views and top lists dated from
 * today, and a failed fetch from the API is not stored. Each test instance points
 * ENGAGE_PREFERENCES_FILE at a new temp file so that stored settings do not carry over between
 * tests. The demo tests pass no API service, while FailedFetchIsNotCached substitutes
 * FirstAnswerNullApi.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;
using Engage.Reporter.Core.Services;
using LazyCache;
using Xunit;

namespace EngageReporter.Tests.Core
{
    public class CacheServiceTests
    {
        private readonly CacheService _cacheService;

        public CacheServiceTests()
        {
            // Set before the services are built, so they use this file.
            Environment.SetEnvironmentVariable("ENGAGE_PREFERENCES_FILE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json"));
            // Demo organisations never reach the API service.
            _cacheService = new CacheService(null, new UserService(new SettingsService()), new CachingService());
        }

        /// <summary>
        /// The view type sets ViewDate's offset from today and the period count: daily has 24
        /// periods for today, yesterday 24 for the day before, and weekly 7 ending yesterday.
        /// </summary>
        [Theory]
        [InlineData("daily", 0, 24)]
        [InlineData("yesterday", -1, 24)]
        [InlineData("weekly", -1, 7)]
        public async Task DemoViewIsDatedFromToday(string viewType, int viewDay, int periodCount)
        {
            var view = await _cacheService.GetAuthorViewAsync("demo-swedish", "demo-swedish", viewType);

            Assert.Equal(viewType, view.Type);
            Assert.Equal(DateTime.Today.AddDays(viewDay), view.ViewDate.Date);
            Assert.Equal(periodCount, view.Engagement.Periods.Count);
            // Checks on the generated figures: purchases and time spent are positive, and
            // logged-in page views exceed logged-in reads.
            Assert.True(view.Purchases > 0 && view.PageViewsLoggedIn > view.ReadsLoggedIn && view.TotalTimeSpent > 0);
        }

        [Fact]
        public async Task DailyPeriodsAreTodaysHours()
        {
            var view = await _cacheService.GetAuthorViewAsync("demo-english", "demo-english", "daily");
            var hour = DateTime.Now.Hour;

            Assert.All(view.Engagement.Periods, p => Assert.Equal(DateTime.Today, p.Period.Date));
            Assert.Equal(Enumerable.Range(0, 24), view.Engagement.Periods.Select(p => p.Period.Hour));
            // Current is the mean score of the hours elapsed so far, the current hour included; at
            // 02:30 the scores of hours 0, 1 and 2 are summed and divided by 3.
            Assert.Equal(view.Engagement.Periods.Where(p => p.Period.Hour <= hour).Sum(p => p.Score) / (hour + 1), view.Engagement.Current);
        }

        [Fact]
        public async Task WeeklyPeriodsAreTheSevenDaysEndingYesterday()
        {
            var view = await _cacheService.GetAuthorViewAsync("demo-finnish", "demo-finnish", "weekly");

            var yesterday = DateTime.Today.AddDays(-1);
            // d runs from 0 to 6, giving dates from yesterday minus 6 up to yesterday itself;
            // StartDate and EndDate must match the first and last of them.
            Assert.Equal(Enumerable.Range(0, 7).Select(d => yesterday.AddDays(d - 6)), view.Engagement.Periods.Select(p => p.Period.Date));
            Assert.Equal(yesterday.AddDays(-6), view.StartDate.Date);
            Assert.Equal(yesterday, view.EndDate.Date);
        }

        [Fact]
        public async Task TopListPeriodsAreTodayAndTheLastSevenDays()
        {
            var topList = await _cacheService.GetArticleTopListAsync("demo-english", "demo-english");

            Assert.NotEmpty(topList.Yesterday);
            Assert.All(topList.Today, a =>
            {
                Assert.Equal(24, a.Kpis.Engagement.Periods.Count);
                Assert.All(a.Kpis.Engagement.Periods, p => Assert.Equal(DateTime.Today, p.Period.Date));
                Assert.True(a.Kpis.Reads < a.Kpis.Views);
            });
            // The last seven days run from seven days ago up to yesterday, leaving out today.
            var lastWeek = Enumerable.Range(0, 7).Select(d => DateTime.Today.AddDays(d - 7)).ToList();
            Assert.All(topList.LastSevenDays, a => Assert.Equal(lastWeek, a.Kpis.Engagement.Periods.Select(p => p.Period.Date)));
            // Each KPI ranks the articles differently, so every top list differs.
            var rankings = new Func<Engage.Reporter.Core.Models.Api.ArticleKpis, double>[] { k => k.Purchases, k => k.Views, k => k.UserViews, k => k.Reads / k.Views, k => k.TimeSpent, k => k.Interactions, k => k.Engagement.Current }
                .Select(kpi => string.Join(",", topList.Today.OrderByDescending(a => kpi(a.Kpis)).Select(a => a.Id)));
            // Reads divided by Views ranks by read rate, and all seven joined id orders must be
            // distinct.
            Assert.Equal(7, rankings.Distinct().Count());
        }

        [Fact]
        public async Task FailedFetchIsNotCached()
        {
            var cacheService = new CacheService(new FirstAnswerNullApi(), new UserService(new SettingsService()), new CachingService());

            // A second call that returns a response shows that the first null was not cached; the
            // top list is checked the same way.
            Assert.Null(await cacheService.GetAuthorViewAsync("engage-news", "1001"));
            Assert.NotNull(await cacheService.GetAuthorViewAsync("engage-news", "1001"));
            Assert.Null(await cacheService.GetArticleTopListAsync("engage-news", "1001"));
            Assert.NotNull(await cacheService.GetArticleTopListAsync("engage-news", "1001"));
        }

        /// <summary>Answers null the first time, as the API service does for a failed request.</summary>
        private class FirstAnswerNullApi : IApiService
        {
            /// <summary>
            /// Each method has its own counter, and the post-increment makes only call zero answer
            /// null.
            /// </summary>
            private int _viewCalls, _topListCalls;

            public Task<AuthorViewResponse> GetAuthorViewAsync(string organisationId, string reporterId, string viewType = "daily") =>
                Task.FromResult(_viewCalls++ == 0 ? null : new AuthorViewResponse());

            public Task<ArticleTopListResponse> GetArticleTopListAsync(string organisationId, string reporterId) =>
                Task.FromResult(_topListCalls++ == 0 ? null : new ArticleTopListResponse());

            /// <summary>
            /// These throw, so any push settings call would fail the test.
            /// </summary>
            public Task<PushSettingsResponse> GetPushSettings(string organisationId, string reporterId, string playerId) => throw new NotSupportedException();

            public Task<PushSettingsResponse> UpdatePushSettings(PushSettings pushSettings) => throw new NotSupportedException();
        }
    }
}
