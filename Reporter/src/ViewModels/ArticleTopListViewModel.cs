/*
 * Loads an article top list for the current user through the cache service and turns the selected
 * period's articles into ranked rows for the current KPI. FetchData marks the view model busy and
 * waits for the cache call plus a short delay. On the main thread it then either hands the
 * response to UpdateModel, or resets to an empty list and shows an error in the connectivity
 * banner. UpdateModel picks the period's list, computes each article's KPI value, drops articles
 * with a negative value, builds a label and a bar scale, and keeps the top 100 by value.
 * CurrentKpi and ConnectivityBanner must be set before fetching, because both are read throughout.
 */
using DewCore.Xamarin.Localization;
using Engage.Core.Api.Exceptions;
using Engage.Reporter.Core;
using Engage.Reporter.Core.Models.Api;
using Engage.Reporter.Core.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Crashes;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static DewCore.Xamarin.Localization._;

namespace Reporter.ViewModels
{
    public class ArticleTopListViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Resolved from the container on every access rather than injected, so each use gets
        /// whatever is registered at that moment.
        /// </summary>
        private ISettingsService _settingsService => SimpleIoc.Default.GetInstance<ISettingsService>();
        private ICacheService _cacheService => SimpleIoc.Default.GetInstance<ICacheService>();

        /// <summary>
        /// Set by the page. FetchData and UpdateModel dereference it with no null check, so it must
        /// be assigned before either runs.
        /// </summary>
        private ConnectivityBanner _connectivityBanner;
        private CurrentToplist _topList;
        private bool _isBusy;

        public ArticleTopListViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public ConnectivityBanner ConnectivityBanner
        {
            get => _connectivityBanner;
            set
            {
                _connectivityBanner = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both commands are built anew on every read of their property.
        /// </summary>
        public ICommand GoBackCommand => new Command(() => _navigationService.NavigateDetail(AppPages.StartDetail));
        public ICommand RefreshTopList => new Command(() => FetchData(true));
        /// <summary>
        /// Decides which KPI every ranking, total, label and scale method reads. Set it before
        /// FetchData so the list matches the KPI on screen.
        /// </summary>
        internal KpiType CurrentKpi { get; set; }

        /// <summary>
        /// The enum member name is the localisation key, so Views looks up the string keyed Views,
        /// and the result is upper-cased.
        /// </summary>
        public string CurrentKpiLabel => _.GetString(CurrentKpi.ToString()).ToUpper();

        internal void ArticleClicked(string articleId)
        {
            _navigationService.NavigateDetail(AppPages.Article, articleId);
        }

        public CurrentToplist TopList
        {
            get => _topList;
            private set
            {
                _topList = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged();
            }
        }

        internal void FetchData(bool bypassCache = false)
        {
            // Cleared on the main thread once the continuation runs, whether or not the result is
            // usable.
            IsBusy = true;

            var user = _settingsService.CurrentUser;

            // RefreshTopList passes true to skip the cache; other callers get cached data by
            // default.
            _cacheService.GetArticleTopListAsync(user.Organisation.Id, user.ReporterId, bypassCache).ContinueWith(async task =>
            {
                // Keeps the busy indicator up for another 500 ms after the fetch finishes, before
                // the UI is updated.
                await Task.Delay(500);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = false;

                    try
                    {
                        // Reading Result of a faulted task throws an AggregateException. That
                        // lands in the catch below, with the real error as its InnerException.
                        if (task.Result != null)
                        {
                            UpdateModel(task.Result);
                            // Only a usable response counts as a page view. The event name carries
                            // the KPI, e.g. PageView.Toplist.Views.
                            App.Analytics.TrackEvent("PageView.Toplist." + CurrentKpi, App.ActivePeriodSelection);
                        }
                        else
                        {
                            ResetModel();
                            await ConnectivityBanner.UpdateText(_.GetString("ErrorNoData"));
                        }
                    }
                    catch (Exception e)
                    {
                        IsBusy = false;

                        // A missing-network failure returns early, keeping the current list with
                        // no error banner and no crash report. Any other wrapped failure clears
                        // the list first.
                        if (e.InnerException != null)
                        {
                            if (e.InnerException.GetType() == typeof(MissingNetworkException))
                                return;

                            ResetModel();
                        }

                        // Tags the crash report with the active app page and the title of the page
                        // on top of the navigation stack.
                        var properties = new Dictionary<string, string>
                        {
                            {"Page", $"{App.ActiveAppPage}/{Application.Current.MainPage.Navigation.NavigationStack.Last().Title}"}
                        };
                        Crashes.TrackError(e, properties);

                        await ConnectivityBanner.UpdateText(_.GetString("ErrorNoData"));
                    }
                });
            });
        }

