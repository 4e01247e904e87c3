/*
 * Code-behind for a page that binds to a view model from the app locator and hands it the
 * connectivity bar and chart web view. It asks the view model to fetch author data each time the
 * page appears, and it fills the chart with line-chart HTML whose text and border placeholders are
 * replaced with white.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartDetail : ContentPage
    {
        /// <summary>
        /// Each access reads the locator again, rather than keeping a reference in a field.
        /// </summary>
        ViewModels.StartDetailViewModel VM => App.Locator.StartDetailViewModel;
        public StartDetail()
        {
            App.ActiveAppPage = Infrastructure.Enums.AppPages.StartDetail;
            InitializeComponent();

            // Field initializers run before the constructor body, so ChartHtmlSource is already
            // built here.
            EngagementChart.Source = ChartHtmlSource;
            BindingContext = VM;
            VM.ConnectivityBanner = TheConnectivityBar;
            VM.SetChartReference(EngagementChart);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            VM.FetchAuthorViewData(false);
        }

        /// <summary>
        /// Both placeholders get the same white color, and the base URL comes from a platform
        /// service.
        /// </summary>
        HtmlWebViewSource ChartHtmlSource = new HtmlWebViewSource {
            Html = App.LineChartHtml.Replace("{ENGAGE.CHART.TEXTCOLOR}", Engage.Core.Models.ChartColors.White).Replace("{ENGAGE.CHART.LINEBORDERCOLOR}", Engage.Core.Models.ChartColors.White),
            BaseUrl = DependencyService.Get<Interfaces.IWebViewBaseUrl>().Get()
        };
    }
}
