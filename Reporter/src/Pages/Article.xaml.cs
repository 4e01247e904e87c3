/*
 * Shows one article: a web view gets line-chart HTML with its color placeholders filled, the page
 * binds to the shared article view model, and that model receives the article id and chart, then
 * fetches the article whenever the page appears.
 */
using System;
using Engage.Core.Models;
using Reporter.Infrastructure.Enums;
using Reporter.Interfaces;
using Reporter.ViewModels;
using Xamarin.Forms;

namespace Reporter.Pages
{
    public partial class Article
    {
        private ArticleViewModel Vm => App.Locator.ArticleViewModel;
        /// <summary>
        /// The HTML is built once per page instance, with the base URL supplied by the platform's
        /// service.
        /// </summary>
        private HtmlWebViewSource ChartHtmlSource = new HtmlWebViewSource
        {
            Html = App.LineChartHtml
                .Replace("{ENGAGE.CHART.TEXTCOLOR}", ChartColors.Black)
                .Replace("{ENGAGE.CHART.LINEBORDERCOLOR}", ChartColors.ReporterBlue),
            
            BaseUrl = DependencyService.Get<IWebViewBaseUrl>().Get()
        };
            
        public Article(string articleId)
        {
            InitializeComponent();
            EngagementChart.Source = ChartHtmlSource;
            BindingContext = Vm;
                     
            Vm.SetReferences(articleId, EngagementChart);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.ActiveAppPage = AppPages.Article;
            // This runs on every appearance, not only the first.
            Vm.FetchArticle(false);
        }
    }
}