        /// <summary>
        /// Any other selection falls back to today's list. The result can be null if the response
        /// lacks that period.
        /// </summary>
        private List<Article> ActivePeriodTopList(ArticleTopListResponse apiResponse)
        {
            switch (App.ActivePeriodSelection)
            {
                case "daily": return apiResponse.Today;
                case "yesterday": return apiResponse.Yesterday;
                case "weekly": return apiResponse.LastSevenDays;
                default: return apiResponse.Today;
            }
        }

        /// <summary>
        /// Feeds the PercentageOfTotal scale. An unlisted KPI returns 1, so each row's scale then
        /// equals its raw value.
        /// </summary>
        private double TotalKpiValue(IEnumerable<Article> articles)
        {
            switch (CurrentKpi)
            {
                case KpiType.Purchases: return articles.Sum(x => x.Kpis.Purchases);
                case KpiType.Views: return articles.Sum(x => x.Kpis.Views);
                case KpiType.UserViews: return articles.Sum(x => x.Kpis.UserViews);
                // Sums each article's reads/views ratio; Reads is a float, so the division is not
                // integer.
                case KpiType.ReadsVsViews: return articles.Sum(x => x.Kpis.Reads / x.Kpis.Views);
                case KpiType.Interactions: return articles.Sum(x => x.Kpis.Interactions);
                case KpiType.TimeSpent: return articles.Sum(x => x.Kpis.TimeSpent);
                case KpiType.Engagement: return articles.Sum(x => x.Kpis.Engagement.Current);

                default: return 1;
            }
        }

        /// <summary>
        /// Returns -1 to mark an article that is left out of the ranking. UpdateModel turns these
        /// into rows with a null Id and filters them out.
        /// </summary>
        private double ArticleKpiValue(ArticleKpis kpis)
        {
            switch (CurrentKpi)
            {
                case KpiType.Purchases: return kpis.Purchases;
                case KpiType.Views: return kpis.Views;
                case KpiType.UserViews: return kpis.UserViews;
                case KpiType.ReadsVsViews:
                    {
                        // Articles with fewer than 5 reads are dropped. Otherwise the ratio is
                        // capped at 100; e.g. 40 reads over 80 views gives 0.5.
                        if (kpis.Reads < 5) return -1;
                        var val = kpis.Reads / kpis.Views;
                        return val > 100 ? 100 : val;
                    }
                case KpiType.Interactions: return kpis.Interactions;
                case KpiType.TimeSpent:
                    {
                        // Zero time spent drops the article rather than ranking it last, and zero
                        // engagement below does the same.
                        if (kpis.TimeSpent == 0) return -1;
                        return kpis.TimeSpent;
                    }
                case KpiType.Engagement:
                    {
                        if (kpis.Engagement.Current == 0) return -1;
                        return kpis.Engagement.Current;
                    }
                default: return 0;
            }
        }

        /// <summary>
        /// Only reads-versus-views uses its own value as the scale. Every other KPI, listed or not,
        /// is scaled as a share of the total.
        /// </summary>
        private KpiScaleType GetTopListScaleType()
        {
            switch (CurrentKpi)
            {
                case KpiType.ReadsVsViews: return KpiScaleType.PercentageZeroToHundred;

                case KpiType.Engagement:
                case KpiType.Purchases:
                case KpiType.Views:
                case KpiType.UserViews:
                case KpiType.Interactions:
                case KpiType.TimeSpent: 
                default: return KpiScaleType.PercentageOfTotal;
            }
        }

