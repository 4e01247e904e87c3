/*
 * Serves author views and article top lists, either from embedded demo files or from the API
 * behind an in-memory cache. For a demo organisation, the matching JSON resource is read and its
 * dates are shifted so the demo looks current. Otherwise the result is looked up in the LazyCache
 * under a key built from the ids, fetched from the API service on a miss, and kept unless it is
 * null. A bypass fetches straight from the API and refreshes the cache entry when the result is
 * not null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Engage.Reporter.Core.Models;
using Engage.Reporter.Core.Models.Api;
using Newtonsoft.Json;
using LazyCache;

namespace Engage.Reporter.Core.Services
{
    public class CacheService : ICacheService
    {
        private readonly IApiService _apiService;
        private readonly IUserService _userService;
        private readonly IAppCache _cache;

        const string DemoDataNamespace = "Engage.Reporter.Core.Data.Demo";

        public CacheService(IApiService apiService, IUserService userService,IAppCache cache)
        {
            _apiService = apiService;
            _userService = userService;
            _cache = cache;
        }

        /// <summary>
        /// A missing resource gives a null stream, which makes the StreamReader throw; both demo
        /// loaders catch that and return null.
        /// </summary>
        private string ReadEmbeddedResource(string resourceId)
        {
            using (StreamReader stream = new StreamReader(typeof(CacheService).GetTypeInfo().Assembly.GetManifestResourceStream(resourceId)))
                return stream.ReadToEnd();

        }

        /// <summary>
        /// Type "weekly" reads "overview_weekly.json" from the demo data namespace.
        /// </summary>
        Task<AuthorViewResponse> GetDemoAuthorViewAsync(string type)
        {
            var resourceId = DemoDataNamespace + ".overview_" + type + ".json";
            try
            {
                var resourceContent = ReadEmbeddedResource(resourceId);
                return Task.FromResult(ProcessDemoAuthorViews(JsonConvert.DeserializeObject<AuthorViewResponse>(resourceContent)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return Task.FromResult<AuthorViewResponse>(null);
            }

        }

        Task<ArticleTopListResponse> GetDemoTopListAsync()
        {
            var resourceId = DemoDataNamespace + ".article_toplist.json";
            try
            {
                var resourceContent = ReadEmbeddedResource(resourceId);
                return Task.FromResult(ProcessDemoTopList(JsonConvert.DeserializeObject<ArticleTopListResponse>(resourceContent)));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return Task.FromResult<ArticleTopListResponse>(null);
            }

        }


        /// <summary>
        /// Rewrites the demo data in place: "yesterday" and "weekly" views are dated yesterday, and
        /// every other type is dated today.
        /// </summary>
        private AuthorViewResponse ProcessDemoAuthorViews(AuthorViewResponse authorView)
        {
            var currentDate = DateTime.Now;
            if (authorView.Type == "yesterday" || authorView.Type == "weekly")
            {
                currentDate = currentDate.AddDays(-1);
            }
            authorView.ViewDate = currentDate;
            // At 14:30, the periods for hours 0 to 14 are summed and the total is divided by 15.
            if (authorView.Type == "daily")
            {
                // Averages the scores of the hours up to now, the current hour included.
                authorView.Engagement.Current = authorView.Engagement.Periods.Where( x => x.Period.Hour <= DateTime.Now.Hour).Sum(x => x.Score)/(DateTime.Now.Hour + 1);
                // Only the date changes and the hour is kept, so a period at 09:00 in the file
                // becomes 09:00 today.
                foreach (EngagementPeriod period in authorView.Engagement.Periods)
                {
                    var hour = period.Period.Hour;
                    period.Period = new DateTime(currentDate.Year,currentDate.Month, currentDate.Day, hour, 0,0);
                }
            }

            if (authorView.Type == "weekly")
            {
                // Walks the periods newest first, giving the newest period yesterday's date and
                // each older one the day before, so seven periods, for example, cover the seven
                // days up to yesterday.
                foreach (var period in authorView.Engagement.Periods.OrderByDescending( d => d.Period))
                {
                    period.Period = currentDate;
                    currentDate = currentDate.AddDays(-1);
                }
                // Start and end come from the list's stored order, not from the descending order
                // used above, so they match the first and last stored entries.
                authorView.StartDate = authorView.Engagement.Periods.First().Period;
                authorView.EndDate = authorView.Engagement.Periods.Last().Period;
            }
            
            return authorView;
        }

        /// <summary>
        /// Today's article periods move to today and keep their hours. Each article in the last
        /// seven days is redated separately, starting again from yesterday and counting back one
        /// day per period.
        /// </summary>
        private ArticleTopListResponse ProcessDemoTopList(ArticleTopListResponse topList)
        {
            var currentDate = DateTime.Now;
            foreach (var article in topList.Today)
            {
                foreach (var period in article.Kpis.Engagement.Periods.OrderByDescending( d => d.Period))
                {
                    var hour = period.Period.Hour;
                    period.Period = new DateTime(currentDate.Year,currentDate.Month, currentDate.Day, hour, 0,0);
                }
            }
            currentDate = DateTime.Now.AddDays(-1);
            foreach (var article in topList.LastSevenDays)
            {
                var tempDate = currentDate;
                foreach (var period in article.Kpis.Engagement.Periods.OrderByDescending( d => d.Period))
                {
                    period.Period = tempDate;
                    tempDate = tempDate.AddDays(-1);
                }
            }
            return topList;
        }

        public async Task<AuthorViewResponse> GetAuthorViewAsync(string organisationId, string reporterId, string viewType = "daily", bool bypassCache = false)
        {

            if (_userService.IsDemoOrganisation(organisationId))
            {
                return await GetDemoAuthorViewAsync(viewType);
            }
            // For organisation "o1", reporter "r1" and view "weekly" the key is "o1_r1_weekly", so
            // each view type gets its own cache entry.
            var key = organisationId + "_" + reporterId + "_" + viewType;
            if (!bypassCache)
            {
                // A null result from the API is not kept, so the next call asks the API again.
                var cachedView = await _cache.GetOrAddAsync(key, () => _apiService.GetAuthorViewAsync(organisationId, reporterId, viewType));
                if (cachedView == null)
                {
                    _cache.Remove(key);
                }
                return cachedView;
            }
            var authorView = await _apiService.GetAuthorViewAsync(organisationId, reporterId, viewType);
            if (authorView != null)
            {
                // Add replaces any existing entry, so a bypass refreshes what later cached calls
                // return.
                _cache.Add(key, authorView);
            }
            return authorView;
        }

        public async Task<ArticleTopListResponse> GetArticleTopListAsync(string organisationId, string reporterId, bool bypassCache = false)
        {
            if (_userService.IsDemoOrganisation(organisationId))
            {
                return await GetDemoTopListAsync();
            }
            // The top list has no view type, so its key is just "o1_r1", giving one cache entry
            // per reporter.
            var key = organisationId + "_" + reporterId;
            // If we want cached results (default) use cache, if it's a bypass we request data from service but save into the cache when done
            if (bypassCache)
            {
                var topList = await _apiService.GetArticleTopListAsync(organisationId, reporterId);
                if (topList != null)
                {
                    _cache.Add(key, topList);
                }
                return topList;
            }
            var cachedTopList = await _cache.GetOrAddAsync(key, () => _apiService.GetArticleTopListAsync(organisationId, reporterId));
            // As with the author view, a null result is removed, so a later call tries the API
            // again.
            if (cachedTopList == null)
            {
                _cache.Remove(key);
            }
            return cachedTopList;
        }
    }
}
