/*
 * Shows one article's KPIs and an engagement chart drawn in a web view. SetReferences stores the
 * article id and the web view, and must run before FetchArticle. FetchArticle shows the chart's
 * loader, fetches the same top-list data the list page uses, and after a delay looks the article
 * up in the selected period. UpdateModel fills the title and KPI summary, then calls
 * PopulateChart. PopulateChart turns the engagement periods into labels and scores and passes them
 * as JSON to a JavaScript populate function. If the article is missing, a zeroed model and an
 * empty chart are shown instead.
 */
using DewCore.Xamarin.Localization;
using Engage.Core.Models;
using Engage.Reporter.Core;
using Engage.Reporter.Core.Models.Api;
using Engage.Reporter.Core.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using NodaTime;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DewCore.Xamarin.Localization._;

namespace Reporter.ViewModels
{
    public class ArticleViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        private ISettingsService _settingsService => SimpleIoc.Default.GetInstance<ISettingsService>();
        private ICacheService _cacheService => SimpleIoc.Default.GetInstance<ICacheService>();

        private string _articleTitle;
        private Kpis _articleKpis;

        public ArticleViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Returns to the top list with that view model's current KPI, so the list reopens on the
        /// same KPI.
        /// </summary>
        public ICommand GoBackCommand => new Command(() => _navigationService.NavigateDetail(AppPages.ArticleTopList, App.Locator.ArticleTopListViewModel.CurrentKpi));

        private string ArticleId { get; set; }

        private WebView ChartWebView { get; set; }
        /// <summary>
        /// The first fetch after SetReferences waits 1000 ms before updating and later ones wait
        /// 500 ms. SetReferences resets this flag.
        /// </summary>
        private bool _firstBackendFetch = true;

        /// <summary>
        /// Must be called before FetchArticle, which evaluates script on ChartWebView with no null
        /// check.
        /// </summary>
        internal void SetReferences(string articleId, WebView webView)
        {
            _firstBackendFetch = true;
            ArticleId = articleId;
            ChartWebView = webView;
        }

