/*
 * Builds a grid from compiled XAML and binds it to the article view model that the app's locator
 * exposes.
 */
using DewCore.Xamarin.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using GalaSoft.MvvmLight.Views;

namespace Reporter.Partials.Article
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleKpiItems : Grid
    {
        public ArticleKpiItems()
        {
            InitializeComponent();
            // Child elements built by InitializeComponent inherit this context, so their bindings
            // resolve against the article view model.
            BindingContext = App.Locator.ArticleViewModel;
        }
    }
}