        /// <summary>
        /// The ratio uses the p1 format (0.5 shows as 50.0 percent in the current culture's style)
        /// and time spent becomes a formatted span, both at font size 13. Other KPIs pass the raw
        /// number through at the default size.
        /// </summary>
        private KpiLabel FormatKpiLabel(double kpiValue)
        {
            switch (CurrentKpi)
            {
                case KpiType.ReadsVsViews: return new KpiLabel
                {
                    Value = kpiValue.ToString("p1"),
                    FontSize = 13
                };
                case KpiType.TimeSpent: return new KpiLabel
                {
                    Value = Helpers.FormatTimeSpan(kpiValue, _.GetString("DayAbbreviation")),
                    FontSize = 13
                };
                default: return new KpiLabel
                {
                    Value = kpiValue
                };
            }
        }
        
        /// <summary>
        /// PercentageZeroToHundred passes the value through unchanged, so a reads-versus-views
        /// ratio of 0.5 gives a scale of 0.5.
        /// </summary>
        private double CalculateScale(double kpiValue, double totalKpiValue, KpiScaleType scaleType)
        {
            switch (scaleType)
            {
                case KpiScaleType.PercentageZeroToHundred: return kpiValue;
                case KpiScaleType.PercentageOfTotal:
                // Share of the total, e.g. 30 views out of 120 -> 0.25. A zero total gives 0.
                default: return totalKpiValue == 0 ? 0 : kpiValue / totalKpiValue;
            }
        }

        /// <summary>
        /// Builds an empty list that keeps the current KPI's scale type, so the view shows no rows
        /// instead of stale ones.
        /// </summary>
        internal void ResetModel()
        {
            var scaleType = GetTopListScaleType();

            TopList = new CurrentToplist
            {
                ScaleType = scaleType,
                Items = new List<KpiToplist>()
            };
        }

        internal void UpdateModel(ArticleTopListResponse apiResponse)
        {
            // Queued onto the main thread, so TopList changes only after this method returns. The
            // banner is hidden first so that an earlier error does not stay on screen.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ConnectivityBanner.Hide(false);

                // A period missing from the response counts as an empty list, which still
                // continues and produces an empty top list.
                var activePeriodList = ActivePeriodTopList(apiResponse) ?? new List<Article>();

                if (!activePeriodList.Any())
                {
                    await ConnectivityBanner.UpdateText(_.GetString("ErrorNoDataFound"));
                }

                var totalKpiValue = TotalKpiValue(activePeriodList);
                var scaleType = GetTopListScaleType();

                TopList = new CurrentToplist
                {
                    ScaleType = scaleType,
                    Items = activePeriodList
                        .Select(x =>
                        {
                            // Negative marker values become null-Id placeholders, which the Where
                            // below removes before sorting.
                            var kpiValue = ArticleKpiValue(x.Kpis);

                            // Surviving rows are sorted highest value first and cut to 100. Value
                            // is boxed as object, but every kept row holds a double, so the rows
                            // compare as numbers.
                            if (kpiValue < 0) return new KpiToplist { Id = null };
                            else return new KpiToplist
                            {
                                Id = x.Id,
                                Header = x.Title,
                                Value = kpiValue,
                                Label = FormatKpiLabel(kpiValue),
                                Scale = CalculateScale(kpiValue, totalKpiValue, scaleType)
                            };
                        })
                        .Where(x => x.Id != null)
                        .OrderByDescending(x => x.Value)
                        .Take(100)
                        .ToList()
                };
            });
        }

        /// <summary>
        /// Bound by the view: the ranked rows, plus how their bars are scaled.
        /// </summary>
        public class CurrentToplist
        {
            public List<KpiToplist> Items { get; set; }
            public KpiScaleType ScaleType { get; set; }
        }

        /// <summary>
        /// Value keeps the raw KPI for sorting, Label holds what is displayed, and Scale sets the
        /// bar length.
        /// </summary>
        public class KpiToplist
        {
            public string Id { get; set; }
            public string Header { get; set; }
            public object Value { get; set; }
            public KpiLabel Label { get; set; }
            public double Scale { get; set; }
        }

        public class KpiLabel
        {
            public object Value { get; set; }
            /// <summary>
            /// Default size for plain numbers; the formatted ratio and time labels set 13.
            /// </summary>
            public int FontSize { get; set; } = 20;
        }
    }
}