        internal void FetchArticle(bool bypassCache = false)
        {
            var user = _settingsService.CurrentUser;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs the page script's toggleLoader with 'block' before the data request starts.
                ChartWebView.Eval("toggleLoader('block')");
            });

            _cacheService.GetArticleTopListAsync(user.Organisation.Id, user.ReporterId, bypassCache).ContinueWith(async task =>
             {
                 await Task.Delay(_firstBackendFetch ? 1000 : 500);
                 _firstBackendFetch = false;

                 // The model is updated on the main thread. A failed fetch or a null result shows
                 // the zeroed model, which also hides the chart's loader, and tracks no page view.
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     if (task.IsCompletedSuccessfully && task.Result != null)
                     {
                         UpdateModel(task.Result);
                         App.Analytics.TrackEvent("PageView.Article", App.ActivePeriodSelection);
                     }
                     else
                     {
                         NoDataForArticleModel();
                     }
                 });
             });
        }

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

        internal void UpdateModel(ArticleTopListResponse apiResponse)
        {
            var activePeriodList = ActivePeriodTopList(apiResponse);
            // The match is by Id within the active period only, so an article that appears only in
            // another period counts as not found. A null period list also gives null.
            var article = activePeriodList?.Where(a => a.Id.Equals(ArticleId)).FirstOrDefault();

            if (article == null)
            {
                NoDataForArticleModel();
                return;
            }

            ArticleTitle = article.Title;
            // Stored for PopulateChart, which reads it every time the chart is redrawn.
            CurrentEngagementPeriods = article.Kpis.Engagement.Periods;

            // The reads-to-views ratio is shown in the p1 format. Average time spent is total time
            // divided by views, e.g. 600 over 20 views gives 30 before formatting.
            ArticleKpis = new Kpis
            {
                Engagement = new CurrentEngagementViewModel(article.Kpis.Engagement.Current, App.ActivePeriodSelection),
                Purchases = article.Kpis.Purchases,
                Views = article.Kpis.Views,
                UserViews = article.Kpis.UserViews,
                ReadsVsViews = (article.Kpis.Reads/article.Kpis.Views).ToString("p1"),
                AverageTimeSpent = Helpers.FormatTimeSpan(article.Kpis.TimeSpent / article.Kpis.Views, _.GetString("DayAbbreviation")),
                Interactions = article.Kpis.Interactions
            };

            PopulateChart();
        }

        private void NoDataForArticleModel()
        {
            ArticleKpis = new Kpis
            {
                Engagement = new CurrentEngagementViewModel(0, App.ActivePeriodSelection),
                Purchases = 0,
                Views = 0,
                UserViews = 0,
                ReadsVsViews = 0.ToString("p1"),
                AverageTimeSpent = Helpers.FormatTimeSpan(0, _.GetString("DayAbbreviation")),
                Interactions = 0,
            };

            var chartData = new LineChartData
            {
                Labels = new List<string>()
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                ChartWebView.Eval("populate('" + chartData.ToJson() + "');");
            });
        }

        private List<EngagementPeriod> CurrentEngagementPeriods { get; set; }

        /// <summary>
        /// Returns without drawing when there is no web view or no periods, so the previous chart
        /// stays in place.
        /// </summary>
        public void PopulateChart()
        {
            if (ChartWebView == null || CurrentEngagementPeriods == null || !CurrentEngagementPeriods.Any())
                return;

            var chartOptions = new ChartOptions
            {
                CustomOptions = new ChartOptions.Custom
                {
                    HidexAxesLabelsCallback = false
                }
            };

            // Looks up the organisation's time zone by id in the tz database, so now is the local
            // wall-clock time that period times are compared against.
            var tz = DateTimeZoneProviders.Tzdb[_settingsService.CurrentUser.Organisation.TimeZone];
            var now = Instant.FromDateTimeUtc(DateTime.UtcNow).InZone(tz).ToDateTimeUnspecified();

            string labelFormat;

            // Engagement.Type holds the active period selection. Weekly charts are labelled by day
            // and month; other periods use the short time format with HidexAxesLabelsCallback set.
            if (ArticleKpis.Engagement.Type == "weekly")
            {
                labelFormat = _settingsService.CurrentUser.Organisation.DayMonthDateFormat;
            }
            else
            {
                labelFormat = "t";
                chartOptions.CustomOptions.HidexAxesLabelsCallback = true;
            }

                var chartData = new LineChartData
            {
                Labels = CurrentEngagementPeriods.Select(ep =>
                {
                    return ep.Period.ToString(labelFormat);
                }).ToList()
            };

            // Periods later than now are plotted as NaN so the line stops at the current time;
            // e.g. a 14:00 point is left empty when it is 13:30.
            chartData.Datasets.Add(new LineChartData.DataSet
            {
                Radius = 0,
                CubicInterpolationMode = "default",
                Data = CurrentEngagementPeriods.Select(x => x.Period > now ? float.NaN : x.Score).ToList()
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // Both JSON strings are embedded as single-quoted JavaScript arguments.
                ChartWebView.Eval(
                    "populate('" + chartData.ToJson() + "','" + chartOptions.ToJson() +
                    "');");
            });
        }

        public string ArticleTitle
        {
            get => _articleTitle;
            set
            {
                _articleTitle = value;
                RaisePropertyChanged();
            }
        }

        public Kpis ArticleKpis
        {
            get { return _articleKpis; }
            set
            {
                _articleKpis = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Display-ready values: counts stay numbers, while the ratio and the average time are
        /// preformatted strings.
        /// </summary>
        public class Kpis
        {
            public CurrentEngagementViewModel Engagement { get; set; }
            public float Purchases { get; set; }
            public float Views { get; set; }
            public float UserViews { get; set; }
            public string ReadsVsViews { get; set; }
            public string AverageTimeSpent { get; set; }
            public float Interactions { get; set; }
        }
    }
}
