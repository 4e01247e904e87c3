/*
 * Loads the current author's engagement figures for the active period and exposes them as bindable
 * properties for an overview page. It also draws an engagement line chart inside a WebView by
 * calling that page's JavaScript. FetchAuthorViewData asks the cache service for data, waits
 * briefly, then switches to the main thread. There it calls UpdateModel on success or ResetModel
 * on no data or failure, and both end by calling PopulateChart. UpdateModel and ResetModel set
 * CurrentEngagement and CurrentEngagementPeriods before PopulateChart reads them. The chart is
 * drawn only after SetChartReference has supplied a WebView, and the fetch callback calls methods
 * on ConnectivityBanner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using Engage.Core.Models;
using Engage.Reporter.Core;
using Engage.Reporter.Core.Models.Api;
using GalaSoft.MvvmLight;
using NodaTime;
using Reporter.Infrastructure.Enums;
using Reporter.Infrastructure.Models;
using Reporter.Infrastructure.Services;
using Microsoft.AppCenter.Crashes;
using Engage.Reporter.Core.Services;
using DewCore.Xamarin.Localization;

namespace Reporter.ViewModels
{
    public class StartDetailViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ICacheService _cacheService;
        private readonly ISettingsService _settingsService;

        public StartDetailViewModel(ICacheService cacheService, ISettingsService settingsService, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _cacheService = cacheService;
            _settingsService = settingsService;
        }

        #region ICommands
        public ICommand KpiClickedCommand
        {
            // Every read of this property builds a new Command. It passes the tapped KPI type,
            // which may be null, as the navigation parameter for the article top list page.
            get => new Command<KpiType?>(kpiType =>
                {
                    _navigationService.NavigateDetail(AppPages.ArticleTopList, kpiType);
                }
            );
        }

        public ICommand RefreshDetails
        {
            get => new Command(async () =>
                {
                    await Task.Delay(500); // Brief pause for animation to reset.
                    // FetchAuthorViewData returns void and finishes its work in the background, so
                    // this command completes before the fresh data arrives.
                    FetchAuthorViewData(bypassCache: true);
                }
            );
        }
        #endregion

        #region Properties
        private ConnectivityBanner _connectivityBanner;
        public ConnectivityBanner ConnectivityBanner
        {
            get => _connectivityBanner;
            set
            {
                _connectivityBanner = value;
                RaisePropertyChanged();
            }
        }

       private float _articleViews;
        public float ArticleViews
        {
            get => _articleViews;
            set
            {
                _articleViews = value;
                RaisePropertyChanged();
            }
        }

        private float _purchases;
        public float Purchases
        {
            get => _purchases;
            set
            {
                _purchases = value;
                RaisePropertyChanged();
            }
        }

        private float _articleReadsTotal;
        public float ArticleReadsTotal
        {
            get => _articleReadsTotal;
            set
            {
                _articleReadsTotal = value;
                RaisePropertyChanged();
            }
        }

        private float _articleReadsAnonymous;
        public float ArticleReadsAnonymous
        {
            get => _articleReadsAnonymous;
            set
            {
                _articleReadsAnonymous = value;
                RaisePropertyChanged();
            }
        }

        private float _pageViewsLoggedIn;
        public float PageViewsLoggedIn
        {
            get => _pageViewsLoggedIn;
            set
            {
                _pageViewsLoggedIn = value;
                RaisePropertyChanged();
            }
        }

        private string _readsVsViews;
        public string ReadsVsViews
        {
            get => _readsVsViews;
            set
            {
                _readsVsViews = value;
                RaisePropertyChanged();
            }
        }

        private float _interactions;
        public float Interactions
        {
            get => _interactions;
            set
            {
                _interactions = value;
                RaisePropertyChanged();
            }
        }

        private string _totalTimeSpent;
        public string TotalTimeSpent
        {
            get => _totalTimeSpent;
            set
            {
                _totalTimeSpent = value;
                RaisePropertyChanged();
            }
        }

        private string _viewDate;
        public string ViewDate
        {
            get => _viewDate;
            set
            {
                _viewDate = value;
                RaisePropertyChanged();
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged();
            }
        }

        private CurrentEngagementViewModel _currentEngagement;
        public CurrentEngagementViewModel CurrentEngagement
        {
            get => _currentEngagement;
            set
            {
                _currentEngagement = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies a fetched author view into the bound properties and then redraws the chart.
        /// CurrentEngagement and CurrentEngagementPeriods must be set before PopulateChart, because
        /// it reads the engagement type and the periods.
        /// </summary>
        private void UpdateModel(AuthorViewModel model)
        {
            #region Update View Model
            // Update the Chart Data
            CurrentEngagement = new CurrentEngagementViewModel(model.Engagement?.Current ?? 0, model.ViewType);

            // When the model has no engagement, this becomes null and the non-reset PopulateChart
            // call below returns without redrawing.
            CurrentEngagementPeriods = model.Engagement?.Periods;

            // Brief desription
            ViewDate = model.ViewDate;

            // Details
            ArticleViews = model.TotalViews;
            Purchases = model.Purchases;
            ArticleReadsTotal = model.TotalReads;
            ArticleReadsAnonymous = model.ReadsAnonymous;
            PageViewsLoggedIn = model.PageViewsLoggedIn;
            Interactions = model.Interactions;

            // The zero-views guard avoids a division by zero, so no views gives 0 formatted as a
            // one-decimal percentage in the current culture.
            ReadsVsViews = (model.TotalViews != 0 ? model.TotalReads / model.TotalViews : 0).ToString("p1");
            // Passes the localized string for the "DayAbbreviation" key to the shared formatter so
            // the day unit is translated.
            TotalTimeSpent = Helpers.FormatTimeSpan(model.TotalTimeSpent, _.GetString("DayAbbreviation"));
            #endregion

            PopulateChart();
        }

        /// <summary>
        /// Puts the page into an all-zero state for the given period label. This is used when the
        /// fetch returns null or throws, so stale figures from an earlier period are not left on
        /// screen.
        /// </summary>
        private void ResetModel(string periodSelection)
        {
            CurrentEngagement = new CurrentEngagementViewModel(0, periodSelection);

            // The periods are cleared here, so the chart can only be blanked through the reset
            // flag passed to PopulateChart below.
            CurrentEngagementPeriods = null;

            // Brief description
            ViewDate = DateTime.Now.Date.ToShortDateString();

            // Details
            ArticleViews = 0;
            Purchases = 0;
            ArticleReadsTotal = 0;
            ArticleReadsAnonymous = 0;
            PageViewsLoggedIn = 0;
            Interactions = 0;

            ReadsVsViews = 0.ToString("p1");
            // This gives the default TimeSpan text "00:00:00", not the FormatTimeSpan layout used
            // for real data.
            TotalTimeSpent = $"{TimeSpan.FromSeconds(0)}";

            // Reset chart to show zero data
            PopulateChart(true);
        }
        /// <summary>
        /// This is true for the first fetch and again after SetChartReference. It makes the
        /// continuation wait 1000 ms instead of 500 ms.
        /// </summary>
        bool _firstBackendFetch = true;

        /// <summary>
        /// IsBusy stays true from here until the continuation reaches the main thread. The optional
        /// flag forces the cache service to skip cached data, as the refresh command does.
        /// </summary>
        internal void FetchAuthorViewData(bool bypassCache = false)
        {
            IsBusy = true;

            var authorInfo = _settingsService.CurrentUser;

            // ContinueWith runs whether the fetch succeeded or faulted. The error therefore
            // surfaces when task.Result is read, wrapped in an AggregateException, which is why
            // the catch block inspects InnerException.
            _cacheService.GetAuthorViewAsync(authorInfo.Organisation.Id, authorInfo.ReporterId,  App.ActivePeriodSelection, bypassCache)
                .ContinueWith(async (task) =>
            {
                await Task.Delay(_firstBackendFetch ? 1000 : 500); // Trying to let app load before making any network calls.
                _firstBackendFetch = false;

                // Bound properties, the banner and the chart are touched from here, so the rest of
                // the work is marshalled onto the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // IsBusy is cleared before the result is read, so the busy indicator stops in
                    // the success, empty and error cases alike.
                    IsBusy = false;

                    try
                    {
                        if (task.Result != null)
                        {
                            // The page-view analytics event is recorded only when data was
                            // actually returned.
                            App.Analytics.TrackEvent("PageView.Overview", App.ActivePeriodSelection);

                            UpdateModel(new AuthorViewModel(task.Result));

                            await ConnectivityBanner.Hide(true); // Hide banner even if it isn't being shown
                        }
                        else // In this case, there is no exception, but data return = null
                        {
                            ResetModel(App.ActivePeriodSelection);
                            await ConnectivityBanner.UpdateText(_.GetString("ErrorNoData"));
                        }
                    }
                    catch (Exception ex)
                    {
                        ResetModel(App.ActivePeriodSelection);

                        // This is an exact type comparison, so subclasses of the missing-network
                        // exception fall through and are reported. Returning here leaves the
                        // zeroed model in place and the banner text unchanged.
                        if (ex.InnerException != null && ex.InnerException.GetType() == typeof(Engage.Core.Api.Exceptions.MissingNetworkException))
                        {
                            return; // Ignore until we have a network connection
                        }

                        // Otherwise, report it, as it's most likely a bug
                        Crashes.TrackError(ex,
                            new Dictionary<string, string>
                            {
                                { "Page", App.ActiveAppPage.ToString() + "/" + Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Last().Title }
                            },
                            Array.Empty<ErrorAttachmentLog>()
                        );

                        // For reported errors, the banner shows the same no-data message used for
                        // an empty result.
                        await ConnectivityBanner.UpdateText(_.GetString("ErrorNoData"));
                    }
                });

            });

        }

        
        /* 
         * Chart Methods
         */

        private WebView ChartWebView { get; set; }
        /// <summary>
        /// Stores the WebView for PopulateChart without drawing anything. It re-arms the longer
        /// first-fetch delay.
        /// </summary>
        internal void SetChartReference(WebView webView)
        {
            _firstBackendFetch = true; // Because we have a new chart, wait a bit before fetching from backend, let page load.
            ChartWebView = webView;
        }

        /// <summary>
        /// Written by UpdateModel and ResetModel and read only by PopulateChart.
        /// </summary>
        private List<EngagementPeriod> CurrentEngagementPeriods { get; set; }


        /// <summary>
        /// Builds parallel label and value lists from the engagement periods and sends them to the
        /// WebView. When resetChart is true, both lists stay empty, so the chart is cleared.
        /// </summary>
        public void PopulateChart(bool resetChart = false)
        {
            // No chart yet (e.g. could be initial page creation from another VM)
            if (ChartWebView == null) return;

            // A reset skips this check so the chart is cleared even with no periods.
            if (resetChart == false)
            {
                // Data not ready yet...
                if (CurrentEngagementPeriods == null || CurrentEngagementPeriods.Any() == false) return;
            }

            var chartOptions = new ChartOptions
            {
                CustomOptions = new ChartOptions.Custom { HidexAxesLabelsCallback = false }
            };

            // The organisation's time zone id is looked up in the TZDB provider. NodaTime throws
            // for an id it does not know.
            var timeZone = DateTimeZoneProviders.Tzdb[_settingsService.CurrentUser.Organisation.TimeZone];
            var instant = Instant.FromDateTimeUtc(DateTime.UtcNow);
            // This is the current wall-clock time in the organisation's zone, without a DateTime
            // kind, so it can be compared with period timestamps further down.
            var now = instant.InZone(timeZone).ToDateTimeUnspecified();

            string labelFormat;
            // Only the "weekly" type uses the organisation's day-month format. Any other type
            // labels points with the short time pattern "t" and sets the flag that hides x-axis
            // labels.
            if (CurrentEngagement.Type == "weekly")
            {
                labelFormat = _settingsService.CurrentUser.Organisation.DayMonthDateFormat;
            }
            else
            {
                labelFormat = "t";
                chartOptions.CustomOptions.HidexAxesLabelsCallback = true;
            }

            var labels = new List<string>();
            if (CurrentEngagementPeriods != null && resetChart == false)
            {
                labels = CurrentEngagementPeriods.Select(ep => ep.Period.ToString(labelFormat)).ToList();
            }

            var chartData = new LineChartData()
            {
                Labels = labels
            };

            var values = new List<float>();
            if (CurrentEngagementPeriods != null && resetChart == false)
            {
                // Periods later than the organisation's current time are sent as NaN instead of a
                // score. For example, with hourly periods at 14:30 local time, the 15:00 to 23:00
                // points carry no value and are not plotted as zero.
                values = CurrentEngagementPeriods.Select(x => x.Period > now ? float.NaN : x.Score).ToList();
            }
            chartData.Datasets.Add(new LineChartData.DataSet
            {
                Radius = 0, // No data points displayed
                CubicInterpolationMode = "default",
                Data = values
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // Eval works on the native view, so it is dispatched to the main thread. The
                // page's populate function receives the chart data and options as two JSON strings
                // inside single-quoted JavaScript literals.
                ChartWebView.Eval($"populate('{chartData.ToJson()}','{chartOptions.ToJson()}');");
            });

        }
        #endregion
    }
}
